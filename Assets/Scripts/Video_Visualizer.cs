/*
 * Plays a video as a unit's state change. A def in handledStates with a matching from and to state
 * starts playback, while settings such as videoID, the fades and skip apply to every def alike.
 * ActivateVideoPlayback sets phase 1 and enables Update, which calls VideoManager.Init with four
 * callbacks. OnPlaybackStart and OnPlaybackEnd each advance phase, and at phase 4 Update ends the
 * run through CompleteUpdatePhase. During playback the interface can be hidden and then restored,
 * the cameras are disabled after the start fade and re-enabled as the end fade begins, and a skip
 * button cancels the video.
 */
using System.Xml.Serialization;

public class Video_Visualizer : UnitVisualizer, IHoverSlave
{
    public enum CachingMode
    {
        Normal,
        Force,
        NoCache
    }
    /// <summary>
    /// Defs only pick which transitions play the video and which cursor and collider go with the
    /// from-state.
    /// </summary>
    [System.Serializable]
    public class StateChangeDef
    {
        public int priority;
        
        public string fromState;
        
        public string toState;
        
        [UnityEngine.HideInInspector]
        public int[] fromStates;
        [UnityEngine.HideInInspector]
        public int[] toStates;
        public UnityEngine.Collider fromStateCollider;
        
        public CursorManager.CursorType cursorType = CursorManager.CursorType.Action;
    }
    public string unitName;
    
    [UnityEngine.HideInInspector]
    public FromStateMapElement[] stateChangeMap;

    private System.Action unrefLockAction;
    /// <summary>
    /// True when playback was started by SetCurrentState; it removes the start fade.
    /// </summary>
    private bool pendIsInstant;
    
    public StateChangeDef[] handledStates;
    public string videoID;
    public bool isInstant = true;
    /// <summary>
    /// Fade lengths are passed to VideoManager.Init; fadeOnStart and fadeOnEnd replace them with 0
    /// when turned off.
    /// </summary>
    public float startFadeTime = 0.25f;
    public float endFadeTime = 0.25f;
    public bool hideInterface = true;
    public bool fadeOnStart = true;
    public bool fadeOnEnd = true;
    public bool skipAvailable = true;
    /// <summary>
    /// Interface state saved by OnPlaybackStart and restored by OnPlaybackEnd.
    /// </summary>
    private Interface.State lastState;
    private Interface.TopState lastTopState;
    public SoundID sound;
    public bool useGameAspect;
    public bool forceUnlockInterface;
    public bool noBlock;
    public float time;
    public CachingMode caching;
    
    /// <summary>
    /// -1 idle, 1 about to start, 2 started and waiting for playback, 3 playing, 4 finished.
    /// </summary>
    private int phase = -1;
    
    /// <summary>
    /// Set only when OnStartFadeComplete disabled the scene camera, so OnEndFadeBegin re-enables
    /// only what it disabled.
    /// </summary>
    private bool enableSceneCameraTriggered;
    /// <summary>
    /// Set once ProcessQueue has run for a noBlock video; CompleteUpdatePhase reads it.
    /// </summary>
    private bool noBlockActionComplete = false;
    public string sourceXML;
    
    public override string UnitName
	{
		get
		{
			return unitName;
		}
	}
    
    /// <summary>
    /// A def matches only if it lists both states; the first match in array order wins.
    /// </summary>
    private StateChangeDef FindState(int fromState, int toState)
    {
        for(int i = 0; i < handledStates.Length; i++)
        {
            StateChangeDef def = handledStates[i];
            bool fromMatched = false;
            for(int j = 0; j < def.fromStates.Length; j++)
            {
                if(def.fromStates[j] == fromState)
                {
                    fromMatched = true;
                    break;
                }
            }
            if(!fromMatched)
                continue;
                
            bool toMatched = false;
            for(int j = 0; j < def.toStates.Length; j++)
            {
                if(def.toStates[j] == toState)
                {
                    toMatched = true;
                    break;
                }
            }
            if(toMatched)
                return def;
        }
        return null;
    }
    
    private StateChangeDef FindFromState(int fromState)
    {
        for(int i = 0; i < handledStates.Length; i++)
        {
            StateChangeDef def = handledStates[i];
            for(int j = 0; j < def.fromStates.Length; j++)
            {
                if(def.fromStates[j] == fromState)
                {
                    return def;
                }
            }
        }
        return null;
    }
    
    private StateChangeDef FindToState(int toState)
    {
        for(int i = 0; i < handledStates.Length; i++)
        {
            StateChangeDef def = handledStates[i];
            
            for(int j = 0; j < def.toStates.Length; j++)
            {
                if(def.toStates[j] == toState)
                {
                    return def;
                }
            }
        }
        return null;
    }
    
