using UnityEngine;

/// <summary>
/// Takes hovers from InputHelper (see InputHelper.AddHoverTarget). It is passed over while one of
/// its lock nodes is locked.
/// </summary>
public interface IHoverSlave
{
    HLMNodeBase[] GetHoverLockNodes();
    bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase);
    void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase);
}
