/*
 * Plays a sound on entering a state, picking the def from defByStateNum by target state number. A
 * transition plays the sound and completes at once, so there is no Update phase and no lock is
 * held. No collider is ever returned. A Noop target gives priority 0, is not instant and does
 * nothing.
 */
using System.Xml.Serialization;

public class Sound_Visualizer : UnitVisualizer
{
    public enum OpType
    {
        SetSound,
        Noop
    }
    [System.Serializable]
    public class StateChangeDef
    {
        public int priority;
        public string state;
        /// <summary>
        /// Defaults to instant, so CheckInstantState reports true unless this is turned off or the
        /// target is Noop.
        /// </summary>
        public bool isInstant = true;
        public OpType operation;
        public SoundID sound;
    }
    
    public string unitName;
    public StateChangeDef[] handledStates;
    
    [UnityEngine.HideInInspector]
    public FromStateMapElement[] stateChangeMap;
    
    /// <summary>
    /// Indexed by state number with no bounds checks, so every reachable state needs an entry.
    /// </summary>
    [UnityEngine.HideInInspector]
    public StateChangeDef[] defByStateNum;
    
    public string sourceXML;

    public override string UnitName
	{
		get
		{
			return unitName;
		}
	}
    
    public override int GetPriority (int fromState, int toState)
    {
        return defByStateNum[toState].operation == OpType.Noop ? 0 : defByStateNum[toState].priority;
    }
    
    public override FromStateMapElement[] GetStateChangeMap()
    {
        return stateChangeMap;
    }

    public override UnityEngine.Collider InitiateStateChange(int fromState, int toState)
    {
        return null;
    }

    public override void PerformStateChange(int fromState, int toState, System.Action unrefLock)
    {
        if(defByStateNum[toState].operation == OpType.Noop)
        {
            CompleteStateChange(unrefLock);
            return;
        }
        
        DynamicManager<AudioManager>.Instance.Play(defByStateNum[toState].sound, this);
        CompleteStateChange(unrefLock);
    }

    public override bool CheckInstantState(int fromState, int toState)
    {
        return (defByStateNum[toState].operation == OpType.Noop) ? false : defByStateNum[toState].isInstant;
    }

    public override UnityEngine.Collider SetCurrentState(int toState, bool instant)
    {
        if(defByStateNum[toState].operation == OpType.Noop)
        {
            return null;
        }
        // An instant set uses Play, otherwise SelectivePlay; both pass this visualizer as the
        // second argument.
        if(instant)
        {
            DynamicManager<AudioManager>.Instance.Play(defByStateNum[toState].sound, this);
        }
        else
        {
            DynamicManager<AudioManager>.Instance.SelectivePlay(defByStateNum[toState].sound, this);
        }
        
        return null;
    }
}
