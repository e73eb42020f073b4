/*
 * Tutorial page that asks a yes/no question in a service popup once its symbols check passes, and
 * a NO answer turns the tutorial off. Update polls each frame until the page can run, then marks
 * it complete. It holds the cursor, an input constraint and the PopUp node until the answer
 * arrives, and OnRemoveConstraint then releases the cursor and activates the unit.
 */
using UnityEngine;

public class TutorialPage_Question : TutorialPage_Base
{
	const string popUpNodeName = "PopUp";
	HLMNodeBase popUpNode = null;
	bool popUpFinished = false;

	public CursorManager.CursorType cursorType = CursorManager.CursorType.Simple;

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

		// Waits while a video plays, so the question is not raised over it.
		if (VideoManager.Instance && VideoManager.Instance.IsPlaying) {
			return;
		}
		
		if (CheckSymbols ()) {
			base.enabled = false;
			TutorialManager.Instance.NotifyPageCompletion(this.UniqueKey);
			
			if (!TutorialManager.Instance.tutorialEnabled) {
				base.ActivateUnit();
				return;
			}

			popUpNode = HLMNodeBase.FindNode(popUpNodeName);
			// Id 9 is the same id that OnRemoveConstraint releases.
			CursorManager.Instance.ClaimCursor(9, cursorType, false, false);
			InputHelper.Instance.RegisterTutorialConstraint(this);
			popUpNode.LockObject(this);
			popUpFinished = false;

			ServicePopups.Instance.ShowSimplePopup(this.message.id0, this.message.id1, SimplePopupType.YESNO, PopupCallback);
		}
	}

	public override bool CheckHoverPosition (Vector2 scrnPos)
	{
		if (popUpFinished)
		{
			return true;
		}
		return false;
	}
	
	// ответ на попап в конце туториала
	void PopupCallback(SimplePopupResult result) {
		if (result == SimplePopupResult.NO) {
			TutorialManager.Instance.tutorialEnabled = false;
		}
		
		// After this, CheckHoverPosition reports true to the input helper.
		popUpNode.UnlockObject(this);
		popUpFinished = true;
	}

	public override void OnRemoveConstraint() {
		CursorManager.Instance.ReleaseCursor(9);
		base.ActivateUnit();
	}

	
}
