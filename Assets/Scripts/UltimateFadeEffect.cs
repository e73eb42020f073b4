/*
 * Attaches a two-mode scene fade to a fade camera. Mode 0 uses a quality-dependent effect: blur at
 * High, static blur at Med, and a plain fade at Low. Mode 1 always uses a plain fade. Setting mode
 * moves the fade camera's depth and switches off the other mode's effect. The state, level and
 * multiplier setters reach only the effect of the current mode, so mode should be set before them.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class UltimateFadeEffect : SceneFadeEffect
{
    public enum Quality
	{
		Low,
		Med,
		High
	}

    /// <summary>
    /// Quality-dependent effect for mode 0; mode1PostEffect is always an ImageFade on the fade
    /// camera.
    /// </summary>
    ICameraPostEffect mode0PostEffect;

    ICameraPostEffect mode1PostEffect;
    IGameCamera fadeCamera;

    Quality quality;

    /// <summary>
    /// At Low quality both modes get separate ImageFade instances on the fade camera, differing
    /// only in the camera depth that the mode setter applies.
    /// </summary>
    void Init(Shader blurShader, Shader combineShader, Shader textureSetShader, Shader fadeShader, Color fadeColor, IGameCamera sceneSourceCamera, IGameCamera fadeLayerCamera, Quality reqQuality)
	{
        quality = reqQuality;
        fadeCamera = fadeLayerCamera;

        mode1PostEffect = ImageFade.Create(fadeShader, fadeColor, fadeLayerCamera);

		switch (quality)
		{
			case Quality.High:
                mode0PostEffect = ImageBlur.Create(blurShader, combineShader, sceneSourceCamera);
				break;

			case Quality.Med:
                mode0PostEffect = ImageStaticBlur.Create(blurShader, combineShader, textureSetShader, sceneSourceCamera, fadeLayerCamera);
                break;

            default:
                mode0PostEffect = ImageFade.Create(fadeShader, fadeColor, fadeLayerCamera);
				break;
		}
    }

    /// <summary>
    /// Releases both effects when the component is destroyed along with the fade camera's object.
    /// </summary>
    void OnDestroy()
	{
		mode0PostEffect.DeInit();
		mode0PostEffect = null;

        mode1PostEffect.DeInit();
        mode1PostEffect = null;
	}

    /// <summary>
    /// High or Med falls back to Low if image effects are unsupported or any of the four shaders is
    /// missing or unsupported. The component is added to the fade camera's object with a black fade
    /// colour, and the method always returns true.
    /// </summary>
    public static bool Init(Shader blurShader, Shader combineShader, Shader textureSetShader, Shader fastFadeShader, IGameCamera sceneSourceCamera, IGameCamera fadeLayerCamera, Quality reqQuality)
    {
        if (reqQuality == Quality.High || reqQuality == Quality.Med)
        {
            if (!SystemInfo.supportsImageEffects || blurShader == null || !blurShader.isSupported || combineShader == null || !combineShader.isSupported || textureSetShader == null || !textureSetShader.isSupported || fastFadeShader == null || !fastFadeShader.isSupported)
            {
                reqQuality = Quality.Low;
            }
        }

        var fadeEffect = fadeLayerCamera.gameObject.AddComponent<UltimateFadeEffect>();
        fadeEffect.Init(blurShader, combineShader, textureSetShader, fastFadeShader, Color.black, sceneSourceCamera, fadeLayerCamera, reqQuality);

        return true;
    }

    /// <summary>
    /// Fade camera depths for each mode; in Unity a camera with greater depth draws later, on top.
    /// </summary>
    const float MODE0_LAYER = 2f;
    const float MODE1_LAYER = 9f;
    int curMode = 0;

    public override bool state
    {
        set
        {
            if (curMode == 0)
                mode0PostEffect.SetState(value);
            else
                mode1PostEffect.SetState(value);
        }
    }
    public override float fadeLevel
    {
        set
        {
            if (curMode == 0)
                mode0PostEffect.SetLevel(value);
            else
                mode1PostEffect.SetLevel(value);
        }
    }
    public override float fadeMult
    {
        set
        {
            if (curMode == 0)
                mode0PostEffect.SetFadeMult(value);
            else
                mode1PostEffect.SetFadeMult(value);
        }
    }
    /// <summary>
    /// Mode 0 selects the first effect and any other value selects the second. The effect being
    /// left is switched off, so only one of them stays on.
    /// </summary>
    public override int mode
    {
        set
        {
            curMode = value;

            if (curMode == 0)
            {
                fadeCamera.Cam.depth = MODE0_LAYER;
                mode1PostEffect.SetState(false);
            }
            else
            {
                fadeCamera.Cam.depth = MODE1_LAYER;
                mode0PostEffect.SetState(false);
            }
        }
    }
}
