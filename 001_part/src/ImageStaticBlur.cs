using UnityEngine;

/// <summary>
/// Blur of one frame of the source camera shown through the target camera. Nothing is drawn here;
/// the effect keeps its state.
/// </summary>
public class ImageStaticBlur : ICameraPostEffect {
    Shader blurShader;
    Shader combineShader;
    Shader textureSetShader;
    IGameCamera sourceCamera;
    IGameCamera targetCamera;
    bool state;
    float level;
    float mult = 1;

    public static ICameraPostEffect Create(Shader blurShader, Shader combineShader, Shader textureSetShader, IGameCamera sourceCamera, IGameCamera targetCamera) {
        ImageStaticBlur effect = new ImageStaticBlur();
        effect.blurShader = blurShader;
        effect.combineShader = combineShader;
        effect.textureSetShader = textureSetShader;
        effect.sourceCamera = sourceCamera;
        effect.targetCamera = targetCamera;
        return effect;
    }

    public void SetState(bool state) { this.state = state; }
    public void SetLevel(float level) { this.level = level; }
    public void SetFadeMult(float mult) { this.mult = mult; }

    public void DeInit() {
        state = false;
        sourceCamera = null;
        targetCamera = null;
    }
}
