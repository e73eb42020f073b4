/*
 * Chooses and shows one of four tutorial popups and remembers it so it can be hidden later. Every
 * ShowTutorialPopup overload ends in the full one. That method turns a screen point into this
 * object's local space and shows either the simple popup or an advanced one sized by message
 * length. It returns the popup, or null when it was not shown.
 */
using UnityEngine;

public class TutorialPopups : ManagerBase
{
	public TutorialPopupSimple tutorialPopupSimple;
	public TutorialPopupAdvanced tutorialPopupAdvancedSmall, tutorialPopupAdvancedMedium, tutorialPopupAdvancedBig;

	public int smallPopupMaxSymbols = 30;
	public int mediumPopupMaxSymbols = 90;
	public int bigPopupMaxSymbols = 390;

	private TutorialPopupSimple currentPopup = null;

	static public TutorialPopups Instance = null;

	void Start() {
		tutorialPopupSimple.Hide ();
	}

	public TutorialPopupSimple ShowTutorialPopup (StringID message, TutorialPopupType type, TutorialPopupAdvancedArrowAnchor anchor = TutorialPopupAdvancedArrowAnchor.None)
	{
		return ShowTutorialPopup (message, type, Vector2.zero, null, false, anchor);
	}
	
	public TutorialPopupSimple ShowTutorialPopup (StringID message, TutorialPopupType type, Vector2 target, bool showArrow, TutorialPopupAdvancedArrowAnchor anchor = TutorialPopupAdvancedArrowAnchor.None)
	{
		return ShowTutorialPopup (message, type, target, null, showArrow, anchor);
	}

	public TutorialPopupSimple ShowTutorialPopup (StringID message, TutorialPopupType type, System.Action callback, bool showArrow, TutorialPopupAdvancedArrowAnchor anchor = TutorialPopupAdvancedArrowAnchor.None)
	{
		return ShowTutorialPopup (message, type, Vector2.zero, callback, showArrow, anchor);
	}

	public TutorialPopupSimple ShowTutorialPopup (StringID message, TutorialPopupType type, Vector2 target, System.Action callback, bool showArrow, TutorialPopupAdvancedArrowAnchor anchor = TutorialPopupAdvancedArrowAnchor.None)
	{
		TutorialPopupSimple tps = null;
		if (InterfaceCamera.Instance != null) {
			// Without an interface camera, the target is passed on unconverted.
			target = transform.InverseTransformPoint (InterfaceCamera.Instance.Cam.ScreenToWorldPoint (target));
		}
		
		if (type == TutorialPopupType.SIMPLE)
		{
			if (tutorialPopupSimple.Show (message, callback))
			{
				tps = tutorialPopupSimple;
			}
			// Recorded even when Show fails, so a later HideCurrentTutorialPopup still targets it.
			currentPopup = tutorialPopupSimple;
		}
		else if (type == TutorialPopupType.ADVANCED)
		{
			// смотрим размер сообщения и выбираем подходящее окошко
			
			int smCount = StringsHelper.Create(message, null).GetString().Length;
			TutorialPopupAdvanced tpa;
			
			// With the default limits, a 45-character message exceeds 30 but not 90 and gets the
			// medium popup.
			if (smCount <= smallPopupMaxSymbols)
			{ // маленькое
				tpa = tutorialPopupAdvancedSmall;
			}
			else if (smCount <= mediumPopupMaxSymbols)
			{ // среднее
				tpa = tutorialPopupAdvancedMedium;
			}
			else
			{ // большое
				tpa = tutorialPopupAdvancedBig;
			}
	
			if (tpa.Show (message, target, callback, showArrow, anchor))
			{
				tps = tpa;
			}
			currentPopup = tpa;
		}


		// Any other type returns null and leaves currentPopup unchanged.
		return tps;	
	}

	public bool HideCurrentTutorialPopup() {
		if (currentPopup == null) {
			return false;
		}
		bool result = currentPopup.Hide();
		// Cleared whether or not Hide succeeded.
		currentPopup = null;
		
		return result;
	}

}
