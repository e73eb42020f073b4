using UnityEngine;

/// <summary>
/// A camera singleton that post effects attach to.
/// </summary>
public interface IGameCamera {
    GameObject gameObject { get; }
    Camera Cam { get; }
}
