using UnityEngine;

/// <summary>
/// Opens and closes closeups over the host scene. ActivateCloseup sends Begin(true) to the host and
/// activates the closeup, from the cache or loaded; the closeup's Activate calls
/// ProceedCloseupActivation, which plays the pop-in and then sends Complete(true). The closeup's
/// PrepareForUnload sends Begin(false), on which this plays the pop-out and sends Complete(false).
/// The pop drives the closeup mode of the fade effect (the scene behind is blurred).
/// </summary>
public class CloseupActivator : MonoBehaviour, ICloseupEventsReceiver {
    public static CloseupActivator Instance = null;

    public float popTime = 0.3f;

    SceneFadeEffect fadeEffect;
    float popLevel = 0;     // 1 is open
    int popDirection = 0;   // 1 popping in, -1 popping out

    void Awake() {
        Instance = this;
        CloseupEventProcessor.Instance.AddEventsReceiver(this);
    }

    public void ActivateCloseup(HogScene target, CloseupParams clp) {
        CloseupEventProcessor.Instance.TriggerTransitionBeginEvent(true);

        GameScene cached = AssetLoader.Instance.GetCachedScene(target);
        if (cached != null) {
            cached.Activate(true);
        } else {
            AssetLoader.Instance.LoadScene(target, false, true);
        }
    }

    public void ProceedCloseupActivation() {
        popDirection = 1;
    }

    public void OnCloseupTransitionBegin(bool isPopIn) {
        if (!isPopIn) popDirection = -1;
    }

    public void OnCloseupTransitionComplete(bool isPopIn) {
    }

    void Update() {
        if (popDirection == 0) return;

        float step = popTime > 0 ? PerformanceManager.Instance.DeltaTime / popTime : 1;
        popLevel = popDirection > 0 ? Mathf.Min(1, popLevel + step) : Mathf.Max(0, popLevel - step);

        // SceneActivator adds the effect in its Start.
        if (fadeEffect == null) fadeEffect = InterfaceBack.Instance.GetComponent<SceneFadeEffect>();
        fadeEffect.mode = 0;
        fadeEffect.state = popLevel > 0;
        fadeEffect.fadeLevel = popLevel;

        if (popDirection > 0 ? popLevel < 1 : popLevel > 0) return;
        bool isPopIn = popDirection > 0;
        popDirection = 0;
        CloseupEventProcessor.Instance.TriggerTransitionCompleteEvent(isPopIn);
    }
}
