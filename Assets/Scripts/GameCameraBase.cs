using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the camera singletons. The camera renders while at least one object holds a reference
/// and DisableCamera has not switched it off.
/// </summary>
public abstract class GameCameraBase : MonoBehaviour {
    Camera cam;
    HashSet<uint> refs = new HashSet<uint>();
    bool disabled = false;

    public Camera Cam { get { return cam; } }

    protected void Init() {
        cam = camera;
        UpdateState();
    }

    /// <summary>
    /// For an orthographic camera fov is the orthographic size.
    /// </summary>
    protected void SetParams(bool ortho, float fov, float near, float far, Vector3 pos, Vector3 rot) {
        cam.orthographic = ortho;
        if (ortho) cam.orthographicSize = fov;
        else cam.fieldOfView = fov;
        cam.nearClipPlane = near;
        cam.farClipPlane = far;
        transform.position = pos;
        transform.rotation = Quaternion.Euler(rot);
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
