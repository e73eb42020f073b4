/*
 * When its scene becomes visible, activates the named logical unit if it exists and its current
 * state is fromStateName. On failure it logs the missing symbol.
 */
using UnityEngine;
using System.Diagnostics;

public class Unit_Activator: GameSceneBaseComponent, ISceneActivationEventsReceiver {

	public string unitName;
	public string fromStateName;

	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
	}

	public void OnSceneActivated(bool isOffscreen)
	{
		if(isOffscreen) return;
		if(!LogicalUnitProcessor.Instance.units.ContainsKey(unitName)) return;
		// The state name must match exactly, including case.
		if(LogicalUnitProcessor.Instance.units[unitName].CurrentState.name != fromStateName) return;
		StringsHelper errSh;
		string errData;
		if(!LogicalUnitProcessor.Instance.ActivateUnit(unitName, out errSh, -1, out errData))
		{
			UnityEngine.Debug.Log("Unit_Activator failed with missing symbol: " + errData);
		}
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
	}

}
