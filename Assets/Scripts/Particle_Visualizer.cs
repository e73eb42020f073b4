/*
 * Plays a particle effect for transitions matched by the from and to lists in handledStates,
 * holding the unit's lock until particleTime elapses. PerformStateChange uses the first matching
 * def, and completes at once if none matches. Otherwise it starts the particles and sound and
 * enables Update. Update counts timeLeft down, then calls CompleteUpdatePhase. With noBlock the
 * queue is processed immediately and completion only releases the lock; otherwise
 * CompleteStateChange runs.
 */
using UnityEngine;
using System;

public class Particle_Visualizer : UnitVisualizer, IHoverSlave {

	public string  				unitName;
	public StateChangeDef[] 	handledStates;
	
	[HideInInspector]
	public FromStateMapElement[] stateChangeMap;
	
	public string sourceXML;

	
	private Action unrefLockAction;
	private StateChangeDef pendingState;
	private int phase = -1; // -1: none, 0:playing, 1:exec
	/// <summary>
	/// Seconds left for the effect; -1 when idle.
	/// </summary>
	private float timeLeft = -1f;
	
	//////////////////////////////////////
	// IMPLEMENTATION
	//////////////////////////////////////	
	
	public override string UnitName {
		get { return unitName; }
	}
	
	/// <summary>
	/// Returns the first def, in array order, whose fromStates holds fromState and whose toStates
	/// holds toState. Later matches are ignored, and null is returned when none matches.
	/// </summary>
	private StateChangeDef FindState( int fromState, int toState )
	{
		for( int i = 0; i < handledStates.Length; i++ )
		{
			StateChangeDef q = handledStates[i];
			bool foundFrom = false;
			bool foundTo = false;
			
			for( int j = 0; j < q.fromStates.Length; j++ )
				if( q.fromStates[j] == fromState )
				{ foundFrom = true; break; }
			if( !foundFrom ) continue;
			
			for( int j = 0; j < q.toStates.Length; j++ )
				if( q.toStates[j] == toState )
				{ foundTo = true; break; }
			if( !foundTo ) continue;
			
			return q;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first def that lists the state among its fromStates, ignoring toStates.
	/// </summary>
	private StateChangeDef FindFromState( int fromState )
	{
		for( int i = 0; i < handledStates.Length; i++ )
		{
			StateChangeDef q = handledStates[i];
			for( int j = 0; j < q.fromStates.Length; j++ )
				if( q.fromStates[j] == fromState )
					return q;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first def that lists the state among its toStates.
	/// </summary>
	private StateChangeDef FindToState( int toState )
	{
		for( int i = 0; i < handledStates.Length; i++ )
		{
			StateChangeDef q = handledStates[i];
			for( int j = 0; j < q.toStates.Length; j++ )
				if( q.toStates[j] == toState )
					return q;
		}
		return null;
	}
	
	public override int GetPriority(int fromState, int toState) {
		StateChangeDef q = FindState( fromState, toState ); 
		return q != null ? q.priority : 0;
	}
	public override FromStateMapElement[] GetStateChangeMap() { return stateChangeMap; }
    
	// returns the name of the Collider that should be clicked for this transition (or null otherwise)
    public override Collider InitiateStateChange(int fromState, int toState) 
	{ 
		// Looks up toState among fromStates, returning the collider of the def that starts from
		// that state.
		StateChangeDef q = FindFromState( toState );
		return q != null ? q.fromStateCollider : null;
	}
    
	// returns the collider to enable simultaneously with the current state
    public override Collider SetCurrentState(int stateNum, bool instant)
	{ 
		// Gives the collider of the first def that starts from the current state, so the
		// transition out of it can be clicked.
		StateChangeDef q = FindFromState( stateNum );
		return q != null ? q.fromStateCollider : null;
	}
	
	public override void PerformStateChange(int fromState, int toState, Action unrefLock)
    {	
		// a previous change, which has not finished, we just stop it
		if( phase >= 0 )  
			CompleteUpdatePhase(true);
		
		StateChangeDef q = FindState( fromState, toState );
		if( q == null )
		{
			CompleteStateChange( unrefLock );
			return;
		}
		
		unrefLockAction = unrefLock;
		pendingState = q;
		phase = 0;
		// For example, a particleTime of 1.5 lets Update run for about 1.5 s of PerformanceManager
		// time.
		timeLeft = q.particleTime;
		
		q.particleSystem.Play();
		enabled = true;
		DynamicManager<AudioManager>.Instance.Play( q.sound, null );
		
		// for effects with actual lock, we unlock the queue so that it can be 
		// processed simultaneously with playing the update:
		if( pendingState.noBlock )
			ProcessQueue();
    }
	
	public override bool CheckInstantState(int fromState, int toState) 
	{
		StateChangeDef q = FindState( fromState, toState );
		// An unmatched transition is never instant.
		return q != null ? q.instantState : false; 
	}		
	
	
	public HLMNodeBase[] GetHoverLockNodes() 
	{
		return Interface.Instance == null 
			? new HLMNodeBase[] { master.gameSceneLock } 
			: new HLMNodeBase[] { master.gameSceneLock, Interface.Instance.interfaceLock };
	}
	public bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		int curState = Unit.currentStateNum;
		StateChangeDef q = FindFromState( curState );
		// With no def starting from the current state, hover is refused and no cursor is claimed.
		if( q == null ) return false;

		CursorManager.Instance.ClaimCursor( CursorManager.CursorPriority.UnitLogic, q.cursorType, false, false );
		return true;
	}
	
	public void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ReleaseCursor( CursorManager.CursorPriority.UnitLogic );
	}
	
	
	private void Update()
	{
		if( pendingState == null || phase < 0 )
		{ 
			enabled = false;
			return;
		}
		if( phase == 0 ) 
		{ 
			// Phase 1 is handled in the same frame. For example, with 0.02 s left and a 0.03 s
			// delta, timeLeft reaches -0.01 and the change completes at once.
			timeLeft -= PerformanceManager.Instance.DeltaTime;
			if( timeLeft <= 0f ) phase++;
		}
		if( phase == 1 ) 
		{ 
			CompleteUpdatePhase( pendingState.noBlock );
			return;
		}
	}
	
	private void CompleteUpdatePhase( bool noBlock )
	{
		phase = -1;
		pendingState = null;
		timeLeft = -1f;
		// The lock action is moved to a local and its field is cleared before calling out, so it
		// runs only once.
		Action unrefLock = unrefLockAction;
		unrefLockAction = null;
		enabled = false;
		// For noBlock the queue was already processed in PerformStateChange, so only the lock is
		// released.
		if( noBlock ) 
		{
			if( unrefLock != null ) 
				unrefLock();
		}
		else
			CompleteStateChange( unrefLock );
	}
	
	/////////////////////////////////////////////
	// Extra data classes 
	
	[Serializable]
	public class StateChangeDef
	{
		public int  		priority;
		public string 		fromState;
		public string		toState;
		public bool 		instantState;
		
		/// <summary>
		/// Resolved state numbers; the Find methods compare against these, not against the
		/// fromState and toState strings.
		/// </summary>
		[HideInInspector]
		public int[] 		fromStates;
		[HideInInspector]
		public int[] 		toStates;
		
		public bool 		noBlock; // if true - queue unlocked instantly
		public Collider		fromStateCollider;
		public ParticleSystem particleSystem;
		public float particleTime;
		
		public CursorManager.CursorType	cursorType;
		public SoundID 		sound;
	}
	
}
