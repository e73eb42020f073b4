/*
 * Tutorial page that, once its symbols check passes, points an arrow popup at a circular area. It
 * holds an input constraint until the player clicks inside that area or toggles the popup's
 * checkbox. Update marks the page complete, sets the check area used by the base CursorCheck and
 * shows the popup. OnRemoveConstraint hides the popup and activates the unit.
 */
using UnityEngine;

public class TutorialPage_SingleClick : TutorialPage_BaseWithRadius
{
	public Vector2 pos;
	public float radius;

	// сдвиг стрелки при отображении
	public Vector2 arrowShift = Vector2.zero;

	// Update is called once per frame
	void Update ()
	{
		if (!Master.isRunning)
			return;

		if (TutorialManager.Instance == null ||
		    TutorialManager.Instance.CheckPageCompletion(this.UniqueKey)) {
                        base.enabled = false;
                        return;
                }

		if (this.rootLock == null || this.rootLock.IsLocked) {
			return;
		}

		if (CheckSymbols ()) {
			base.enabled = false;
			TutorialManager.Instance.NotifyPageCompletion(this.UniqueKey);
			
			if (!TutorialManager.Instance.tutorialEnabled) {
				base.ActivateUnit();
				return;
			}

			checkPos = pos;
			checkRadius = radius;

			InputHelper.Instance.RegisterTutorialConstraint(this);
			CalculateArrowPos(this.pos, this.radius);
			Vector2 screenPos = GameConfig.Instance.GetScreenPos_GameScene(this.arrowPos + arrowShift, Master.isCloseup);
			popup = TutorialPopups.Instance.ShowTutorialPopup(message, TutorialPopupType.ADVANCED, screenPos, true, this.arrowAnchor);

			// No popup was shown, so the constraint is dropped at once and the page does not wait
			// for a click.
			if (popup == null)
			{
				InputHelper.Instance.RemoveTutorialConstraint();
			}
		}
	}

	public override bool CheckPosition (Vector2 scrnPos)
	{
		Vector2 virtualPos = GameConfig.Instance.GetVirtualPos_GameScene(scrnPos, Master.isCloseup);

		if (popup.TryCheckBoxClick()) // если была нажата галка
		{
			return true;
		}

		return CursorCheck(virtualPos);
	}

	public override bool CheckHoverPosition (Vector2 scrnPos)
	{
		Vector3 virtualPos = GameConfig.Instance.GetVirtualPos_GameScene(scrnPos, Master.isCloseup);

		// Called for the side effect of CursorCheck; hovering never satisfies the constraint.
		CursorCheck(virtualPos);

		return false;
	}

	public override void OnRemoveConstraint() {
		base.OnRemoveConstraint();
		TutorialPopups.Instance.HideCurrentTutorialPopup();
		ActivateUnit();
	}
}
