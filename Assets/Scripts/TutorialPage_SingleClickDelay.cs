/*
 * Works like the single-click page, except that the arrow popup appears only after a delay. Update
 * runs in two phases. First, when the symbols check passes, it marks the page complete, sets the
 * check area and registers the input constraint. Then, with popupActivated set, it counts the
 * delay down each frame, shows the popup and disables itself.
 */
using UnityEngine;

public class TutorialPage_SingleClickDelay : TutorialPage_BaseWithRadius
{
	public Vector2 pos;
	public float radius;
	public float delay;
	public Vector2 arrowShift = Vector2.zero; // сдвиг стрелки при отображении

	private bool popupActivated = false;

	// Update is called once per frame
	void Update ()
	{
		if (!Master.isRunning) {
			return;
		}

		// Runs ahead of the completion check, so the countdown keeps going after the page has been
		// reported complete.
		if (popupActivated) {
			delay -= PerformanceManager.Instance.AvgDeltaTime;

			if (delay >= 0) {
				return;
			}

			// A negative delay lets CheckPosition accept clicks; with delay 1.5 and a 0.02 s
			// average step, the popup shows after about 75 frames.
			delay = -1000;

			CalculateArrowPos (this.pos, this.radius);
			Vector2 screenPos = GameConfig.Instance.GetScreenPos_GameScene (this.arrowPos + arrowShift, Master.isCloseup);
			popup = TutorialPopups.Instance.ShowTutorialPopup(message, TutorialPopupType.ADVANCED, screenPos, true, this.arrowAnchor);

			if (popup == null)
			{
				InputHelper.Instance.RemoveTutorialConstraint ();
			}

			this.enabled = false;
			return;
		}

		if (TutorialManager.Instance == null ||
		    TutorialManager.Instance.CheckPageCompletion(this.UniqueKey)) {
                        base.enabled = false;
                        return;
                }

		if (this.rootLock == null || this.rootLock.IsLocked) {
			return;
		}

		if (CheckSymbols ()) {
			TutorialManager.Instance.NotifyPageCompletion(this.UniqueKey);
			
			if (!TutorialManager.Instance.tutorialEnabled) {
				base.enabled = false;
				ActivateUnit();
				return;
			}

			checkPos = pos;
			checkRadius = radius;

			popupActivated = true;
			InputHelper.Instance.RegisterTutorialConstraint (this);
		}
	}

	public override bool CheckPosition (Vector2 scrnPos)
	{
		// Until the popup is shown, clicks are refused and the popup is never touched.
		if (delay >= 0)
		{
			return false;
		}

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
		
		CursorCheck(virtualPos);
		
		return false;
	}

	public override void OnRemoveConstraint() {
		base.OnRemoveConstraint();
		TutorialPopups.Instance.HideCurrentTutorialPopup();
		ActivateUnit();
	}
}
