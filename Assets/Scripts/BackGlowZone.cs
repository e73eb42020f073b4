using UnityEngine;

/// <summary>
/// The glow of the go-back zone at the bottom of the screen. Interface turns it on while the mouse
/// is in the zone and a click there goes back; the object fades in and out over
/// GameConfig.objectFadeTime.
/// </summary>
public class BackGlowZone : MonoBehaviour {
    public static BackGlowZone Instance = null;

    bool status = false;
    object fadeContext;

    public bool Status {
        get { return status; }
    }

    void Awake() {
        Instance = this;
    }

    void Start() {
        fadeContext = ObjectFader.Instance.CreateContext();
        ObjectFader.Instance.SetInitialState(gameObject, true, ObjectFader.Params.DisableRenderer, status);
    }

    public void ActivateEffect() {
        if (status) return;
        status = true;
        ObjectFader.Instance.Fade(gameObject, true, true, ObjectFader.Operation.FadeOut, GameConfig.Instance.objectFadeTime, null, fadeContext);
    }

    public void DeactivateEffect() {
        if (!status) return;
        status = false;
        ObjectFader.Instance.Fade(gameObject, true, true, ObjectFader.Operation.FadeIn, GameConfig.Instance.objectFadeTime,
            ObjectFader.Params.DisableRenderer, null, null, fadeContext);
    }
}
