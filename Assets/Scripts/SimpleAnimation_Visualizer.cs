/*
 * Drives a unit's state changes with one animation clip per def, where a def covers a set of
 * from-states and a set of to-states. PerformStateChange poses the clip at fromStateTime, starts
 * it and enables Update, which waits for the clip to stop playing and then completes the change
 * through CompleteUpdatePhase. SetCurrentState instead poses the clip at the state's stored time
 * without waiting. Each of the three searches returns the first def in handledStates order that
 * matches, so earlier defs win over later ones.
 */
using System.Xml.Serialization;

public class SimpleAnimation_Visualizer : UnitVisualizer, IHoverSlave
{
    /// <summary>
    /// fromStates and toStates hold the state numbers the searches match. fromStateTime and
    /// toStateTime are normalized clip times (0 start, 1 end) used to pose each side. The PlayAuto
    /// flags decide whether the clip plays or stops when a state is set.
    /// </summary>
    [System.Serializable]
    public class StateChangeDef
    {
        public int priority;
        public string fromState;
        public bool fromPlayAuto;
        public string toState;
        public bool toPlayAuto;
        public bool instantState;
        public bool commitPlayAuto;
        [UnityEngine.HideInInspector]
        public int[] fromStates;
        [UnityEngine.HideInInspector]
        public int[] toStates;
        public bool noBlock;
        
        public UnityEngine.Collider fromStateCollider;
        public UnityEngine.Animation animation;
        public string animationName;
        public float fromStateTime;
        public float toStateTime;
        public CursorManager.CursorType cursorType;
        public SoundID sound;
    }
    public string unitName;
    public int stateSetPriority;
    public StateChangeDef[] handledStates;
    
    [UnityEngine.HideInInspector]
    public FromStateMapElement[] stateChangeMap;

    private System.Action unrefLockAction;
    /// <summary>
    /// Def of the running change; null, with phase -1, when idle.
    /// </summary>
    private StateChangeDef pendingState;
    
    /// <summary>
    /// -1 idle, 0 waiting for the clip, 1 finishing.
    /// </summary>
    private int phase = -1;
    /// <summary>
    /// Name of the clip started by PerformStateChange, polled by Update.
    /// </summary>
    private string currentClip = string.Empty;

    public string sourceXML;
    
    public override string UnitName
    {
        get
        {
            return unitName;
        }
    }
    
    public override int GetStateSetPriority ()
    {
        return stateSetPriority;
    }
    
    /// <summary>
    /// A def matches only if it lists both the from-state and the to-state; a def listing only one
    /// of them is skipped. Example: fromStates {1,2} and toStates {3} match (2,3) but not (3,1).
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
    
    /// <summary>
    /// Returns the first def that lists the state among its from-states, or null.
    /// </summary>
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
    
    /// <summary>
    /// No matching def gives priority 0.
    /// </summary>
    public override int GetPriority(int fromState, int toState)
    {
        StateChangeDef holder = FindState(fromState, toState);
        return (holder == null) ? 0 : holder.priority;
    }
    
    public override FromStateMapElement[] GetStateChangeMap()
    {
        return stateChangeMap;
    }

    /// <summary>
    /// Looks the target state up among the from-states and returns that def's collider, or null
    /// when no def starts from it.
    /// </summary>
    public override UnityEngine.Collider InitiateStateChange(int fromState, int toState)
    {
        StateChangeDef holder = FindFromState(toState);
        if(holder != null)
        {
            return holder.fromStateCollider;
        }
        return null;
    }

