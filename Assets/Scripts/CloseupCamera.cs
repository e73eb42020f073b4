/// <summary>
/// The camera of the open closeup; its rect is the closeup frame.
/// </summary>
public class CloseupCamera : GameCameraBase {
    public static CloseupCamera Instance = null;

    void Awake() {
        Instance = this;
        Init();
    }

    public void UpdateCameraParams(GameScene s) {
        SetParams(s.cameraIsOrtho, s.cameraFov, s.cameraNearPlane, s.cameraFarPlane, s.cameraPos, s.cameraRot);
    }
}
