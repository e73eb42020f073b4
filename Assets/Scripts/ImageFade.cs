using UnityEngine;

/// <summary>
/// Plain fade of a camera's image to a colour. Nothing is drawn here; the effect keeps its state.
/// </summary>
public class ImageFade : ICameraPostEffect
{
    bool state;
    float level;
    float mult = 1;

    public static ICameraPostEffect Create(Shader fadeShader, Color fadeColor, IGameCamera camera)
    {
        return new ImageFade();
    }

    public void SetState(bool state) { this.state = state; }
    public void SetLevel(float level) { this.level = level; }
    public void SetFadeMult(float mult) { this.mult = mult; }

    public void DeInit()
    {
        state = false;
    }
}