    public override int GetPriority (int fromState, int toState)
    {
        StateChangeDef holder = FindState(fromState, toState);
        
        return (holder == null) ? 0 : holder.priority;
    }
    
    public override FromStateMapElement[] GetStateChangeMap()
    {
        return stateChangeMap;
    }

    /// <summary>
    /// Returns the collider of the first def whose from-states include the target state, or null.
    /// </summary>
    public override UnityEngine.Collider InitiateStateChange(int fromState, int toState)
    {
        StateChangeDef holder = FindFromState(toState);
        return (holder == null) ? null : holder.fromStateCollider;
    }

    public override UnityEngine.Collider SetCurrentState(int stateNum, bool instant)
    {
        StateChangeDef holder = FindFromState(stateNum);
        
        UnityEngine.Collider returnCollider = null;
        
        if(holder == null)
        {
            holder = FindToState(stateNum);
            if(holder == null)
            {
                return null;
            }
            returnCollider = null;
        }
        else
        {
            returnCollider = holder.fromStateCollider;
        }
        
        // Without instant, only the collider is returned and no video plays.
        if(!instant)
        {
            return returnCollider;
        }
        
        // An instant set plays the video at once. The game scene lock is held for this object and
        // released by FallbackUnlockCallback when the run completes, which takes the place of a
        // queue lock action.
        master.gameSceneLock.LockObject(this);
        pendIsInstant = true;
        VideoCachingManager.Instance.DoCache(videoID);
        ActivateVideoPlayback(FallbackUnlockCallback);
        
        return returnCollider;
    }
    
    private void FallbackUnlockCallback()
    {
        master.gameSceneLock.UnlockObject(this);
    }
    
    /// <summary>
    /// Claims the cursor at Blocker priority until CompleteUpdatePhase releases it.
    /// forceUnlockInterface turns ForceEnableInterfaceInput on for the same span. Playback itself
    /// starts on the next Update.
    /// </summary>
    public void ActivateVideoPlayback(System.Action unrefLock)
    {
        noBlockActionComplete = false;
        
        if(forceUnlockInterface)
        {
            InputHelper.Instance.ForceEnableInterfaceInput = true;
        }
                
        phase = 1;
        enabled = true;
        
        CursorManager.Instance.ClaimCursor(CursorManager.Priorities.Blocker, CursorManager.CursorType.Normal, true);
        
        unrefLockAction = unrefLock;
    }

    public override void PerformStateChange(int fromState, int toState, System.Action unrefLock)
    {
        // A running video's run is ended first with noBlock true. Its lock action is called
        // directly only if ProcessQueue already ran for it.
        if(phase >= 0)
        {
            CompleteUpdatePhase(true);
        }
        
        StateChangeDef holder = FindState(fromState, toState);
        if(holder == null)
        {
            CompleteStateChange(unrefLock);
            return;
        }
        
        pendIsInstant = false;
        ActivateVideoPlayback(unrefLock);
    }

    public override bool CheckInstantState(int fromState, int toState)
    {
        StateChangeDef holder = FindState(fromState, toState);
        // The shared isInstant flag gives the answer for every matching def.
        return (holder != null) ? isInstant : false;
    }
    
    /// <summary>
    /// Saves the interface state and requests Disabled unless it was Disabled already, then moves
    /// phase from 2 to 3.
    /// </summary>
    private void OnPlaybackStart()
    {
        if(hideInterface)
        {
            lastState = Interface.Instance.curState;
            lastTopState = Interface.Instance.curTopState;
            if(lastState != Interface.State.Disabled)
            {
                Interface.Instance.pendState = Interface.State.Disabled;
                Interface.Instance.pendTopState = Interface.TopState.Disabled;
            }
        }
        
        DynamicManager<AudioManager>.Instance.Play(sound, this);
        
        phase++;
    }
    
    /// <summary>
    /// Disarms and hides the skip button, then cancels with the end fade when fadeOnEnd is set,
    /// otherwise with 0.
    /// </summary>
    private bool SkipCallback()
    {
        SkipButton.Instance.Unarm();
        SkipButton.Instance.SetState(false);
        VideoManager.Instance.Cancel(fadeOnEnd ? endFadeTime : 0);
        return true;
    }
    
    /// <summary>
    /// Restores the saved interface state, or Regular when it was Disabled at start. It then plays
    /// silence and moves phase from 3 to 4.
    /// </summary>
    private void OnPlaybackEnd()
    {
        if(hideInterface && lastState != Interface.State.Disabled)
        {
            Interface.Instance.pendState = lastState;
            Interface.Instance.pendTopState = lastTopState;
        }
        else if(hideInterface && lastState == Interface.State.Disabled)
        {
            Interface.Instance.pendState = Interface.State.Regular;
            Interface.Instance.pendTopState = Interface.TopState.Regular;
        }
        
        DynamicManager<AudioManager>.Instance.Play(SoundID.Silence(), this);
        
        phase++;
    }
    
