using UnityEngine;

/// <summary>
/// Defines a tutorial constraint over some interface button
/// </summary>
public class TutorialPage_InterfaceButton : TutorialPage_BaseWithRadius {
	/// <summary>
	/// ID of the interface button
	/// </summary>
	public int buttonID;

	/// <summary>
	/// If true, the inventory will display the arrow pointing to this button
	/// </summary>
	public bool lockInventory;

	/// <summary>
	/// If true, the inventory will be forced to be hidden
	/// </summary>
	public bool forceHideInventory;

	void Update() {
		if(!Master.isRunning) return;

		if(TutorialManager.Instance == null || TutorialManager.Instance.CheckPageCompletion(UniqueKey)) {
			this.enabled = false;
			return;
		}

		if(rootLock == null || rootLock.IsLocked)
			return;

		if(CheckSymbols()) {
			this.enabled = false;
			TutorialManager.Instance.NotifyPageCompletion(UniqueKey);
			// The button position is computed before the tutorialEnabled check.
			checkPos = GameConfig.Instance.GetVirtualPos_Interface(
				InterfaceCamera.Instance.Cam.WorldToScreenPoint(
				ButtonBase.GetButtonByID(buttonID).Position)
			);
			checkRadius = ButtonBase.GetButtonByID(buttonID).Radius;

			if(TutorialManager.Instance.tutorialEnabled == false) {
				ActivateUnit();
				return;
			}

			InputHelper.Instance.RegisterTutorialConstraint(this); 

			// InvPanelLocksNum is a counter. This increment is matched by the decrement in
			// OnRemoveConstraint.
			if(lockInventory) Interface.Instance.InvPanelLocksNum++;
			// The forced hidden state is not reverted when the constraint is removed.
			if(forceHideInventory) Interface.Instance.pendState = Interface.State.Hidden;


			CalculateArrowPos(checkPos, checkRadius);
			Vector2 scrnArrowPos = GameConfig.Instance.GetScreenPos_Interface(arrowPos);

			popup = TutorialPopups.Instance.ShowTutorialPopup(message, TutorialPopupType.Arrow,
				scrnArrowPos, true, arrowAnchor);

			if(popup == null)
				InputHelper.Instance.RemoveTutorialConstraint();
		}
	}

	/// <summary>
	/// A click on the popup box wins. Otherwise the click must land within the button radius.
	/// </summary>
	public override bool CheckPosition(Vector2 scrnPos) {
		var vpos = GameConfig.Instance.GetVirtualPos_Interface(scrnPos);

		if(popup.TryCheckBoxClick()) {
			return true;
		}

		return CursorCheck(vpos);
	}

	/// <summary>
	/// Hover only updates the cursor. Returning false keeps the arrow popup displayed.
	/// </summary>
	public override bool CheckHoverPosition(Vector2 scrnPos) {
		CursorCheck(GameConfig.Instance.GetVirtualPos_Interface(scrnPos));
		return false;
	}

	public override void OnRemoveConstraint()
	{
		// The cursor is released, the popup hidden and the inventory unlocked before the unit
		// activates.
		base.OnRemoveConstraint();
		TutorialPopups.Instance.HideCurrentTutorialPopup();
		if(lockInventory) Interface.Instance.InvPanelLocksNum--;
		ActivateUnit();
	}
}
