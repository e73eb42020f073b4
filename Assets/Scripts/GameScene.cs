/*
 * Controls the lifecycle of one scene or closeup in the game. Init sets up lookups and either
 * activates the scene or leaves it preloaded. Activate shows the objects, picks the camera and
 * syncs each visualizer with LogicalUnitProcessor records. Deactivate and GoTo/GoBack hand control
 * on through the scene and closeup event processors. While a closeup covers a host scene, the host
 * runs in offline mode and applies only instant changes; instantVisCounter then stops the later
 * online pass from replaying them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class GameScene: MonoBehaviour, ICloseupEventsReceiver, ILogicalChangeReceiver, ISceneEventsReceiver{
    // Used to store runtime object states
    public class objState {
        public GameObject go;
        public bool st;
    };

    public bool requireInterface = true;
    // Scene attributes in Hoggs
    [HideInInspector] public int chapter = 1;
    [HideInInspector] public int scene = 1;
    [HideInInspector] public int suffix = 0;
    [HideInInspector] public int curTargetIndex = 0;
    [HideInInspector] public int curResIndex = 0;
    // Used to determine whether we can go back, and where
    [HideInInspector] public int prevScene = 0;
    [HideInInspector] public int prevSuffix = 0;
    [HideInInspector] public bool isCloseup = false;
    [HideInInspector] public bool containsMinigame = false;
    /// <summary>
    /// Kept for code that rebuilds the scene from its code value.
    /// </summary>
    [HideInInspector] public int resShift = 0; // used to calculate the proper resource after reconstructing from code
    public HLMNodeBase gameSceneLock;
    private uint uid;
    /// <summary>
    /// Set to -1 so that the first read of SceneCode or GetHashCode builds the code.
    /// </summary>
    private int sceneCode = -1;
    private int hashCode;
    /// <summary>
    /// Page cursor for PeekNextRecord in offline mode. It persists between calls, so each offline
    /// pass continues where the last one stopped.
    /// </summary>
    private ulong offlinePage = 0;
    /// <summary>
    /// Chooses between PerformOfflineChanges and PerformOnlineChanges in OnLogicalStateChanged.
    /// </summary>
    private bool useOfflineMode = false;
    [HideInInspector] public InitialStateHandler[] initialStateHandlers;
    [HideInInspector] public GameSceneRichComponent[] gameSceneComponents;
    [HideInInspector] public UnitVisualizer[] visualizers;
    private UnitVisualizerHelper visHelper;
    private bool visInitDone = false;
    [HideInInspector] public GameObject[] childrenObj;
    private GameObject[] topObjects;    // root-level objects in the scene
    /// <summary>
    /// Holds the saved active flags. ActivateOnLoad reads it by childrenObj index, while
    /// DeactivateTopObjects and ActivateTopObjects read and write it by topObjects index.
    /// </summary>
    [HideInInspector] public bool[] childrenSt;
    [HideInInspector] public bool cameraIsOrtho;
    [HideInInspector] public float cameraFov;
    [HideInInspector] public float cameraFarPlane;
    [HideInInspector] public float cameraNearPlane;
    [HideInInspector] public Vector3 cameraPos;
    [HideInInspector] public Vector3 cameraRot;
    [HideInInspector] public bool isRunning = false;     // True between Activate and Deactivate calls
    public object SceneFadeEffectsContext;

    HashSet<ISceneActivationEventsReceiver> eventsReceivers = new HashSet<ISceneActivationEventsReceiver>();
    /// <summary>
    /// Counts use -1 to mark minigame and sound visualizers whose state Activate sets directly.
    /// </summary>
    Dictionary<UnitVisualizer, int> instantVisCounter = new Dictionary<UnitVisualizer, int>();  // Used for instant changes. Whenever refcount hits zero, it will be removed from this map. No need for it then.
    /// <summary>
    /// Filled in Init from each component's activeZoneCollider.
    /// </summary>
    public Dictionary<Collider, GameSceneRichComponent> gameSceneCompByCollider = new Dictionary<Collider, GameSceneRichComponent>();
    
    [HideInInspector]
    public ActiveZoneHelper activeZoneHelper = new ActiveZoneHelper();

    public override string ToString() {
        return chapter.ToString() + "_" + scene.ToString () + "_" + suffix.ToString () + (isCloseup? "_closeup": string.Empty);
    }

    void RegenerateCodes() {
        // Packs the address into one int, with chapter in the bits from 16 up, scene in bits 8-15
        // and suffix in the low 8 bits. For example, chapter 2, scene 3, suffix 1 gives 131072 +
        // 768 + 1 = 131841. Each part keeps its own bits only while scene and suffix stay below
        // 256.
        sceneCode = (chapter << 16) | (scene << 8) | suffix;
        // The hash is the scene code XORed with the session id. Equal scene codes therefore hash
        // alike within one session.
        hashCode = sceneCode ^ HelperFuncs.SessionId;
    }

    public int SceneCode {
        get {
            if (sceneCode < 0) RegenerateCodes();
            return sceneCode;
        }
    }

    public override int GetHashCode() {
        if (sceneCode < 0) RegenerateCodes();
        return hashCode;
    }

    public override bool Equals(object obj) {
        GameScene gs = obj as GameScene;
        if (gs == null) return false;
        // Two GameScene instances are equal when they share chapter, scene and suffix, whatever
        // their other state is.
        return SceneCode == gs.SceneCode;
    }

    /// <summary>
    /// Walks up from the component's own transform through its parents and returns the first
    /// GameScene found. Returns null if no ancestor has one.
    /// </summary>
    public static GameScene FindParentScene(Component slave) {
        Transform p = slave.transform;
        GameScene gs = null;
        while (p != null) {
            gs = p.GetComponent<GameScene>();
            if (gs != null) break;
            p = p.parent;
        }
        return gs;
    }

    public void AddActivationEventsReceiver(ISceneActivationEventsReceiver target) {
        if (!eventsReceivers.Contains(target)) {
            eventsReceivers.Add(target);
        }
    }

    public void RemoveActivationEventsReceiver(ISceneActivationEventsReceiver target) {
        if (eventsReceivers.Contains(target)) {
            eventsReceivers.Remove(target);
        }
    }

    private void SendActivationEvents(bool isOffscreen) {
        if (eventsReceivers.Count == 0) {
            return;
        }

        // Copies the receivers into an array first, so a receiver can add or remove itself during
        // its callback without changing the set while it is being enumerated.
        ISceneActivationEventsReceiver[] inorder = new ISceneActivationEventsReceiver[eventsReceivers.Count];
        eventsReceivers.CopyTo(inorder);

        for (int i = 0; i < inorder.Length; ++i) {
            inorder[i].OnSceneActivated(isOffscreen);
        }
    }

    private void SendDeactivationEvents(bool offscreen) {
        if (eventsReceivers.Count == 0) {
            return;
        }

        // Copies to an array for the same reason as SendActivationEvents.
        ISceneActivationEventsReceiver[] inorder = new ISceneActivationEventsReceiver[eventsReceivers.Count];
        eventsReceivers.CopyTo(inorder);

        for (int i = 0; i < inorder.Length; ++i) {
            inorder[i].OnSceneDeactivated(offscreen);
        }
    }

    /// <summary>
    /// Closeups use the CloseupCamera singleton and scenes use SceneCamera. Either falls back to
    /// Camera.main when its singleton does not exist.
    /// </summary>
    public Camera cam {
        get {
            if (isCloseup) {
                if (CloseupCamera.Instance != null) return CloseupCamera.Instance.Cam;
            } else if (SceneCamera.Instance != null) {
                return SceneCamera.Instance.Cam;
            }
            return Camera.main;
        }
    }

    public Rect GetImageBounds() {
        // Maps the viewport's bottom-left (0,0) and top-right (1,1) corners to world space at the
        // near plane. The Rect takes its origin from the first corner and its size from the
        // difference between the two.
        Vector3 leftMost = cam.ViewportToWorldPoint(new Vector3(0, 0, cam.nearClipPlane));
        Vector3 rightMost = cam.ViewportToWorldPoint(new Vector3(1, 1, cam.nearClipPlane));
        Rect bounds = new Rect(
            leftMost.x,
            leftMost.y,
            rightMost.x - leftMost.x,
            rightMost.y - leftMost.y
            );

        return bounds;
    }

    public void OnCloseupTransitionBegin(bool isPopIn) {
        // Prevent any kind of interactions while transition's going on.
        gameSceneLock.IsLocked = true;

        // A host scene that is being covered by a closeup switches to offline mode and stops being
        // the current scene.
        if (!isCloseup && isPopIn) {
            InitOfflineMode();

            Interface.Instance.currentScene = null;
            HLMPort.Detach(gameSceneLock);
        }

        // A closeup that is closing detaches its lock and stops the closeup audio loop.
        if (isCloseup && !isPopIn) {
            HLMPort.Detach(gameSceneLock);
            DynamicManager<AudioManager>.Instance.StopLoopCloseup();
        }
    }

    void PerformVideoCaching() {
        for (int i = 0; i < visualizers.Length; ++i) {
            if (visualizers[i] is Video_Visualizer) {
                Video_Visualizer vidvis = visualizers[i] as Video_Visualizer;
                // Normal mode caches only when the unit can still reach a higher target state. For
                // example, with toStates {1, 3} a unit in state 2 is cached and one in state 3 is
                // not. Force mode always caches.
                if (vidvis.caching == Video_Visualizer.CachingMode.Normal) {
                    int max = -1;
                    for (int j = 0; j < vidvis.handledStates.Length; ++j) {
                        for (int k = 0; k < vidvis.handledStates[j].toStates.Length; ++k) {
                            max = Mathf.Max(max, vidvis.handledStates[j].toStates[k]);
                        }
                    }
                    if (vidvis.Unit.currentStateNum < max) {
                        VideoCachingManager.Instance.DoCache(vidvis.videoID);
                    }
                } else if (vidvis.caching == Video_Visualizer.CachingMode.Force) {
                    VideoCachingManager.Instance.DoCache(vidvis.videoID);
                }
            }
        }
    }

    void PerformInstantChanges() {
        // First thing we need to do is set all currently available instant states.
        ulong ipage = 0;
        // Just apply first fromState, since the MVS will ensure that we will receive all transitions ending up at the current state.
        StateChangeRecord ircrd = LogicalUnitProcessor.Instance.PeekNextRecord(this, ref ipage);
        while (ircrd != null) {
            UnitVisualizer[] vislist = visHelper.GetVisualizer(ircrd.unitName, ircrd.fromState, ircrd.toState);
            if (vislist != null) {
                for (int i = 0; i < vislist.Length; ++i) {
                    if (vislist[i].CheckInstantState(ircrd.fromState, ircrd.toState)) {
                        // Passing true to SetCurrentState applies the target state at once.
                        activeZoneHelper.BindCollider(vislist[i].SetCurrentState(ircrd.toState, true), vislist[i]);

                        // Counts each instant record per visualizer. When PerformOnlineChanges
                        // later consumes the same records, it skips them and counts down. For
                        // example, two instant records give a count of 2, which the online pass
                        // brings back to 0 and then removes.
                        if (!instantVisCounter.ContainsKey(vislist[i])) {
                            instantVisCounter.Add(vislist[i], 1);
                        } else {
                            ++instantVisCounter[vislist[i]];
                        }
                    }
                }
            }
            ircrd = LogicalUnitProcessor.Instance.PeekNextRecord(this, ref ipage);
        }
    }

    /// <summary>
    /// Clears the instant counts and rewinds the offline page. Activate calls it and then turns
    /// offline mode off again, so there it only resets state.
    /// </summary>
    void InitOfflineMode() {
        instantVisCounter.Clear();
        offlinePage = 0;
        useOfflineMode = true;
    }

    void PerformOfflineChanges() {
        StateChangeRecord crd = LogicalUnitProcessor.Instance.PeekNextRecord(this, ref offlinePage);

        while (crd != null) {
            UnitVisualizer[] vislist = visHelper.GetVisualizer(crd.unitName, crd.fromState, crd.toState);
            if (vislist != null) {
                for (int i = 0; i < vislist.Length; ++i) {
                    // Only instant transitions run while offline. The others stay queued in
                    // LogicalUnitProcessor until the next online pass.
                    if (vislist[i].CheckInstantState(crd.fromState, crd.toState)) {
                        // The lock's counter methods are passed as callbacks alongside the queued
                        // change.
                        vislist[i].QueueStateChange(crd.fromState, crd.toState, gameSceneLock.IncrLockCounter, gameSceneLock.DecrLockCounter);
                        Collider activeZoneCollider = vislist[i].InitiateStateChange(crd.fromState, crd.toState);
                        activeZoneHelper.BindCollider(activeZoneCollider, vislist[i]);
                        
                        if (!instantVisCounter.ContainsKey(vislist[i])) {
                            instantVisCounter.Add(vislist[i], 1);
                        } else {
                            ++instantVisCounter[vislist[i]];
                        }
                    }
                }
            }
            
            crd = LogicalUnitProcessor.Instance.PeekNextRecord(this, ref offlinePage);
        }
        
        // Starts the queued state changes that the loop above registered.
        UnitVisualizer.TryProcessQueue();
    }

    void PerformOnlineChanges() {
        // GetNextRecord consumes records, unlike the PeekNextRecord calls used in the instant and
        // offline passes.
        StateChangeRecord crd = LogicalUnitProcessor.Instance.GetNextRecord(this);

        while (crd != null) {
            UnitVisualizer[] vislist = visHelper.GetVisualizer(crd.unitName, crd.fromState, crd.toState);
            if (vislist != null) {
                for (int i = 0; i < vislist.Length; ++i) {

                    // Are we performing instant changes?
                    if (instantVisCounter.ContainsKey(vislist[i])) {

                        // Check if instant, just in case?
                        if (vislist[i].CheckInstantState(crd.fromState, crd.toState)) {
                            --instantVisCounter[vislist[i]];
                            if (instantVisCounter[vislist[i]] == 0) {
                                instantVisCounter.Remove(vislist[i]);
                            }
                        }

                        continue;
                    }

                    // usually it's only one. But multiple is still supported.
                    vislist[i].QueueStateChange(crd.fromState, crd.toState, gameSceneLock.IncrLockCounter, gameSceneLock.DecrLockCounter);
                    Collider activeZoneCollider = vislist[i].InitiateStateChange(crd.fromState, crd.toState);
                    activeZoneHelper.BindCollider(activeZoneCollider, vislist[i]);
                }
            }
            
            crd = LogicalUnitProcessor.Instance.GetNextRecord(this);
        }

        // Start state change animations on queued visualizers
        UnitVisualizer.TryProcessQueue();
        // Clearing the counter here means instant counts never carry over past one online pass.
        instantVisCounter.Clear();
    }

    public void OnCloseupTransitionComplete(bool isPopIn) {        
        // A closeup that has finished opening starts running, first catching up on records that
        // arrived during the transition.
        if (isCloseup && isPopIn) {
            SendActivationEvents(false);
            // Catch any states that changed while we were away
            PerformOnlineChanges();
            HLMPort.Attach(gameSceneLock);
            gameSceneLock.IsLocked = false;
        }

        if (!isPopIn) {
            CloseupEventProcessor.Instance.RemoveEventsReceiver(this);
            
            // The host scene leaves offline mode before the online pass. instantVisCounter still
            // holds the offline counts, so changes already shown are skipped.
            if (!isCloseup) {
                useOfflineMode = false;
                Interface.Instance.currentScene = this;
                if (HintManager.Instance != null) {
                    HintManager.Instance.SetCurrentScene(new HogScene(chapter, scene, suffix));
                }
                
                SendActivationEvents(false);
                // Catch any states that changed while we were away
                PerformOnlineChanges();
                
                HLMPort.Attach(gameSceneLock);
                gameSceneLock.IsLocked = false;
            } else {
                // The closeup that closed reports offscreen deactivation and shuts down.
                SendDeactivationEvents(true);
                Deactivate();
            }
        }
    }

    public void OnSceneTransitionComplete(bool isFadeIn) {
        // The receiver is removed on both flags, so the scene handles only one completion for each
        // transition it subscribed to.
        SceneEventProcessor.Instance.RemoveEventsReceiver(this);
        
        // True winds this scene down and false starts it running.
        if (isFadeIn) {
            DynamicManager<AudioManager>.Instance.StopLoop();
            SendDeactivationEvents(true);
        } else {
            SendActivationEvents(false);
            // Catch any states that changed while we were away
            PerformOnlineChanges();
            HLMPort.Attach(gameSceneLock);
            gameSceneLock.IsLocked = false;
        }
    }

    public void OnSceneTransitionBegin(bool isFadeIn) {
        if (isFadeIn) {
            // Prevent any kind of interactions while transition's going on.
            gameSceneLock.IsLocked = true;
            HLMPort.Detach(gameSceneLock);
            SendDeactivationEvents(false);
        }
    }

    public void ActivateOnLoad(bool _isCloseup) {
        // Path for first activation
        List<GameObject> topList = new List<GameObject>(10);
        for (int i = 0; i < childrenObj.Length; ++i) {
            childrenObj[i].SetActive(childrenSt[i]);
            if (childrenObj[i].transform.parent == transform) topList.Add(childrenObj[i]);
        }

        topObjects = new GameObject[topList.Count];
        for (int i = 0; i < topObjects.Length; ++i) {
            topObjects[i] = topList[i];
        }

        // Disables the top objects, storing their current active flags, and re-enables them only
        // after isRunning is true. GameSceneRichComponent.OnEnable skips hover registration while
        // isRunning is false, so this order lets it register.
        DeactivateTopObjects();

        isRunning = true;
        isCloseup = _isCloseup;

        ActivateTopObjects();
    }

    /// <summary>
    /// Runs every handler's Set, except those whose visualizer is already in instantVisCounter.
    /// </summary>
    public void SetInitialStates() {
        if (instantVisCounter.Count == 0) {
            for (int i = 0; i < initialStateHandlers.Length; ++i) {
                initialStateHandlers[i].Set();
            }
        } else {
            // Grayout UI elements, but skip ones with instant changes
            for (int i = 0; i < initialStateHandlers.Length; ++i) {
                if (!instantVisCounter.ContainsKey(initialStateHandlers[i].Vis)) {
                    initialStateHandlers[i].Set();
                }
            }
        }
    }

    /// <summary>
    /// Restores each top object from childrenSt at the same index, where DeactivateTopObjects
    /// stored it.
    /// </summary>
    void ActivateTopObjects() {
        for (int i = 0; i < topObjects.Length; ++i) {
            topObjects[i].SetActive(childrenSt[i]);
        }
    }

    public void Activate(bool _isCloseup) {
        // 0 Change physical layer based on whether it's closeup or not
        isCloseup = _isCloseup;
        for (int i = 0; i < childrenObj.Length; ++i) {
            // Layers 2 and 12 map to each other and the other layers map to 10 or 0. For example,
            // in closeup mode layer 2 becomes 12 and layer 0 becomes 10. Going back to scene mode,
            // 12 becomes 2 and 10 becomes 0.
            childrenObj[i].layer = (isCloseup ? 
                // This one is closeup mode
                // Check if we have camframe or sceneframe?
                ((childrenObj[i].layer == 2)||(childrenObj[i].layer == 12))? 12 : 10 :
                // This one's scene mode
                // Check if we have camframe or sceneframe?
                 ((childrenObj[i].layer == 2)||(childrenObj[i].layer == 12))? 2 : 0);
        }

        // 1 Activate all objects
        // skip if already all activated
        if (!isRunning) {
            // topObjects is null until the first ActivateOnLoad. Later activations only re-enable
            // the saved top objects.
            if (topObjects == null) {
                ActivateOnLoad(_isCloseup);
            } else {
                isRunning = true;
                ActivateTopObjects();
            }
        }
        
        // 2 Determine which camera to use, set its params and jump to proper layer
        if (isCloseup) {
            CloseupCamera.Instance.UpdateCameraParams(this);
            CloseupEventProcessor.Instance.AddEventsReceiver(this);
            
            CloseupActivator.Instance.ProceedCloseupActivation();
            // host wasn't closeup, so we have to activate closeup object
        } else {
            SceneCamera.Instance.UpdateCameraParams(this);
            SceneEventProcessor.Instance.AddEventsReceiver(this);
            // A scene starts its own transition with false, which leads to
            // OnSceneTransitionComplete(false) and the online catch-up there.
            SceneEventProcessor.Instance.TriggerTransitionBeginEvent(false);
        }

        LogicalUnitProcessor.Instance.AddEventsReceiver(this);
        
        // 3 Perform instant unit changes
        Interface.Instance.currentScene = this;

        if (HintManager.Instance != null) {
            HintManager.Instance.SetCurrentScene(new HogScene(chapter, scene, suffix));
        }

        // Resets the counter and page without entering offline mode.
        InitOfflineMode();
        useOfflineMode = false;

        if (containsMinigame) {
            for (int i = 0; i < visualizers.Length; ++i) {
                if (!(visualizers[i] is MiniGame_Visualizer)) {
                    continue;
                }

                if (instantVisCounter.ContainsKey(visualizers[i])) {
                    continue;
                }

                if (!LogicalUnitProcessor.Instance.units.ContainsKey(visualizers[i].UnitName)) {
                    continue;
                }

                // Minigame visualizers jump straight to their unit's current state. They are
                // marked -1 so the steps below, and the next online pass, leave them alone.
                Collider activeZone = visualizers[i].SetCurrentState(LogicalUnitProcessor.Instance.units[visualizers[i].UnitName].currentStateNum, true);
                activeZoneHelper.BindCollider(activeZone, visualizers[i]);
                instantVisCounter[visualizers[i]] = -1;
            }
        }

        PerformVideoCaching();

        // Video caching runs before the instant changes, while units still hold their current
        // state numbers.
        PerformInstantChanges();

        // -- Make sure that currently running video/audio files are always recognized
        for (int i = 0; i < visualizers.Length; ++i) {
            if (!(visualizers[i] is Sound_Visualizer)) {
                continue;
            }

            if (instantVisCounter.ContainsKey(visualizers[i])) {
                continue;
            }

            if (!LogicalUnitProcessor.Instance.units.ContainsKey(visualizers[i].UnitName)) {
                continue;
            }

            // Sound visualizers also take the unit's current state, but pass false instead of
            // true, and are marked -1 like minigames.
            Collider activeZone = visualizers[i].SetCurrentState(LogicalUnitProcessor.Instance.units[visualizers[i].UnitName].currentStateNum, false);
            activeZoneHelper.BindCollider(activeZone, visualizers[i]);
            instantVisCounter[visualizers[i]] = -1;
        }

        // 4 Move pending changes to the active queue
        if (!visInitDone) {
            SetInitialStates();
            ulong page = 0;
            StateChangeRecord crd = LogicalUnitProcessor.Instance.PeekNextRecord(this, ref page);
            HashSet<UnitVisualizer> vset = new HashSet<UnitVisualizer>(); // Mark all unit's initial states a this point.
            
            while (crd != null) {
                // Each visualizer that is not in instantVisCounter takes the fromState of its
                // first pending record. vset.Add returns false for repeats. The online pass can
                // then animate from there, for example through 1→2 and then 2→3 starting at state
                // 1.
                UnitVisualizer[] tmp = visHelper.GetVisualizer(crd.unitName, crd.fromState);
                
                if (tmp != null) {
                    for (int j = 0; j < tmp.Length; ++j) {
                        // Exclude instant states
                        if (!instantVisCounter.ContainsKey(tmp[j]) && vset.Add(tmp[j])) {
                            // Handle itself if nonexistant
                            Collider activeZone = tmp[j].SetCurrentState(crd.fromState);
                            activeZoneHelper.BindCollider(activeZone, tmp[j]);
                        }
                    }
                }
                
                crd = LogicalUnitProcessor.Instance.PeekNextRecord(this, ref page);
            }

            // Visualizers with no pending record take their unit's current state directly.
            // Visualizers whose unit is not registered are left unchanged.
            for (int i = 0; i < visualizers.Length; ++i) {
                if (!instantVisCounter.ContainsKey(visualizers[i]) && vset.Add(visualizers[i])) {
                    if (!LogicalUnitProcessor.Instance.units.ContainsKey(visualizers[i].UnitName)) {
                        continue;
                    }

                    Collider activeZone = visualizers[i].SetCurrentState(LogicalUnitProcessor.Instance.units[visualizers[i].UnitName].currentStateNum);
                    activeZoneHelper.BindCollider(activeZone, visualizers[i]);
                }
            }

            // Initial state processing complete
            visInitDone = true;
        }

        // The fade context is created here and destroyed in Deactivate, so each activation period
        // gets one.
        if (SceneFadeEffectsContext == null) {
            SceneFadeEffectsContext = ObjectFader.Instance.CreateContext();
        }

        if (isCloseup) {
            // The uid reference taken here is released in Deactivate on the camera picked by
            // isCloseup at that time.
            CloseupCamera.Instance.RefObject(uid);
        } else {
            SceneCamera.Instance.RefObject(uid);
        }

        if (requireInterface && Interface.Instance != null) {
            // Ensure we have the proper state
            if (Interface.Instance.curState == Interface.State.Disabled) {
                Interface.Instance.pendState = Interface.State.Hidden;
            }
            if (Interface.Instance.curTopState == Interface.TopState.Disabled) {
                Interface.Instance.pendTopState = Interface.TopState.Hidden;
            }
        }

        // This activation event passes true, unlike the false passed on transition completion.
        SendActivationEvents(true);
    }

    /// <summary>
    /// Disables every child, not only the top objects, without saving their flags.
    /// </summary>
    public void DeactivateOnLoad() {
        // Path at very load time, when the object is newly instantiated
        for (int i = 0; i < childrenObj.Length; ++i) {
            childrenObj[i].SetActive (false);
        }

        isRunning = false;
    }

    /// <summary>
    /// Records each top object's activeSelf in childrenSt at the same index before disabling it, so
    /// ActivateTopObjects can restore it.
    /// </summary>
    void DeactivateTopObjects() {
        for (int i = 0; i < topObjects.Length; ++i) {
            childrenSt[i] = topObjects[i].activeSelf;
            topObjects[i].SetActive(false);
        }
    }

    public void Deactivate() {
        DeactivateTopObjects();
        
        if (LogicalUnitProcessor.Instance != null) {
            LogicalUnitProcessor.Instance.RemoveEventsReceiver (this);
        }

        // Clears the current scene only if it still points here, so it does not overwrite a scene
        // that has already taken over.
        if (Interface.Instance != null && Interface.Instance.currentScene == this) Interface.Instance.currentScene = null;
        ObjectFader.Instance.DestroyContext(SceneFadeEffectsContext); SceneFadeEffectsContext = null;

        if (isCloseup) {
            CloseupCamera.Instance.UnrefObject(uid);
        } else {
            SceneCamera.Instance.UnrefObject(uid);
        }
        isRunning = false;
    }

    public void PrepareForUnload() {
        if (Interface.Instance != null) {
            Interface.Instance.DeActivateSkipButton();
        }

        // Locks interaction. A closeup also starts its closing transition here, which is the only
        // step GoBack takes for a closeup.
        gameSceneLock.IsLocked = true;

        if (isCloseup) {
            PerformanceManager.Instance.DeltaTimeFetchEnabled = false;
            CloseupEventProcessor.Instance.TriggerTransitionBeginEvent(false);
        }
    }

    /// <summary>
    /// Returns false without side effects when the event processors are missing, when called on a
    /// closeup, or when another scene is current. A non-null clp opens a closeup over this scene;
    /// otherwise a full scene change starts.
    /// </summary>
    public bool GoTo(HogScene target, CloseupParams clp = null, bool loadAsHiddenScene = false) {
        if (SceneEventProcessor.Instance == null || SceneActivator.Instance == null) {
            return false;
        }

        if (isCloseup) {
            // Go to closeup performed inside it
            return false;
        }

        // A different current scene means a transition is already under way.
        if (Interface.Instance != null && Interface.Instance.currentScene != this) {
            // Current scene already locked
            return false;
        }

        PrepareForUnload();
        
        if (clp != null) {
            CloseupEventProcessor.Instance.AddEventsReceiver(this);
            CloseupActivator.Instance.ActivateCloseup(target, clp);
        } else {
            SceneEventProcessor.Instance.AddEventsReceiver(this);
            SceneActivator.Instance.ActivateScene(target, loadAsHiddenScene);
        }
        
        return true;
    }

    /// <summary>
    /// A closeup can always go back. A scene can go back only if prevScene is non-zero, and only
    /// while both singletons exist.
    /// </summary>
    public bool CheckGoBack() {
        if (SceneEventProcessor.Instance == null || SceneActivator.Instance == null) {
            return false;
        }

        if (isCloseup) {
            return true;
        }

        if (prevScene == 0) {
            return false;
        }

        return true;
    }
    
    public void GoBack() {
        if (isCloseup) {
            PrepareForUnload();
            return;
        }

        if (prevScene != 0) {
            PrepareForUnload();
            SceneEventProcessor.Instance.AddEventsReceiver(this);
            // The previous scene is looked up in the same chapter, using prevSuffix.
            SceneActivator.Instance.ActivateScene(new HogScene(chapter, prevScene, prevSuffix), false);
            return;
        }
    } // GoBack()

    /// <summary>
    /// Must run before Activate, since it builds visHelper and the collider map that the activation
    /// steps use. Dictionary.Add throws if two components share one activeZoneCollider.
    /// </summary>
    public void Init(bool preload, bool isCloseup) {
        AssetLoader.Instance.AddToCache(this, preload, isCloseup);
        uid = HelperFuncs.GenUID();
        gameSceneLock.IsLocked = true;

        visHelper = new UnitVisualizerHelper(visualizers);
        // Set up gameSceneCompByCollider
        if (gameSceneComponents != null) {
            for (int i = 0; i < gameSceneComponents.Length; ++i) {
                if (gameSceneComponents[i].activeZoneCollider != null) {
                    gameSceneCompByCollider.Add(gameSceneComponents[i].activeZoneCollider, gameSceneComponents[i]);
                }
            }
        }


        // A non-preloaded scene unloads unused assets and then activates. A preloaded scene
        // finishes init without activating.
        if (!preload) {
            StartCoroutine(CleanupAndFinishInit(isCloseup));
        } else {
            OnInitComplete(false, isCloseup);
        }
    }

    void OnInitComplete(bool activate, bool isCloseup) {
        // Both paths release one AssetLoader load-queue reference.
        AssetLoader.Instance.UnrefLoadQueue();
        if (activate) {
            Activate(isCloseup);
        }
    }

    IEnumerator CleanupAndFinishInit(bool isCloseup) {
        AsyncOperation op = Resources.UnloadUnusedAssets();
        yield return op;
        OnInitComplete(true, isCloseup);
    }

    /// <summary>
    /// Caller must run this through StartCoroutine. Activation happens only after the asset unload
    /// completes.
    /// </summary>
    public IEnumerator CleanupAndActivate(bool isCloseup) {
        AsyncOperation op = Resources.UnloadUnusedAssets();
        yield return op;
        Activate(isCloseup);
    }

    #region LogicalUnitState change interface
    /// <summary>
    /// Called by LogicalUnitProcessor for scenes registered in Activate.
    /// </summary>
    public void OnLogicalStateChanged() {
        if (useOfflineMode) {
            PerformOfflineChanges();
        } else {
            PerformOnlineChanges();
        }
    }
    #endregion
};
