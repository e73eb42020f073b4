using UnityEngine;

/// <summary>
/// Base of tutorial page that is inherited by all pages that should display arrows
/// <para><see cref="TutorialPage_InterfaceButton"/>, <see cref="TutorialPage_InventoryObject"/></para>
/// </summary>
public abstract class TutorialPage_BaseWithRadius : TutorialPage_Base {
	/// <summary>
	/// Cursor type to display when cursor is outside
	/// </summary>
	public CursorManager.CursorType cursorType;

	/// <summary>
	/// A position to check
	/// </summary>
	protected Vector2 checkPos;

	/// <summary>
	/// A radius of the check
	/// </summary>
	protected float checkRadius;

	/// <summary>
	/// True if cursor is outside of the checked area
	/// </summary>
	private bool isOutside = false;

	/// <summary>
	/// Should be called to determine dis cursor status
	/// </summary>
	protected bool CursorCheck(Vector2 vpos)
	{
		// Inside means strictly closer than checkRadius. isOutside makes sure each ClaimCursor(9)
		// is matched by exactly one ReleaseCursor(9).
		bool tclick = (Mathf.Abs((checkPos - vpos).magnitude) < checkRadius);
		if(tclick && isOutside) {
			isOutside = false;
			CursorManager.Instance.ReleaseCursor(9);
		}
		if(!tclick && !isOutside) {
			isOutside = true;
			CursorManager.Instance.ClaimCursor(9, cursorType, false, false);
		}
		return tclick;
	}

	public override void OnRemoveConstraint()
	{
		// Releases a cursor still claimed from being outside, so it does not outlive the
		// constraint.
		if(isOutside) {
			isOutside = false;
			CursorManager.Instance.ReleaseCursor(9);
		}
	}
}
