/*
 * Three seconds after start, shows an advanced tutorial popup with an automatically chosen arrow
 * anchor.
 */
using UnityEngine;

public class TutorialTester : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Invoke ("TestTutor", 3);
	}

	void TestTutor ()
	{
		TutorialPopups.Instance.ShowTutorialPopup (StringID.Create (6, 7), TutorialPopupType.ADVANCED, new Vector2 (0.0000001f, -1.0f), true, TutorialPopupAdvancedArrowAnchor.None);
	}
}
