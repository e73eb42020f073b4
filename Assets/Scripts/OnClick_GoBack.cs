/*
 * Overrides the click and hover hooks so a click on the assigned collider calls Master.GoBack,
 * while hovering shows the configured cursor.
 */
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Hotspot that returns to the previous scene. It holds cursor slot 2 only while hovered.
/// </summary>
public class OnClick_GoBack : GameSceneRichComponent
{
	public Collider col;

	/// <summary>
	/// Has no initializer, so without an inspector value this is the enum's zero value, unlike
	/// Advertisement_Activator, which defaults to Back.
	/// </summary>
	public CursorManager.CursorType cursorType;

	public override Collider activeZoneCollider {get{return col;}}

	//==============================================================================
	public override void OnClick()
	{
		Master.GoBack();
	}

	//==============================================================================
	public override bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ClaimCursor(CursorManager.Priority.SceneElem, cursorType);
		return true;
	}

	public override void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ReleaseCursor(CursorManager.Priority.SceneElem);
	}
}
