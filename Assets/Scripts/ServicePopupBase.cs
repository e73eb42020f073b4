/*
 * Base class for modal popups that scale in and out with HOTween and pass mouse clicks on the
 * interface camera to subclasses. Awake creates the uID and tween parameters that Show and Hide
 * use, so overriding Awake methods call base.Awake. Show activates the popup, references it with
 * InterfaceCamera and tweens its scale from 0 to 1. Hide tweens the scale to 0, and that tween's
 * completion calls OnPopupHidden, which deactivates and unreferences the popup. While no tween
 * runs, each left press is raycast: a hit goes to the click handler and the drag hooks, and a miss
 * calls SaveAndHide.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public abstract class ServicePopupBase : MonoBehaviour
{
  private const float tweenTime = 0.3f;

  private uint uID;
  private Transform currentlyDragging;
  private Vector3 startDragMousePos;
  private Vector3 startDragObjectPos;
  private TweenParms showTweenParams;
  private TweenParms hideTweenParams;

  public GameObject fadeEffectPlane;

  protected abstract void OnSomeTransformClicked (Transform clickedTransform, Vector3 point);

  protected abstract void SaveAndHide ();

  public virtual void Hide ()
  {
    // An inactive popup gets no tween, so OnPopupHidden and its unreference are skipped.
    if (!gameObject.activeInHierarchy)
      return;

    HOTween.Kill (transform);
    HOTween.To (transform, tweenTime, hideTweenParams.NewProp ("localScale", new PlugVector3 (new Vector3 (0.0f, 0.0f, 0.0f))));
  }

  protected virtual void OnPopupHidden ()
  {
    gameObject.SetActive (false);
    InterfaceCamera.InvokeUnrefObject (uID);
  }

  public virtual void Show ()
  {
    gameObject.SetActive (true);
    InterfaceCamera.InvokeRefObject (uID);
    transform.localScale = new Vector3 (0.0f, 0.0f, 0.0f);

    HOTween.Kill (transform);
    HOTween.To (transform, tweenTime, showTweenParams.NewProp ("localScale", new PlugVector3 (new Vector3 (1.0f, 1.0f, 1.0f))));
  }

  protected virtual bool TryStartDrag (Transform clickedTransform)
  {
    return false;
  }

  protected virtual void MakeDrag (Transform draggedTransform, Vector3 originalPos, Vector3 offset)
  {
  }

  protected virtual void Awake ()
  {
    uID = HelperFuncs.GenUID ();
    showTweenParams = new TweenParms ().AutoKill (true);
    hideTweenParams = new TweenParms ().AutoKill (true).OnComplete (OnPopupHidden);
  }

  private void Update ()
  {
    if (HOTween.IsTweening (transform))
      return;

    if (Input.GetMouseButtonDown (0)) {
      RaycastHit hit = new RaycastHit ();
      Ray ray = InterfaceCamera.Instance.Cam.ScreenPointToRay (Input.mousePosition);
      if (Physics.Raycast (ray, out hit)) {
        if (hit.transform != null) {
          OnSomeTransformClicked (hit.transform, hit.point);
          if (TryStartDrag (hit.transform)) {
            currentlyDragging = hit.transform;
            startDragObjectPos = currentlyDragging.position;
            startDragMousePos = InterfaceCamera.Instance.Cam.ScreenToWorldPoint (Input.mousePosition);
          }
        }
      }
      else {
        SaveAndHide ();
      }
    }
    else if (Input.GetMouseButtonUp (0)) {
      if (currentlyDragging != null)
        currentlyDragging = null;
    }
    else if (currentlyDragging != null) {
      // The offset is the total world-space movement since the press, not a per-frame delta, so
      // MakeDrag adds it to the object's starting position.
      Vector3 offset = InterfaceCamera.Instance.Cam.ScreenToWorldPoint (Input.mousePosition) - startDragMousePos;
      MakeDrag (currentlyDragging, startDragObjectPos, offset);
    }
  }
}
