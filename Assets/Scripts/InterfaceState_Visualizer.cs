/*
 * Shows or hides an inventory object according to its unit's state, and tweens its position and
 * scale as it is hovered, dragged or slotted. PerformStateChange only records the target state and
 * enables the component. Update then either shows a pop-up and waits for PopUpComplete, or goes
 * straight to inserting or extracting the object and releasing the lock. Move and scale tweens run
 * on SimpleTweener under two ids created in Awake. A node passed to MoveToPos stays locked until
 * the move completes or is aborted.
 */
using UnityEngine;
using System;
using System.Text;

//////////////////////////////////////////////////////////////
// This is the type of states that allow for conditional
// handling, in other words dynamic objects with a built-in
// interface that hold different visual states.
//////////////////////////////////////////////////////////////

public class InterfaceState_Visualizer : UnitVisualizer {

	/// <summary>
	/// Called when the MoveToPos tween finishes, with this visualizer and the slot that was passed
	/// to MoveToPos.
	/// </summary>
	public delegate void MoveCompleteCallback(InterfaceState_Visualizer vis, int slot);

	/// <summary>
	/// The flag is chosen by the target state: instantTake when defByStateNum is true, instantDrop
	/// otherwise. When the chosen flag is false, CompleteStateChange calls ProcessQueue itself.
	/// </summary>
	public bool 				instantTake = true;
	public bool 				instantDrop = true;
	
	[HideInInspector]
	public float				zOffset;
	[HideInInspector]
	private Transform 			cachedTr;
	
	[HideInInspector]
	public float				origScaleFactor;
	[HideInInspector]
	public Vector3 				origScale;
	/// <summary>
	/// Both values are in local space. OnMoveTick places the object at startPos + endPosOffset*val
	/// as val runs from 0 to 1.
	/// </summary>
	private Vector3 			startPos;
	private Vector3 			endPosOffset;
	private uint				tweenIdMove;
	private uint				tweenIdScale;		
	/// <summary>
	/// One tween id serves both directions, so this flag tells IsScalingUp and IsScalingDown which
	/// direction the running tween has.
	/// </summary>
	private bool 				scalingUp;
	
	
	private MoveCompleteCallback extraCallback;
	private int targetSlot;
	/// <summary>
	/// Node locked by MoveToPos. It is unlocked when the move completes or is aborted.
	/// </summary>
	private HLMNodeBase lockNode;
	
	// if this is the interface for dynamic object, the object's name is the UnitName
	// the states are represented by this:
	public string[] 			stateName;
	
	[HideInInspector]
	public FromStateMapElement[] stateChangeMap;
	/// <summary>
	/// Indexed by state number. True means the object sits in the inventory and is rendered.
	/// </summary>
	[HideInInspector]
	public bool[] 				defByStateNum;
	private Action				unrefLockAction;
	private int					pendingState = -1;
	/// <summary>
	/// Update disables the component whenever pendingState or phase is negative.
	/// </summary>
	private int					phase = -1; // or 0 immediate, 1 popup 2, exec
	
	public string 				sourceXML;



