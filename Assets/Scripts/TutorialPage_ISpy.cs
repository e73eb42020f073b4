/*
 * Shows a text popup at the game-scene origin once the game runs, the root node is unlocked and
 * every symbol is satisfied. It marks itself complete at that moment and registers as the input
 * constraint. When tutorials are disabled, it activates its unit at once and shows no popup.
 */
using UnityEngine;

/// <summary>
/// Defines an ISpy tutorial page, which simply displays some text blurb
/// </summary>
public class TutorialPage_ISpy : TutorialPage_Base {
	protected override void Awake() {
		base.Awake();
	}

	/// <summary>
	/// Set when the popup appears and cleared by the first click outside its box.
	/// </summary>
	private bool firstPass = false;
	private void Update() {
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
			if(TutorialManager.Instance.tutorialEnabled == false) {
				ActivateUnit();
				return;
			}

			firstPass = true;
			// Registered before the popup is shown. If the popup can't be shown, the constraint is
			// removed again.
			InputHelper.Instance.RegisterTutorialConstraint(this);
			popup = TutorialPopups.Instance.ShowTutorialPopup(message, TutorialPopupType.Arrow, 
				GameConfig.Instance.GetScreenPos_GameScene(Vector2.zero, false), false, 
				TutorialPopupAdvancedArrowAnchor.BottomLeft);

			if(popup == null)
				InputHelper.Instance.RemoveTutorialConstraint();
		}
	}

	/// <summary>
	/// While firstPass is set, a click on the popup box hides it and returns true. Any other click
	/// hides it, clears firstPass and returns false. After that, every click returns true.
	/// </summary>
	public override bool CheckPosition(Vector2 scrnPos) {
		if (firstPass)
		{
			if(popup.TryCheckBoxClick())
			{
				TutorialPopups.Instance.HideCurrentTutorialPopup();
				return true;
			}
			TutorialPopups.Instance.HideCurrentTutorialPopup();
			firstPass = false;
			return false;
		}
		return true;
	}

	/// <summary>
	/// The unit is activated when the input constraint is released.
	/// </summary>
	public override void OnRemoveConstraint() {
		ActivateUnit();
	}
}
