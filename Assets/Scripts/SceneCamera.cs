/// <summary>
/// The camera of the current scene.
/// </summary>
public class SceneCamera : GameCameraBase, IGameCamera {
    /// <summary>
    /// Set in Awake, so the last camera to awake replaces any earlier one.
    /// </summary>
    public static SceneCamera Instance = null;

    void Awake() {
        Instance = this;
        Init();
    }

    /// <summary>
    /// Hands the scene's projection, clip planes, position and rotation to SetParams.
    /// </summary>
    public void UpdateCameraParams(GameScene s) {
        SetParams(s.cameraIsOrtho, s.cameraFov, s.cameraNearPlane, s.cameraFarPlane, s.cameraPos, s.cameraRot);
    }

    public bool IsEnabled() {
        return Cam.enabled;
    }
}
