/*
 * Holds one matchable pair of scene objects and carries out what happens when it is matched. Match
 * sets matched, shows showObjects and makes them reachable, and hides hideObjects. It then either
 * swaps primaryObject for replacePrimaryWith, or sends primaryObject back to
 * primaryOriginalPosition through returnPrimaryObject and tweenToPrimaryOriginalPosition. When a
 * callback is passed, each path invokes it, either directly or when the tween ends.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;

[System.Serializable ()]
public class Pair
{
	public Transform primaryObject;
	public Transform secondaryObject;
	public Transform[] showObjects;
	public Transform[] hideObjects;
	public Transform replacePrimaryWith;
	public SoundID matchSound;
	
	internal bool matched;
	/// <summary>
	/// A value of Vector3.zero counts as unset: tweenToPrimaryOriginalPosition then skips the tween
	/// and invokes the callback at once.
	/// </summary>
	internal Vector3 primaryOriginalPosition;
	
	private TweenParms tweenParams;
	
	/// <summary>
	/// Used only in eye spy when hitting a pair.
	/// </summary>
	internal Transform Match (EyeSpyBase eyeSpyBase, TweenDelegate.TweenCallback onCompleteCallback)
	{
		// Stays null unless replacePrimaryWith is set; in that case the caller receives the
		// replacement.
		Transform result = null;
		bool primaryObjectHasBeenHidden = false;
		
		matched = true;
		
		// run through all showObjects and show them
		for (int i = 0; i < showObjects.Length; i++)
		{
			eyeSpyBase.ShowObject (showObjects [i], true, true, false);
			eyeSpyBase.TryChangeCollectableItemState (showObjects [i], Interface.ISpyObjectState.Reachable, false);
		}
		
		for (int i = 0; i < hideObjects.Length; i++)
		{
			Transform t = hideObjects [i];
			
			eyeSpyBase.ShowObject (t, false, false, true, true);
			
			// A primary already hidden here is not moved back; the callback runs straight away
			// instead.
			if (!primaryObjectHasBeenHidden && hideObjects [i] == primaryObject)
			{
				primaryObjectHasBeenHidden = true;
			}
		}
		
		// show preregistered other image
		if (replacePrimaryWith == null)
		{
			// only move it back if it has no object to replace
			if (!primaryObjectHasBeenHidden)
			{
				returnPrimaryObject (eyeSpyBase, onCompleteCallback);
			}
			else
			{
				onCompleteCallback.Invoke ();
			}
		}
		else
		{
			eyeSpyBase.ShowObject (replacePrimaryWith, true, true, false, false, true);
			eyeSpyBase.ShowObject (primaryObject, false, true, true, false, true);
			
			// necessary
			onCompleteCallback.Invoke ();
			
			// The replacement takes the primary's current position, which may differ from
			// primaryOriginalPosition.
			replacePrimaryWith.position = primaryObject.position;
			
			result = replacePrimaryWith;
		}
		
		return result;
	}
	
	private void ShowObjectInSequence (TweenEvent p_callbackData)
	{
		// parms must hold, in order, an EyeSpyBase, the Transform to show and two bools for
		// ShowObject.
		EyeSpyBase eyeSpyBase = (EyeSpyBase)p_callbackData.parms [0];
		eyeSpyBase.ShowObject ((Transform)p_callbackData.parms [1], (bool)p_callbackData.parms [2], (bool)p_callbackData.parms [3]);
	}
	
	internal void returnPrimaryObject (EyeSpyBase eyeSpyBase, TweenDelegate.TweenCallback onCompleteCallback)
	{
		// Only a primary still in view has its rotation reversed before it is tweened back.
		if(eyeSpyBase.visibleItems[primaryObject])
		{
			DraggableItemRotation dir = primaryObject.GetComponent<DraggableItemRotation> ();
			if (dir)
				dir.ReverseRotation();
		}
		tweenToPrimaryOriginalPosition (eyeSpyBase, primaryObject, onCompleteCallback);
	}
	
	internal void tweenToPrimaryOriginalPosition (EyeSpyBase eyeSpyBase, Transform obj, TweenDelegate.TweenCallback onCompleteCallback)
	{
		if (eyeSpyBase.visibleItems [obj] && primaryOriginalPosition != Vector3.zero)
		{
			// Built once and reused across tweens; AutoKill lets each finished tween be removed.
			if (tweenParams == null)
			{
				tweenParams = new TweenParms ();
				tweenParams.AutoKill (true);
			}
			
			if (onCompleteCallback != null)
			{
				HOTween.To (obj, 0.6f, tweenParams.NewProp ("position", new PlugVector3 (primaryOriginalPosition)).OnComplete (onCompleteCallback));
			}
			else
			{
				// The reused parameters would keep an earlier tween's callback.
				HOTween.To (obj, 0.6f, tweenParams.NewProp ("position", new PlugVector3 (primaryOriginalPosition)).OnComplete ((TweenDelegate.TweenCallback)null));
			}
		}
		else
		{
			if (onCompleteCallback != null)
			{
				onCompleteCallback.Invoke ();
			}
		}
	}
}
