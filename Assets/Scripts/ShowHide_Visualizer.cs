/*
 * Shows or hides a set of game objects, a renderer and optional fading materials when the unit
 * moves into a state. The operation comes from a def indexed by the target state number. Show and
 * Hide with no delay are applied inside PerformStateChange. Every other operation stores the lock
 * action and the pending state and enables Update, which counts down the delay, commits visibility
 * and, for smooth operations, steps material alpha each frame. CompleteUpdatePhase ends the run
 * and hands the lock on, and a new PerformStateChange first ends any run still in progress.
 */
using System.Xml.Serialization;

public class ShowHide_Visualizer : UnitVisualizer, IHoverSlave
{
    /// <summary>
    /// A Noop target makes GetPriority return 0, InitiateStateChange and SetCurrentState return
    /// null, and OnHoverIn decline the hover.
    /// </summary>
    public enum OpType
    {
        Noop,
        SmoothShow,
        SmoothHide,
        Show,
        Hide
    }
    /// <summary>
    /// Settings for entering one state. delay is measured in units of objectFadeTime (see Update),
    /// and noBlock lets the queue go on while the delay and the fade still run.
    /// </summary>
    [System.Serializable]
    public class StateChangeDef
    {
        public int priority;
        
        public string state;
        
        public bool instantState;
        public OpType operation;
        public float delay;
        public bool noBlock;
        
        public UnityEngine.Collider collider;
        public CursorManager.CursorType cursorType;
        public SoundID sound;
    }
    /// <summary>
    /// Wraps one renderer whose materials get their alpha changed during fades. The copied material
    /// array is built once, on first use, and reused by every later SetOpacity call.
    /// </summary>
    [System.Serializable]
    public class OpacityProp
    {
        public UnityEngine.Renderer renderer;
        private UnityEngine.Material[] materials = null;
        private UnityEngine.Material[] origMaterials = null;
        
        private bool buildDone = false;
        
        /// <summary>
        /// Reading renderer.materials gives per-renderer material copies, so the alpha and
        /// renderQueue changes below don't touch the shared assets. The shared originals are kept
        /// only when queueOffset is 0; with a nonzero offset origMaterials stays null. Example: an
        /// offset of 10 turns a queue of 3000 into 3010 on each copy.
        /// </summary>
        public void FillMaterials(int queueOffset)
        {
            if((queueOffset == 0) && (origMaterials == null))
            {
                origMaterials = renderer.sharedMaterials;
            }
            if(materials == null)
            {
                materials = renderer.materials;
                if(queueOffset != 0)
                {
                    for(int i = 0; i < materials.Length; i++)
                    {
                        materials[i].renderQueue += queueOffset;
                    }
                }
            }
            buildDone = true;
        }
        
        /// <summary>
        /// Puts the shared original materials back so the object leaves a fade with unmodified
        /// materials. This is skipped for a nonzero offset, because no originals were saved in that
        /// case.
        /// </summary>
        public void Reset(int queueOffset)
        {
            if(queueOffset != 0)
            {
                return;
            }
            
            if(!buildDone)
            {
                FillMaterials(queueOffset);
            }
            renderer.materials = origMaterials;
        }
        
        /// <summary>
        /// Writes level into the alpha of every copied material and reassigns the array to the
        /// renderer. level is not clamped here; Update only passes values from 0 to 1.
        /// </summary>
        public void SetOpacity(float level, int queueOffset)
        {
            if(!buildDone)
            {
                FillMaterials(queueOffset);
            }
                
            if(materials != null)
            {
                for(int i = 0; i < materials.Length; i++)
                {
                    UnityEngine.Color color = materials[i].color;
                    color.a = level;
                    materials[i].color = color;
                }
            }
            renderer.materials = materials;
        }
    };
    
    public string unitName;
    
    [UnityEngine.HideInInspector]
    public UnityEngine.GameObject[] objects;

    [UnityEngine.HideInInspector]
    public bool usingFades;
    
    [UnityEngine.HideInInspector]
    public OpacityProp[] fadeTargets;
    
    /// <summary>
    /// Added to the renderQueue of each faded material copy. A nonzero value also stops Reset from
    /// restoring the original materials.
    /// </summary>
    public int fadeRenderQueueOffset;
    public StateChangeDef[] handledStates;
    
    [UnityEngine.HideInInspector]
    public FromStateMapElement[] stateChangeMap;
    
    /// <summary>
    /// Indexed directly by state number. Only CheckInstantState checks the bounds, so there must be
    /// an entry for every state number the unit can reach.
    /// </summary>
    [UnityEngine.HideInInspector]
    public StateChangeDef[] defByStateNum;
    
