using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GoBack_Visualizer : UnitVisualizer {

	public string  unitName;
	public string[] handledStates;
	
	[HideInInspector]
	public FromStateMapElement[] stateChangeMap;
	public string sourceXML;
	
	public override string UnitName {
		get { return unitName; }
	}
	public override int GetPriority(int fromState, int toState) { return int.MaxValue; }
	public override FromStateMapElement[] GetStateChangeMap() { return stateChangeMap; }
	
	// returns the Collider that should be clicked for this transition (or null otherwise)
	public override Collider InitiateStateChange(int fromState, int toState) { return null; }
    /// <summary>
    /// The go-back itself is deferred to the coroutine. The lock is released and the queue
    /// processed at once, so the transitions that follow run before the scene closes.
    /// </summary>
    public override void PerformStateChange(int fromState, int toState, Action unrefLock)
    {
		
		StartCoroutine( AwaitClose() );
		if( unrefLock != null )
			unrefLock();
		ProcessQueue();
    }
	
	public override bool CheckInstantState(int fromState, int toState) { return true; }
    public override Collider SetCurrentState(int toState, bool instant) { return null; }
	
	private IEnumerator AwaitClose()
	{
		// wait untill any animation and queue stuff made by master-scene transition before going back:
		while( execQueue.Count > 0 || master.gameSceneLock.IsLocked )
			yield return null;
		
		// Holds the scene lock for the auto-close delay. Anything that waits on this lock,
		// including the loop above, stays blocked until the delay ends.
		master.gameSceneLock.IsLocked = true;
		yield return new WaitForSeconds( GameConfig.Instance.sceneAutoCloseDelay );
		master.gameSceneLock.IsLocked = false;
		
		// hackfix: if already left the scene(by other means) then don't 
		// let the master scene go back once it is loaded again:
		if( Interface.Instance.currentScene == master && master.CheckGoBack() )
			master.GoBack();
	}
	
}
