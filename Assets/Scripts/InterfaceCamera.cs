/// <summary>
/// The camera of the HUD and the popups, referenced by the panels and popups on screen.
/// </summary>
public class InterfaceCamera : GameCameraBase {
    public static InterfaceCamera Instance = null;

    void Awake() {
        Instance = this;
        Init();
    }

    public static void InvokeRefObject(uint uid) {
        if (Instance != null) Instance.RefObject(uid);
    }

    public static void InvokeUnrefObject(uint uid) {
        if (Instance != null) Instance.UnrefObject(uid);
    }

    public void UpdateCameraParams(Interface o) {
        SetParams(o.cameraIsOrtho, o.cameraFov, o.cameraNearPlane, o.cameraFarPlane, o.cameraPos, o.cameraRot);
    }
}