    /// <summary>
    /// Lock action held while Update runs; CompleteUpdatePhase calls it or passes it on exactly
    /// once.
    /// </summary>
    private System.Action unrefLockAction;
    private int pendingState = -1;
    
    private float opacity;
    private float timeLeft;
    
    /// <summary>
    /// -1 idle, 1 counting down the delay, 2 applying visibility, 3 stepping opacity.
    /// </summary>
    private int phase = -1;
    
    public string sourceXML;

    public override string UnitName
	{
		get
		{
			return unitName;
		}
	}
    
    /// <summary>
    /// Only the target state matters; a Noop target gives priority 0.
    /// </summary>
    public override int GetPriority (int fromState, int toState)
    {
        return defByStateNum[toState].operation == OpType.Noop ? 0 : defByStateNum[toState].priority;
    }
    /// <summary>
    /// Always includes the game scene lock, and also the interface lock when an Interface instance
    /// exists.
    /// </summary>
    public HLMNodeBase[] GetHoverLockNodes()
    {
        return (Interface.Instance == null) ? new HLMNodeBase[]{master.gameSceneLock} : new HLMNodeBase[]{master.gameSceneLock, Interface.Instance.interfaceLock};
    }
    /// <summary>
    /// Declines the hover (returns false) when the current state's def is Noop. Otherwise it claims
    /// the cursor at Normal priority with that def's cursor type, which OnHoverOut releases.
    /// </summary>
    public bool OnHoverIn(UnityEngine.GameObject obj, UnityEngine.Vector3 mousePosition, InputHelper.InputPhase phase)
    {
        int currentState = Unit.currentStateNum;
        StateChangeDef stateChange = defByStateNum[currentState];
        if(stateChange.operation == OpType.Noop)
        {
            return false;
        }
        
        CursorManager.Instance.ClaimCursor(CursorManager.Priorities.Normal, stateChange.cursorType);
        
        return true;
    }
    public void OnHoverOut(UnityEngine.GameObject obj, UnityEngine.Vector3 mousePosition, InputHelper.InputPhase phase)
    {
        CursorManager.Instance.ReleaseCursor(CursorManager.Priorities.Normal);
    }
    
    public override FromStateMapElement[] GetStateChangeMap()
    {
        return stateChangeMap;
    }

    /// <summary>
    /// Returns the target def's collider, or null for Noop.
    /// </summary>
    public override UnityEngine.Collider InitiateStateChange(int fromState, int toState)
    {
        StateChangeDef change = defByStateNum[toState];
        return change.operation == OpType.Noop ? null : change.collider;
    }

    public override void PerformStateChange(int fromState, int toState, System.Action unrefLock)
    {
        // A run still in progress is ended first, with noBlock true, so its lock action is called
        // before unrefLockAction is overwritten below.
        if(phase > 0)
        {
            CompleteUpdatePhase(true);
        }
        
        StateChangeDef change = defByStateNum[toState];
        if(change.operation == OpType.Noop)
        {
            CompleteStateChange(unrefLock);
            return;
        }
        
        // The sound plays for every non-Noop change, before any delay starts.
        DynamicManager<AudioManager>.Instance.Play(change.sound, null);
        // A delay of up to 0.0005 counts as zero: Hide or Show is applied now and the change
        // completes without Update. Smooth operations always go through Update, even with zero
        // delay.
        if(change.operation == OpType.Hide && change.delay <= 0.0005)
        {
            SetState(false);
            CompleteStateChange(unrefLock);
            return;
        }
        if(change.operation == OpType.Show && change.delay <= 0.0005)
        {
            SetState(true);
            CompleteStateChange(unrefLock);
            return;
        }
        
        // Stores the run for Update. Example: a delay of 2 with objectFadeTime 0.5 keeps phase 1
        // for about one second.
        unrefLockAction = unrefLock;
        pendingState = toState;
        timeLeft = change.delay;
        phase = 1;
        
        enabled = true;
        // With noBlock, ProcessQueue runs now, while the delay and any fade still run;
        // CompleteUpdatePhase then calls the lock action directly.
        if(change.noBlock)
        {
            ProcessQueue();
        }
    }
    
    /// <summary>
    /// Fade targets are reset first, so with offset 0 a committed state doesn't keep faded material
    /// copies. The renderer and every listed object then get the same visibility.
    /// </summary>
    private void SetState(bool state)
    {
        if(usingFades && (fadeTargets != null))
        {
            for(int i = 0; i < fadeTargets.Length; i++)
            {
                fadeTargets[i].Reset(fadeRenderQueueOffset);
            }
        }
        if(renderer != null)
        {
            renderer.enabled = state;
        }
        for(int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(state);
        }
    }

