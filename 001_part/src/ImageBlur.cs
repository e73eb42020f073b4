using UnityEngine;

/// <summary>
/// Live blur of the source camera's image. Nothing is drawn here; the effect keeps its state.
/// </summary>
public class ImageBlur : ICameraPostEffect {
    Shader blurShader;
    Shader combineShader;
    IGameCamera camera;
    bool state;
    float level;
    float mult = 1;

    public static ICameraPostEffect Create(Shader blurShader, Shader combineShader, IGameCamera camera) {
        ImageBlur effect = new ImageBlur();
        effect.blurShader = blurShader;
        effect.combineShader = combineShader;
        effect.camera = camera;
        return effect;
    }

    public void SetState(bool state) { this.state = state; }
    public void SetLevel(float level) { this.level = level; }
    public void SetFadeMult(float mult) { this.mult = mult; }

    public void DeInit() {
        state = false;
        camera = null;
    }
}
