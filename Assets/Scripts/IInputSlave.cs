using UnityEngine;

/// <summary>
/// Takes presses and drag releases from InputHelper (see InputHelper.GrabInput). obj is null for a
/// press and the dragged or turned object for its release.
/// </summary>
public interface IInputSlave
{
    InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos);
}