    /// <summary>
    /// Target states beyond the array count as not instant.
    /// </summary>
    public override bool CheckInstantState(int fromState, int toState)
    {
        return (defByStateNum.Length <= toState) ? false : defByStateNum[toState].instantState;
    }

    void Update()
    {
        // Nothing pending, an idle phase or a Noop target switches Update off.
        if( (pendingState < 0) || (phase <= 0) || (defByStateNum[pendingState].operation == OpType.Noop) )
        {
            enabled = false;
            return;
        }
        
        // Per-frame step as a fraction of objectFadeTime. With objectFadeTime 0.5 and a 0.1 s
        // frame, delta is 0.2, so a full fade takes five frames.
        float delta = (PerformanceManager.Instance.DeltaTime / GameConfig.Instance.objectFadeTime);
        if(phase == 1)  // Decrease pending time
        {
            timeLeft -= delta;
            if(timeLeft > 0)
            {
                return;
            }
            else
            {
                // There is no return after this increment, so the state is committed in the same
                // frame in which the delay runs out.
                phase++;
            }
        }
        
        if(phase == 2)  // Commit state change
        {
            if(defByStateNum[pendingState].operation == OpType.Hide)
            {
                SetState(false);
                CompleteUpdatePhase(false);
            }
            else if(defByStateNum[pendingState].operation == OpType.Show)
            {
                SetState(true);
                CompleteUpdatePhase(false);
            }
            else    // Start opacity things
            {
                // Smooth operations first make everything visible, SmoothHide included, so the
                // fade can be seen. SmoothHide starts at alpha 1 and SmoothShow at 0.
                SetState(true);
                if(defByStateNum[pendingState].operation == OpType.SmoothHide)
                {
                    opacity = 1;
                }
                else
                {
                    opacity = 0;
                }
                
                if(fadeTargets != null)
                {
                    for(int i = 0; i < fadeTargets.Length; i++)
                    {
                        fadeTargets[i].SetOpacity(opacity, fadeRenderQueueOffset);
                    }
                }
                phase++;
            }
            // Returns here so the first opacity step comes on the next frame.
            return;
        }
        if(phase == 3)  // Process opacities
        {
            switch(defByStateNum[pendingState].operation)
            {
            // Example with delta 0.25: opacity goes 0.25, 0.5, 0.75 and each value is applied. At
            // 1.0 the fade ends, SetState(true) resets the materials and the change completes.
            case OpType.SmoothShow:
                opacity += delta;
                if(opacity < 1)
                {
                    if(fadeTargets != null)
                    {
                        for(int i = 0; i < fadeTargets.Length; i++)
                        {
                            fadeTargets[i].SetOpacity(opacity, fadeRenderQueueOffset);
                        }
                    }
                }
                else
                {
                    SetState(true);
                    CompleteUpdatePhase(defByStateNum[pendingState].noBlock);
                }
                break;
            case OpType.SmoothHide:
            // Any other operation here is handled as a fade-out; at opacity 0 or below the objects
            // are hidden.
            default:
                opacity -= delta;
                if(opacity > 0)
                {
                    if(fadeTargets != null)
                    {
                        for(int i = 0; i < fadeTargets.Length; i++)
                        {
                            fadeTargets[i].SetOpacity(opacity, fadeRenderQueueOffset);
                        }
                    }
                }
                else
                {
                    SetState(false);
                    CompleteUpdatePhase(defByStateNum[pendingState].noBlock);
                }
                break;
            }
        }
    }
    /// <summary>
    /// Clears the run before calling out, so a call back into PerformStateChange sees an idle
    /// visualizer. With noBlock the queue was already advanced, so only the lock action runs;
    /// otherwise it goes through CompleteStateChange.
    /// </summary>
    private void CompleteUpdatePhase(bool noBlock)
    {
        phase = -1;
        pendingState = -1;
        timeLeft = 0;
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

    /// <summary>
    /// Jumps straight to the final visibility with no sound, delay or fade. SmoothHide and Hide
    /// hide; SmoothShow and Show show. The target's collider is returned.
    /// </summary>
    public override UnityEngine.Collider SetCurrentState(int toState, bool instant)
    {
        if(defByStateNum[toState].operation == OpType.Noop)
        {
            return null;
        }
        
        switch(defByStateNum[toState].operation)
        {
        case OpType.SmoothHide:
        case OpType.Hide:
            SetState(false);
            break;
        case OpType.SmoothShow:
        default:
            SetState(true);
            break;
        }
        
        return defByStateNum[toState].collider;
    }
}
