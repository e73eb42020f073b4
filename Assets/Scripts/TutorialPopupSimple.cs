/*
 * Base tutorial popup that scales in and out with HOTween and carries a checkbox for turning the
 * tutorial off. Show refuses while the tutorial is disabled. Otherwise it takes a reference on the
 * interface camera and stores a callback. Hide's scale-out tween ends in OnPopupHidden, which
 * deactivates the object, drops that reference and runs the callback.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialPopupSimple : MonoBehaviour
{
	public MeshRenderer background;
	public TextMesh messageText;
	public CheckBox disableTutorialCheck;

	private uint uID;
	private Holoville.HOTween.TweenParms showTweenParams, hideTweenParams;

	private System.Action callback;

	protected virtual void Awake() {
		uID = HelperFuncs.GenUID ();
		showTweenParams = new Holoville.HOTween.TweenParms ().AutoKill (true);
		hideTweenParams = new Holoville.HOTween.TweenParms ().AutoKill (true).OnComplete (OnPopupHidden);
		FontManager.Instance.RenderTextMesh (disableTutorialCheck.caption, 6, 4, 0, 0);
	}

	public virtual bool Show(StringID message, System.Action callback) {
		TutorialManager tm = TutorialManager.Instance;

		if (!tm.tutorialEnabled)
		{
			return false;
		}

		gameObject.SetActive (true);
		InterfaceCamera.InvokeRefObject (uID);
		FontManager.Instance.RenderTextMeshWithSize (messageText, message, background.bounds.size.x - 0.15f, 0, 0);

		transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
		// Killing a running hide tween keeps OnPopupHidden from deactivating the popup just shown.
		HOTween.Kill(transform);
		HOTween.To(transform, 0.3f, showTweenParams.NewProp ("localScale", new Vector3(1.0f, 1.0f, 1.0f)));

		// tutorialEnabled is true at this point, so the box always starts unchecked.
		disableTutorialCheck.Checked = !tm.tutorialEnabled;
		disableTutorialCheck.collider.enabled = true;
		 
		this.callback = callback;

		return true;
	}

	public virtual bool Hide() {
		if (gameObject.activeInHierarchy) {
			disableTutorialCheck.collider.enabled = false;
			HOTween.Kill (transform);
			HOTween.To (transform, 0.3f, hideTweenParams.NewProp ("localScale", new Vector3 (0.0f, 0.0f, 0.0f)));
			return true;
		}

		// An inactive popup is not animated, and its callback is not run.
		return false;
	}

	void OnPopupHidden() {
		gameObject.SetActive (false);
		transform.localScale = Vector3.one;
		InterfaceCamera.InvokeUnrefObject (uID);

		if (callback != null) {
			callback();
		}
	}

	// активация или деактивация туториала
	void SetTutorial (bool enabled) {
		TutorialManager.Instance.tutorialEnabled = enabled;
	}

	public bool TryCheckBoxClick()
	{
		// Clicks are ignored while the show or hide animation runs.
		if (HOTween.IsTweening (transform)) {
			return false;
		}

		RaycastHit hit = new RaycastHit ();
		Ray ray = InterfaceCamera.Instance.Cam.ScreenPointToRay (Input.mousePosition);
		if (Physics.Raycast (ray, out hit)) {	
			if (hit.transform != null) {
				if (hit.transform == disableTutorialCheck.transform) {

					// A checked box means the tutorial is off.
					disableTutorialCheck.Checked = !disableTutorialCheck.Checked;
					SetTutorial(!disableTutorialCheck.Checked);
					return true;	
				}
			}
		}

		return false;
	}
}