    public override UnityEngine.Collider SetCurrentState(int stateNum, bool instant)
    {
        UnityEngine.Collider returnCollider = null;
        
        // A def that starts from the state takes precedence and supplies its collider,
        // fromPlayAuto and fromStateTime. A def that only ends in it supplies toPlayAuto and
        // toStateTime, with no collider.
        StateChangeDef holder = FindFromState(stateNum);
        bool isFromState = true;
        bool usedPlayAuto;
        
        if(holder == null)
        {
            isFromState = false;
            holder = FindToState(stateNum);
            if(holder == null)
            {
                return null;
            }
            returnCollider = null;
            usedPlayAuto = holder.toPlayAuto;
        }
        else
        {
            returnCollider = holder.fromStateCollider;
            usedPlayAuto = holder.fromPlayAuto;
        }
        
        float time = 0;
        if(isFromState)
        {
            time = holder.fromStateTime;
        }
        else
        {
            time = holder.toStateTime;
        }
        // An empty animationName falls back to the name of the Animation component's default clip.
        string clipName = (string.IsNullOrEmpty(holder.animationName) ? holder.animation.clip.name : holder.animationName);
        if(usedPlayAuto)
        {
            holder.animation.Play();
        }
        else
        {
            holder.animation.Stop();
        }
        // With commitPlayAuto, playAutomatically is set to the same flag just used.
        if(holder.commitPlayAuto)
        {
            holder.animation.playAutomatically = usedPlayAuto;
        }
        // Enabling the state at full weight, sampling, then disabling it poses the object at the
        // given time. Example: time 0.5 shows the clip's midpoint.
        UnityEngine.AnimationState state = holder.animation[clipName];
        state.weight = 1;
        state.normalizedTime = time;
        state.enabled = true;
        holder.animation.Sample();
        state.enabled = false;
        return returnCollider;
    }

    public override void PerformStateChange(int fromState, int toState, System.Action unrefLock)
    {
        // Phase 0 also counts as running here, so an unfinished clip's lock action is handled
        // before a new change is taken.
        if(phase >= 0)
        {
            CompleteUpdatePhase(true);
        }
        
        StateChangeDef holder = FindState(fromState, toState);
        // With no def for this pair of states, the change completes at once.
        if(holder == null)
        {
            CompleteStateChange(unrefLock);
            return;
        }
        
        unrefLockAction = unrefLock;
        pendingState = holder;
        phase = 0;
        if(pendingState.commitPlayAuto)
        {
            pendingState.animation.playAutomatically = pendingState.toPlayAuto;
        }
        // Poses the object at fromStateTime, then starts the clip with StopAll, which stops any
        // other clip on the component.
        string clipName = (string.IsNullOrEmpty(pendingState.animationName) ? pendingState.animation.clip.name : pendingState.animationName);
        currentClip = clipName;
        UnityEngine.AnimationState animState = pendingState.animation[clipName];
        animState.weight = 1;
        animState.normalizedTime = pendingState.fromStateTime;
        animState.enabled = true;
        pendingState.animation.Sample();
        animState.enabled = false;
        pendingState.animation.Play(clipName, UnityEngine.PlayMode.StopAll);
        enabled = true;
        DynamicManager<AudioManager>.Instance.Play(pendingState.sound, null);
        // With noBlock, ProcessQueue runs now rather than after the clip ends.
        if(pendingState.noBlock)
        {
            ProcessQueue();
        }
    }

    public override bool CheckInstantState(int fromState, int toState)
    {
        StateChangeDef holder = FindState(fromState, toState);
        return (holder == null) ? false : holder.instantState;
    }
    public HLMNodeBase[] GetHoverLockNodes()
	{
        return (Interface.Instance == null) ? new HLMNodeBase[]{master.gameSceneLock} : new HLMNodeBase[]{master.gameSceneLock, Interface.Instance.interfaceLock};
    }
    /// <summary>
    /// Only a state that some def starts from takes the hover; it claims that def's cursor type.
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
    void Update()
    {
        if(( pendingState == null ) || ( phase < 0 ))
        {
            enabled = false;
            
            return;
        }
        // Phase 0 holds until the clip stops playing. Phase 1 follows in the same frame and
        // finishes the change.
        if(phase == 0)
        {
            if(!pendingState.animation.IsPlaying(currentClip))
            {
                phase++;
            }
        }
        if(phase == 1)
        {
            CompleteUpdatePhase(pendingState.noBlock);
            return;
        }
    }
    /// <summary>
    /// Clears the run before calling out. With noBlock the lock action is called directly, since
    /// ProcessQueue already ran; otherwise it passes through CompleteStateChange.
    /// PerformStateChange passes true when it cuts a running change short.
    /// </summary>
    private void CompleteUpdatePhase(bool noBlock)
    {
        phase = -1;
        pendingState = null;
        currentClip = null;
        System.Action unrefLock = unrefLockAction;
        unrefLockAction = null;
        
        enabled = false;
        if(noBlock)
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
    }
}
