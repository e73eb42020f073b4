/*
 * Turns one collider in the scene into a quit target and shuts the game interface off for as long
 * as its scene is shown. Clicking it calls GameConfig.PerformQuit, and hovering claims the cursor
 * at scene-element priority until hover ends. On activation it saves the interface's current main
 * and top states before setting both pending states to Disabled. On deactivation it writes those
 * saved values back as the pending states.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Advertisement_Activator : GameSceneRichComponent, ISceneActivationEventsReceiver
{
	//config properties
	public Collider col;

	public CursorManager.CursorType cursorType = CursorManager.CursorType.Back;

	/// <summary>
	/// Reports the configured collider as the zone that receives hover and click events.
	/// </summary>
	public override Collider activeZoneCollider {get{return col;}}

	//backup state
	private Interface.State lastState;
	/// <summary>
	/// Filled only in OnSceneActivated and read back in OnSceneDeactivated, so they hold the states
	/// from just before this scene took over.
	/// </summary>
	private Interface.TopState lastTopState;

	//==============================================================================

	public override void OnClick()
	{
		GameConfig.Instance.PerformQuit();
	}

	//==============================================================================
	public override bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ClaimCursor(CursorManager.Priority.SceneElem, cursorType);
		// Returning true reports the hover as handled.
		return true;
	}

	public override void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		// Releases only the scene-element priority slot that OnHoverIn claimed.
		CursorManager.Instance.ReleaseCursor(CursorManager.Priority.SceneElem);
	}

	//==============================================================================

	private void Awake()
	{
		Master.AddActivationEventsReceiver(this);
	}

	//other interface
	public void OnSceneActivated(bool isOffscreen)
	{
		// The current states must be captured before the pending states are set to Disabled, or
		// the restore would put back the disabled interface.
		lastState = Interface.Instance.curState;
		lastTopState = Interface.Instance.curTopState;
		Interface.Instance.pendState = Interface.State.Disabled;
		Interface.Instance.pendTopState = Interface.TopState.Disabled;
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		Interface.Instance.pendState = lastState;
		Interface.Instance.pendTopState = lastTopState;
	}
}
