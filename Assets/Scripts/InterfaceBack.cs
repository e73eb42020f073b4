using UnityEngine;

/// <summary>
/// The fade layer camera between the scene and the interface. SceneActivator puts the transition
/// effect on it; a full screen video switches it off.
/// </summary>
public class InterfaceBack : MonoBehaviour, IGameCamera {
    public static InterfaceBack Instance = null;

    Camera cam;

    public Camera Cam { get { return cam; } }

    void Awake() {
        Instance = this;
        cam = camera;
    }

    public void EnableCamera() {
        cam.enabled = true;
    }

    public void DisableCamera() {
        cam.enabled = false;
    }
}
