using UnityEngine;

/// <summary>
/// Base of the transition effect on the fade layer camera: state turns it on, fadeLevel runs from
/// 0 (clear) to 1 (full), mode picks the closeup (0) or the scene (1) effect.
/// </summary>
public abstract class SceneFadeEffect : MonoBehaviour
{
    public abstract bool state { set; }
    public abstract float fadeLevel { set; }
    public abstract float fadeMult { set; }
    public abstract int mode { set; }
}
