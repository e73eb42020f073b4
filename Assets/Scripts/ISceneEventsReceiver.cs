/// <summary>
/// Receives the scene transition events of SceneEventProcessor. isFadeIn is true while the screen
/// fades to black and the old scene leaves, false while the new scene fades in.
/// </summary>
public interface ISceneEventsReceiver {
    void OnSceneTransitionBegin(bool isFadeIn);
    void OnSceneTransitionComplete(bool isFadeIn);
}
