/*
 * Forwards a unit's state changes to a mini-game, with one StateChangeDef per state number in
 * defByStateNum. A disabled state gives priority 0, no collider, and no action from
 * PerformStateChange or SetCurrentState. Otherwise both set the skip button. PerformStateChange
 * plays the sound, notifies the game and completes at once, while SetCurrentState initialises the
 * puzzle. Hovering claims the current state's cursor.
 */
using UnityEngine;
using System;


public class MiniGame_Visualizer : UnitVisualizer, IHoverSlave {
	
	public string  		unitName;
	public GameBase 	miniGame;
	public StateChangeDef[] 	handledStates;
	
	[HideInInspector]
	public FromStateMapElement[] stateChangeMap;
	
	[HideInInspector]
	public StateChangeDef[] defByStateNum;

	public string sourceXML;
	
	//////////////////////////////////////
	// IMPLEMENTATION
	//////////////////////////////////////	
	
	public override string UnitName {
		get { return unitName; }
	}
	
	public override int GetPriority(int fromState, int toState) { return defByStateNum[toState].disabled ? 0 : defByStateNum[toState].priority; }
    
	public override FromStateMapElement[] GetStateChangeMap() { return stateChangeMap; }
    
	// returns the name of the Collider that should be clicked for this transition (or null otherwise)
    public override Collider InitiateStateChange(int fromState, int toState) 
	{ 
		StateChangeDef state = defByStateNum[toState];
		return state.disabled ? null : state.collider; 
	}
	
    public override void PerformStateChange(int fromState, int toState, Action unrefLock)
    {
		StateChangeDef state = defByStateNum[toState];
		if( state.disabled ) return;
		
		// The skip button is shown for this game when activateSkip is set and hidden otherwise;
		// both steps are skipped when no Interface exists.
		if( state.activateSkip && Interface.Instance != null )
			Interface.Instance.ActivateSkipButton( miniGame );
		else
			if( Interface.Instance != null )
				Interface.Instance.DeActivateSkipButton();
		
		DynamicManager<AudioManager>.Instance.Play( defByStateNum[toState].sound, null );
		
		// The game receives the target state together with the last activator applied by the
		// processor.
		miniGame.OnPuzzleStateChanged( toState, LogicalUnitProcessor.Instance.lastAppliedActivator );
		
		// Completes in the same call, so no lock is held past this method.
		CompleteStateChange( unrefLock );
    }
	
	public override Collider SetCurrentState(int toState, bool instant) { 
		StateChangeDef state = defByStateNum[toState];
		if( state.disabled ) return null;
		
		if( state.activateSkip && Interface.Instance != null )
			Interface.Instance.ActivateSkipButton( miniGame );
		else
			if( Interface.Instance != null )
				Interface.Instance.DeActivateSkipButton();
		
		// PuzzleInit sets the state directly, with no sound and no completion call.
		miniGame.PuzzleInit( toState );
		return defByStateNum[toState].collider; 
	}
	
	
	public HLMNodeBase[] GetHoverLockNodes() 
	{
		// Hover depends on the game scene lock, and also on the interface lock when an Interface
		// exists.
		return Interface.Instance == null 
			? new HLMNodeBase[] { master.gameSceneLock } 
			: new HLMNodeBase[] { master.gameSceneLock, Interface.Instance.interfaceLock };
	}
	public bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		int curState = Unit.currentStateNum;
		// The cursor is claimed at UnitLogic priority even for a disabled state; OnHoverOut
		// releases it.
		CursorManager.Instance.ClaimCursor( CursorManager.CursorPriority.UnitLogic, defByStateNum[curState].cursorType, false, false );
		return true;
	}
	public void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ReleaseCursor( CursorManager.CursorPriority.UnitLogic );
	}
	
	
	/////////////////////////////////////////////
	// Extra data classes 
	
	[Serializable]
	public class StateChangeDef
	{
		public bool 		disabled = false;
		public string 		state;
		public int  		priority;
		
		public Collider collider;
		public CursorManager.CursorType	cursorType = CursorManager.CursorType.Action;
		public SoundID 		sound;
		public bool 		activateSkip;
	}
	
}
