using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Shows the dialog on this object (its renderer and top-level children, which
/// ObjHide_InitialStateHandler hides at first) in the states marked in defByStateNum, and lowers
/// the music while a dialog opens.
/// </summary>
public class Dialog_Visualizer : UnitVisualizer {

	public string unitName;
	[HideInInspector]
	public bool[] defByStateNum;
	[HideInInspector]
	public FromStateMapElement[] stateChangeMap;

	public override string UnitName {
		get { return unitName; }
	}

	public override int GetPriority(int fromState, int toState) { return 0; }
	public override FromStateMapElement[] GetStateChangeMap() { return stateChangeMap; }
	public override Collider InitiateStateChange(int fromState, int toState) { return null; }

	public override void PerformStateChange(int fromState, int toState, Action unrefLock)
	{
		if( defByStateNum[toState] != defByStateNum[fromState] )
		{
			if( defByStateNum[toState] )
				DynamicManager<AudioManager>.Instance.DialogFadeIn();
			else
				DynamicManager<AudioManager>.Instance.DialogFadeOut();
		}
		SetCurrentState( toState, false );
		CompleteStateChange( unrefLock );
	}

	public override Collider SetCurrentState(int toState, bool instant)
	{
		if( renderer != null )
			renderer.enabled = defByStateNum[toState];

		List<GameObject> children = GetTopChildren( transform );
		for( int i = 0; i < children.Count; i++ )
			children[i].SetActive( defByStateNum[toState] );
		return null;
	}
}