	/// <summary>
	/// Builds the unit name followed by each non-empty state name, each ending in '.'. For example,
	/// name Key with states {"", "taken"} gives "Key.taken.", and a null array gives "Key.".
	/// </summary>
	public string UniqueKey 
	{
		get 
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( UnitName );
			sb.Append( '.' );
			if( stateName != null )
			{
				foreach( string state in stateName )
				{
					if( !String.IsNullOrEmpty( state ) )
					{
						sb.Append( state );
						sb.Append( '.' );
					}
				}
			}
			return sb.ToString();
		}
		
	}
		
	public override string UnitName {
		get { return gameObject.name; }
	}
	
	public override int GetPriority(int fromState, int toState) { return 0; }
	public void SetParent(Transform parent) {
		cachedTr.parent = parent;
	}
	
	void Awake()
	{
		cachedTr = transform;
		origScaleFactor = cachedTr.localScale.x;
		origScale = new Vector3( origScaleFactor, origScaleFactor, origScaleFactor );
		zOffset = cachedTr.position.z;
		// The component starts disabled, so Update runs only after PerformStateChange enables it.
		enabled = false;
		tweenIdMove = HelperFuncs.GenUID();
		tweenIdScale = HelperFuncs.GenUID();
	}
	
	public void SetPosOnTop()
	{
		Vector3 pos = cachedTr.position;
		pos.z = Interface.Instance.takenObjectGlobalZShift;
		cachedTr.position = pos;
	}
	
	public void SetPosOnBack()
	{
		Vector3 pos = cachedTr.position;
		pos.z = zOffset;
		cachedTr.position = pos;
	}

	public void SetGlobalPos(Vector2 pos, System.Object context)
	{
		// Any running move is stopped first, so its next tick cannot overwrite the new position.
		// When the object has a parent, the point is converted into the parent's space because
		// SetLocalPos writes localPosition; z is kept.
		SimpleTweener.Instance.Terminate( tweenIdMove, true, context );
		if( cachedTr.parent != null )
			SetLocalPos( cachedTr.parent.InverseTransformPoint( pos.x, pos.y, cachedTr.position.z ) );
		else
			cachedTr.position = new Vector3( pos.x, pos.y, cachedTr.position.z );
	}
	
	private void SetLocalPos( Vector3 pos )
	{
		cachedTr.localPosition = pos;
	}
	
	private bool OnMoveTick(UInt32 id, float val)
	{
		SetLocalPos( startPos + endPosOffset*val );
		return false;
	}
	
	private bool OnScaleTick(UInt32 id, float val)
	{
		Vector3 scale = cachedTr.localScale;
		scale.x = scale.y = scale.z = val;
		cachedTr.localScale = scale;
		return false;
	}
	
	/// <summary>
	/// Finishes a scale-down by returning the object to its resting depth, undoing the SetPosOnTop
	/// done in ScaleUp.
	/// </summary>
	private void OnHoverScaleDownComplete( UInt32 id )
	{
		SetPosOnBack();
	}
	
	public void ScaleUp( System.Object context, float time )
	{
		SetPosOnTop();
		scalingUp = true;
		ScaleToFactor( GameConfig.Instance.inventoryObjScaleFactor, time, false, null, context );
	}
	
	public void ScaleUp( System.Object context )
	{
		// Returns early if a scale-up is already running, so repeated hover calls do not restart
		// it. The timed overload has no such check.
		if( IsScalingUp( context ) ) return;
		
		SetPosOnTop();
		scalingUp = true;
		ScaleToFactor( GameConfig.Instance.inventoryObjScaleFactor, GameConfig.Instance.inventoryObjScaleTime, true, null, context );
	}
	
	public void ScaleDown( System.Object context, float time )
	{
		scalingUp = false;
		ScaleToFactor( origScaleFactor, time, false, OnHoverScaleDownComplete, context );
	}

	public void ScaleDown( System.Object context )
	{
		if( IsScalingDown( context ) ) return;
		
		scalingUp = false;
		ScaleToFactor( origScaleFactor, GameConfig.Instance.inventoryObjScaleTime, true, OnHoverScaleDownComplete, context );
	}
	
	private void ScaleToFactor( float factor, float time, bool resetTime, SimpleTweener.TweenCompleteCallback OnScaleComplete, System.Object context )
	{
		// Nothing happens when x already equals the factor. With resetTime and a running tween,
		// the duration becomes |time - timeLeft|. For example, reversing a 0.3 s scale-up with 0.1
		// s left gives 0.2 s, matching the time already spent.
		if( factor != cachedTr.localScale.x )
		{
			if( resetTime )
			{
				float timeLeft = SimpleTweener.Instance.TweenTimeLeft( tweenIdScale, context );
				if( timeLeft >= 0f )
					time = Mathf.Abs( time - timeLeft );
			}
				
			SimpleTweener.Instance.Tween( tweenIdScale, cachedTr.localScale.x, factor, time, true, false, OnScaleComplete, OnScaleTick, false, resetTime, context );
		}
	}
	
	public void AbortMoveAndScale( System.Object context )
	{
		if( IsMoving( context ) )
		{
			// When a move was running, the node locked by MoveToPos is released here.
			SimpleTweener.Instance.Terminate( tweenIdMove, false, context );
			if( lockNode != null )
				lockNode.UnlockObject( this );
		}
		if( IsScalingUp( context ) || IsScalingDown( context ) )
			SimpleTweener.Instance.Terminate( tweenIdScale, false, context );
	}
	
	public bool IsMoving( System.Object context )
	{
		return SimpleTweener.Instance.CheckTweenStatus( tweenIdMove, context );
	}
	
	private bool IsScalingUp( System.Object context )
	{
		return SimpleTweener.Instance.CheckTweenStatus( tweenIdScale, context ) && scalingUp;
	}
	
	private bool IsScalingDown( System.Object context )
	{
		return SimpleTweener.Instance.CheckTweenStatus( tweenIdScale, context ) && !scalingUp;
	}
	
	/// <summary>
	/// The caller's callback runs before the lock node is released.
	/// </summary>
	private void TweenCompleteCallback(UInt32 id)
    {
		if( extraCallback != null )
			extraCallback( this, targetSlot );
		if( lockNode != null )
			lockNode.UnlockObject( this );
    }
	
	//////////////////////////////////////////////////////////////////
	// this is called only through the object's interface logic
	// if this is called for another reason then the inventory-ness
	// should be checked before
	//////////////////////////////////////////////////////////////////
	public void MoveToPos(Vector2 pos, float time, MoveCompleteCallback OnMoveComplete, int slot, HLMNodeBase hlmNode, System.Object context )
	{
		// The target point is converted into the parent's space at the resting depth zOffset. The
		// tween then runs 0 to 1 over the offset from the current local position.
		Vector3 endPos = cachedTr.parent != null 
			? cachedTr.parent.InverseTransformPoint( pos.x, pos.y, zOffset ) 
			: new Vector3( pos.x, pos.y, zOffset );
		targetSlot = slot;
		
		startPos = cachedTr.localPosition;
		endPosOffset = endPos - startPos;
		lockNode = hlmNode;
		
		// The lock is taken before the tween starts and is held until TweenCompleteCallback or
		// AbortMoveAndScale.
		if( lockNode != null )
			lockNode.LockObject( this );
		extraCallback = OnMoveComplete;
		SimpleTweener.Instance.Tween( tweenIdMove, 0f, 1f, time, true, false, TweenCompleteCallback, OnMoveTick, false, false, context );
	}
	///////////////////////////////////////////////////////////
	
	public override bool CheckInstantState(int fromState, int toState) { 
		return defByStateNum[toState] ? instantTake : instantDrop; 
	}
	public override FromStateMapElement[] GetStateChangeMap() { return stateChangeMap; }
    
	// returns the name of the Collider that should be clicked for this transition (or null otherwise)
    public override Collider InitiateStateChange(int fromState, int toState) 
	{
		return null;
	}
	
    public override void PerformStateChange(int fromState, int toState, Action unrefLock)
    {
		// An unfinished earlier change is applied with its own pendingState and its lock released
		// before unrefLockAction is replaced. Otherwise that lock would never be released.
		if( phase >= 0 )
		{
			// unlock the locking of any previous unfinished change
			PerformInventoryTask();
			if( unrefLockAction != null ) 
				unrefLockAction(); 
		}
		unrefLockAction = unrefLock;
		pendingState = toState;
		phase = 0;
		enabled = true;
    }
	
	public bool IsActive {
		get { 
			// True when the unit's current state puts the object in the inventory.
			return defByStateNum[ Unit.currentStateNum ];
		}
	}
	
	/// <summary>
	/// Only toggles visibility; inventory membership is left to PerformInventoryTask.
	/// </summary>
	public override Collider SetCurrentState(int toState, bool instant) {
		if( renderer != null )
			renderer.enabled = defByStateNum[ toState ];
		
		return null;
	}
	
	/////////////////////////////////////////
	//Task tweening and pop up messages
	/////////////////////////////////////////
	private void PopUpComplete() { phase = 2; }
	
	private void Update()
	{
		if( pendingState < 0 || phase < 0 ) 
		{ 
			enabled = false; return; 
		}
		
		// phase: set to handle animation
		if( phase == 0 )
		{
			// no message or basically "silent" -> skip popup
			if( defByStateNum[ pendingState ] && Unit.states[ pendingState ].contextMsgId.IsValid && !Unit.states[ pendingState ].contextMsgId.CheckFlag( "silent" ) )
			{
				PopUp.Instance.Show( this, pendingState, GameConfig.Instance.popUpMsgDelay, PopUpComplete );
				// While phase is 1, Update returns every frame until PopUpComplete sets phase to
				// 2.
				phase = 1;
			}
			else
				phase = 2;
		}
		
		// phase: waiting for message pop-up and proceeding once click-event arrives
		if( phase == 1 ) return;
		
		// phase: complete the state changing and unlocking
		if( phase == 2 )
		{
			// When phase 0 chose 2, this runs in the same frame.
			PerformInventoryTask();
			phase = -1;
			enabled = false;
			// CompleteStateChange still needs pendingState, so it is cleared only there.
			CompleteStateChange( unrefLockAction );
		}
	}
	
	/// <summary>
	/// Releases the lock, then clears pendingState. ProcessQueue is called only when the target
	/// state's instant flag is false. The flag must be read before pendingState is reset.
	/// </summary>
	protected override void CompleteStateChange( Action unrefLock )
	{
		if( unrefLock != null )
			unrefLock();
		
		if( !(defByStateNum[ pendingState ] ? instantTake : instantDrop) )
		{
			// to unblock the queue processing and start processing queue
			// for upcoming states
			pendingState = -1;
			ProcessQueue(); 
		}
		else
			pendingState = -1;
	}
	
	
	/// <summary>
	/// In a non-inventory state the object is extracted silently. In an inventory state it is
	/// inserted only if it is not already found, which avoids a duplicate entry.
	/// </summary>
	private void PerformInventoryTask()
	{
		if( renderer != null )
			renderer.enabled = defByStateNum[pendingState];

		if( !defByStateNum[pendingState] ) 
		{
			Interface.Instance.SilentExtractObject( this ); 
		}
		else if( !Interface.Instance.FindVisObjInInventory( this ) )
		{
			Interface.Instance.InsertObject( this );
 		}
	}
	
}
