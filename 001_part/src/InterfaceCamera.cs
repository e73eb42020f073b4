using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The camera of the HUD and the popups. It renders while at least one panel or popup holds a
/// reference.
/// </summary>
public class InterfaceCamera : MonoBehaviour {
    public static InterfaceCamera Instance = null;

    Camera cam;
    HashSet<uint> refs = new HashSet<uint>();

    public Camera Cam { get { return cam; } }

    void Awake() {
        Instance = this;
        cam = camera;
        UpdateState();
    }

    public static void InvokeRefObject(uint uid) {
        if (Instance != null) Instance.RefObject(uid);
    }

    public static void InvokeUnrefObject(uint uid) {
        if (Instance != null) Instance.UnrefObject(uid);
    }

    /// <summary>
    /// For an orthographic interface cameraFov is the orthographic size.
    /// </summary>
    public void UpdateCameraParams(Interface owner) {
        cam.orthographic = owner.cameraIsOrtho;
        if (owner.cameraIsOrtho) cam.orthographicSize = owner.cameraFov;
        else cam.fieldOfView = owner.cameraFov;
        cam.nearClipPlane = owner.cameraNearPlane;
        cam.farClipPlane = owner.cameraFarPlane;
        transform.position = owner.cameraPos;
        transform.rotation = Quaternion.Euler(owner.cameraRot);
    }

    public void RefObject(uint uid) {
        refs.Add(uid);
        UpdateState();
    }

    public void UnrefObject(uint uid) {
        refs.Remove(uid);
        UpdateState();
    }

    void UpdateState() {
        cam.enabled = refs.Count > 0;
    }
}
