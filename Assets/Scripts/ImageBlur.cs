using UnityEngine;

/// <summary>
/// Live blur of the source camera's image, kept as a fade is.
/// </summary>
public class ImageBlur : ImageFade
{
    public static ICameraPostEffect Create(Shader blurShader, Shader combineShader, IGameCamera camera)
    {
        return new ImageBlur();
    }
}
