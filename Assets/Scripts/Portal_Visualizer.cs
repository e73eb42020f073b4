/*
 * Maps each state number to a portal setup through defByStateNum and applies it to the required
 * Portal_Activator. Noop disables the portal, Closeup also passes its closeup parameters, and
 * every operation sets the target scene from chapter, scene and suffix. State changes apply and
 * complete in one call and never need a click.
 */
using UnityEngine;
using System;

[RequireComponent(typeof (Portal_Activator))]
public class Portal_Visualizer : UnitVisualizer {

	[HideInInspector]
	public string  		unitName;
	[HideInInspector]
	public Portal_Activator portalActivator;
	[HideInInspector]
	public StateChangeDef[] 	handledStates;
	
	[HideInInspector]	
	public FromStateMapElement[] stateChangeMap;
	
	[HideInInspector]
	public StateChangeDef[] defByStateNum;
	
	[HideInInspector]
	public string sourceXML;
	
	//////////////////////////////////////
	// IMPLEMENTATION
	//////////////////////////////////////	
	
	public enum OpType { Noop = 0, Normal = 1, Closeup = 2 }
	[Serializable]
	public class StateChangeDef
	{
		[HideInInspector]
		public string 		state;
		
		[HideInInspector]
		public CloseupParams closeupParams;
		[HideInInspector]
		public OpType operation;
		
		[HideInInspector]
		public int 		chapter;
		[HideInInspector]
		public int 		scene;
		[HideInInspector]
		public int		suffix;
	}
	
	public override string UnitName {
		get { return unitName; }
	}
	
	public override int GetPriority(int fromState, int toState) { return -1; } //very lowest priority (will appear after all other transition options)
	public override FromStateMapElement[] GetStateChangeMap() { return stateChangeMap; }
    
	// returns the name of the Collider that should be clicked for this transition (or null otherwise)
    public override Collider InitiateStateChange(int fromState, int toState) { return null; }
    
    /// <summary>
    /// Applies the target setup, then completes at once.
    /// </summary>
    public override void PerformStateChange(int fromState, int toState, Action unrefLock)
    {
		SetCurrentState( toState, false );
		CompleteStateChange( unrefLock );
    }
    
	// returns the collider to enable simultaneously with the current state
    public override Collider SetCurrentState(int toState, bool instant) 
	{ 
		// Without an activator nothing changes and null is returned.
		if( portalActivator != null )
		{
			// Normal and Closeup enable the portal; only Closeup keeps its closeup parameters, and
			// Normal clears them to null.
			portalActivator.PortalEnabled = defByStateNum[ toState ].operation == OpType.Noop ? false : true;
			portalActivator.closeupParams =  defByStateNum[ toState ].operation == OpType.Closeup ? defByStateNum[ toState ].closeupParams : null;
			
			// The scene is assigned even for Noop, while the portal itself is disabled.
			portalActivator.scene = new HogScene(  defByStateNum[ toState ].chapter, defByStateNum[ toState ].scene, defByStateNum[ toState ].suffix );
		}
		return null; 
	}
}
