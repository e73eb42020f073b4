using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The camera of the open closeup; its rect is the closeup frame. It renders while at least one
/// object holds a reference and DisableCamera has not switched it off.
/// </summary>
public class CloseupCamera : MonoBehaviour {
    public static CloseupCamera Instance = null;

    Camera cam;
    HashSet<uint> refs = new HashSet<uint>();
    bool disabled = false;

    public Camera Cam { get { return cam; } }

    void Awake() {
        Instance = this;
        cam = camera;
        UpdateState();
    }

    /// <summary>
    /// For an orthographic closeup cameraFov is the orthographic size.
    /// </summary>
    public void UpdateCameraParams(GameScene scene) {
        cam.orthographic = scene.cameraIsOrtho;
        if (scene.cameraIsOrtho) cam.orthographicSize = scene.cameraFov;
        else cam.fieldOfView = scene.cameraFov;
        cam.nearClipPlane = scene.cameraNearPlane;
        cam.farClipPlane = scene.cameraFarPlane;
        transform.position = scene.cameraPos;
        transform.rotation = Quaternion.Euler(scene.cameraRot);
    }

    public void RefObject(uint uid) {
        refs.Add(uid);
        UpdateState();
    }

    public void UnrefObject(uint uid) {
        refs.Remove(uid);
        UpdateState();
    }

    public void EnableCamera() {
        disabled = false;
        UpdateState();
    }

    public void DisableCamera() {
        disabled = true;
        UpdateState();
    }

    void UpdateState() {
        cam.enabled = !disabled && refs.Count > 0;
    }
}
