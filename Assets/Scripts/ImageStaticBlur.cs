using UnityEngine;

/// <summary>
/// Blur of one frame of the source camera shown through the target camera, kept as a fade is.
/// </summary>
public class ImageStaticBlur : ImageFade
{
    public static ICameraPostEffect Create(Shader blurShader, Shader combineShader, Shader textureSetShader, IGameCamera sourceCamera, IGameCamera targetCamera)
    {
        return new ImageStaticBlur();
    }
}
