using UnityEngine;

/// <summary>
/// Switches scenes behind a fade to black. ActivateScene sends Begin(true) and fades out; when the
/// screen is black it sends Complete(true), deactivates the old scene and activates the target,
/// from the cache or loaded. The target's Activate sends Begin(false), on which this fades back in
/// and sends Complete(false). A target loaded as hidden gets Complete(false) with the screen left
/// black.
/// </summary>
public class SceneActivator : MonoBehaviour, ISceneEventsReceiver {
    public static SceneActivator Instance = null;

    public float fadeOutTime = 0.5f;
    public float fadeInTime = 0.5f;
    public Shader blurShader;
    public Shader combineShader;
    public Shader textureSetShader;
    public Shader fadeShader;
    public UltimateFadeEffect.Quality fadeQuality = UltimateFadeEffect.Quality.High;

    SceneFadeEffect fadeEffect;
    float fadeLevel = 1;    // 1 is black; the game starts black
    int fadeDirection = 0;  // 1 fading out, -1 fading in
    bool loadAsHidden = false;
    GameScene oldScene;
    HogScene target;

    public float FadeOutTime {
        get { return fadeOutTime; }
    }

    void Awake() {
        Instance = this;
        SceneEventProcessor.Instance.AddEventsReceiver(this);
    }

    void Start() {
        UltimateFadeEffect.Init(blurShader, combineShader, textureSetShader, fadeShader, SceneCamera.Instance, InterfaceBack.Instance, fadeQuality);
        fadeEffect = InterfaceBack.Instance.GetComponent<SceneFadeEffect>();
    }

    public void ActivateScene(HogScene target, bool loadAsHidden) {
        oldScene = Interface.Instance.currentScene;
        this.target = target;
        this.loadAsHidden = loadAsHidden;
        SceneEventProcessor.Instance.TriggerTransitionBeginEvent(true);
    }

    public void OnSceneTransitionBegin(bool isFadeIn) {
        fadeDirection = isFadeIn ? 1 : -1;
    }

    public void OnSceneTransitionComplete(bool isFadeIn) {
    }

    void Update() {
        if (fadeDirection == 0) return;

        float deltaTime = PerformanceManager.Instance.DeltaTime;
        if (fadeDirection > 0) {
            fadeLevel = fadeOutTime > 0 ? Mathf.Min(1, fadeLevel + deltaTime / fadeOutTime) : 1;
        } else if (!loadAsHidden) {
            fadeLevel = fadeInTime > 0 ? Mathf.Max(0, fadeLevel - deltaTime / fadeInTime) : 0;
        }

        fadeEffect.mode = 1;
        fadeEffect.state = fadeLevel > 0;
        fadeEffect.fadeLevel = fadeLevel;

        if (fadeDirection > 0) {
            if (fadeLevel < 1) return;
            fadeDirection = 0;
            SceneEventProcessor.Instance.TriggerTransitionCompleteEvent(true);
            oldScene.Deactivate();

            GameScene cached = AssetLoader.Instance.GetCachedScene(target);
            if (cached != null) {
                StartCoroutine(cached.CleanupAndActivate(false));
            } else {
                AssetLoader.Instance.LoadScene(target, false, false);
            }
        } else {
            if (fadeLevel > 0 && !loadAsHidden) return;
            fadeDirection = 0;
            loadAsHidden = false;
            SceneEventProcessor.Instance.TriggerTransitionCompleteEvent(false);
        }
    }
}
