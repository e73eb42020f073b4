/// <summary>
/// A full screen effect on a camera, driven by the scene fade.
/// </summary>
public interface ICameraPostEffect
{
    void SetState(bool state);
    void SetLevel(float level);
    void SetFadeMult(float mult);
    void DeInit();
}