    /// <summary>
    /// Runs once the start fade finishes. It disables the cameras, arms the skip button and, for
    /// noBlock, runs ProcessQueue once per playback.
    /// </summary>
    private void OnStartFadeComplete()
    {
        InterfaceBack.Instance.DisableCamera();
        CloseupCamera.Instance.DisableCamera();
        if(SceneCamera.Instance.IsEnabled())
        {
            SceneCamera.Instance.DisableCamera();
            enableSceneCameraTriggered = true;
        }
        
        SkipButton.Instance.SetState(true);
        SkipButton.Instance.Rearm(SkipCallback, 0.0f, true);
        
        if(noBlock && !noBlockActionComplete)
        {
            ProcessQueue();
            noBlockActionComplete = true;
        }
    }
    
    /// <summary>
    /// Mirrors OnStartFadeComplete as the end fade begins, and disarms the skip button.
    /// </summary>
    private void OnEndFadeBegin()
    {
        InterfaceBack.Instance.EnableCamera();
        CloseupCamera.Instance.EnableCamera();
        if(enableSceneCameraTriggered)
        {
            enableSceneCameraTriggered = false;
            SceneCamera.Instance.EnableCamera();
        }
        
        SkipButton.Instance.Unarm();
        SkipButton.Instance.SetState(false);
    }
    
    void Update()
    {
        if(phase <= 0)
        {
            enabled = false;
            return;
        }
        // Phase goes to 2 before Init, so a callback fired from inside Init still advances it from
        // 2. The start fade is 0 for an instant or no-fade start; with the defaults the video
        // fades in over 0.25 and out over 0.25.
        if(phase == 1)
        {
            phase++;
            VideoManager.Instance.Init(videoID, time, 
                (pendIsInstant || !fadeOnStart) ? 0 : startFadeTime, fadeOnEnd ? endFadeTime : 0, 
                OnPlaybackStart, OnPlaybackEnd, OnStartFadeComplete, 
                OnEndFadeBegin, useGameAspect);
        }       
        
        else if(phase == 2 || phase == 3)
        {
            // Waiting on the start and end callbacks.
            return;
        }
        
        else if(phase == 4)
        {
            // Passes the noBlock field; the parameter of the same name in CompleteUpdatePhase
            // shadows it.
            CompleteUpdatePhase(noBlock);
            return;
        }
    }
    
    /// <summary>
    /// The lock action runs directly only when noBlock is set and ProcessQueue has already run. A
    /// noBlock video that ends before its start fade completes still goes through
    /// CompleteStateChange. The Blocker cursor and forced interface input are released afterwards.
    /// </summary>
    private void CompleteUpdatePhase(bool noBlock)
    {
        phase = -1;
        System.Action unrefLock = unrefLockAction;
        unrefLockAction = null;
        
        enabled = false;        
        if(noBlock && noBlockActionComplete)
        {
            if(unrefLock != null)
            {
                unrefLock();
            }
        }
        else
        {
            CompleteStateChange(unrefLock);
        }
        
        CursorManager.Instance.ReleaseCursor(CursorManager.Priorities.Blocker);
        if(forceUnlockInterface)
        {
            InputHelper.Instance.ForceEnableInterfaceInput = false;
        }
    }
    
    // Cursor stuff
    public HLMNodeBase[] GetHoverLockNodes()
	{
        return (Interface.Instance == null) ? new HLMNodeBase[]{master.gameSceneLock} : new HLMNodeBase[]{master.gameSceneLock, Interface.Instance.interfaceLock};
    }
    /// <summary>
    /// Takes the hover only for a state that some def starts from.
    /// </summary>
    public bool OnHoverIn(UnityEngine.GameObject obj, UnityEngine.Vector3 mousePosition, InputHelper.InputPhase phase)
    {
        int currentState = Unit.currentStateNum;
        StateChangeDef holder = FindFromState(currentState);
        if(holder == null)
        {
            return false;
        }
        
        CursorManager.Instance.ClaimCursor(CursorManager.Priorities.Normal, holder.cursorType);
        
        return true;
    }
    public void OnHoverOut(UnityEngine.GameObject obj, UnityEngine.Vector3 mousePosition, InputHelper.InputPhase phase)
    {
        CursorManager.Instance.ReleaseCursor(CursorManager.Priorities.Normal);
    }
    
}
