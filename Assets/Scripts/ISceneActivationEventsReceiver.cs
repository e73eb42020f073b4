/// <summary>
/// Told by its GameScene when the scene comes up or goes away; isOffscreen is true for the events
/// sent while the scene is not on screen.
/// </summary>
public interface ISceneActivationEventsReceiver {
    void OnSceneActivated(bool isOffscreen);
    void OnSceneDeactivated(bool isOffscreen);
}
