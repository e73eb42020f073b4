using UnityEngine;

/// <summary>
/// Defines a tutorial constraint over some interface object
/// </summary>
public class TutorialPage_InventoryObject : TutorialPage_BaseWithRadius {

	/// <summary>
	/// BS unit name to determine slot id
	/// </summary>
	public string unitName;

	/// <summary>
	/// If true, the inventory will display the arrow pointing to this inventory slot
	/// </summary>
	public bool lockInventory = true;

	void Update() {
		if(!Master.isRunning) return;

		if(TutorialManager.Instance == null || TutorialManager.Instance.CheckPageCompletion(UniqueKey)) {
			this.enabled = false;
			return;
		}

		if(rootLock == null || rootLock.IsLocked)
			return;

		if(CheckSymbols()) {
			// Completion is recorded before the slot lookup. If the unit is not in a shown slot,
			// the page ends without being shown and only activates its unit.
			TutorialManager.Instance.NotifyPageCompletion(UniqueKey);
			this.enabled = false;

			if(TutorialManager.Instance.tutorialEnabled == false) {
				ActivateUnit();
				return;
			}

			int slot = Interface.Instance.FindSlot(unitName);
			if(slot == -1) {
				ActivateUnit();
				return;
			}

			InputHelper.Instance.RegisterTutorialConstraint(this);

			// The inventory is requested in its regular state so the slot can be pointed at.
			Interface.Instance.pendState = Interface.State.Regular;
			checkPos = GameConfig.Instance.GetVirtualPos_Interface(
				InterfaceCamera.Instance.Cam.WorldToScreenPoint(
				Interface.Instance.GetSlotPos(slot))
			);
			checkRadius = Interface.Instance.interfaceIconRadius;

			CalculateArrowPos(checkPos, checkRadius);
			// Incremented only after the constraint is registered. OnRemoveConstraint decrements
			// it when lockInventory is set.
			if(lockInventory) Interface.Instance.InvPanelLocksNum++;
			Vector2 scrnArrowPos = GameConfig.Instance.GetScreenPos_Interface(arrowPos);
			popup = TutorialPopups.Instance.ShowTutorialPopup(message, TutorialPopupType.Arrow,
				scrnArrowPos, true, arrowAnchor);

			if(popup == null)
				InputHelper.Instance.RemoveTutorialConstraint();
		}
	}

	/// <summary>
	/// A click on the popup box wins. Otherwise the click must land within the slot icon radius.
	/// </summary>
	public override bool CheckPosition(Vector2 scrnPos) {
		var vpos = GameConfig.Instance.GetVirtualPos_Interface(scrnPos);

		if(popup.TryCheckBoxClick())
			return true;

		return CursorCheck(vpos);
	}

	public override bool CheckHoverPosition(Vector2 scrnPos) {
		CursorCheck(GameConfig.Instance.GetVirtualPos_Interface(scrnPos));
		return false;
	}

	/// <summary>
	/// Same teardown order as TutorialPage_InterfaceButton: cursor, popup, inventory lock, then the
	/// unit.
	/// </summary>
	public override void OnRemoveConstraint()
	{
		base.OnRemoveConstraint();
		TutorialPopups.Instance.HideCurrentTutorialPopup();
		if(lockInventory) Interface.Instance.InvPanelLocksNum--;
		ActivateUnit();
	}
}
