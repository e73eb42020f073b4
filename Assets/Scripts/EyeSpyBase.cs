using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.Tools.Extensions;

/// <summary>
/// Hidden-object base. regularObjects are tapped directly, and pairs are solved by dragging a
/// primary onto its secondary. visibleItems tracks the shown or hidden state of every tracked
/// Transform. The panel holds at most four collectable items, and the rest wait in a queue.
/// </summary>
public abstract class EyeSpyBase : GameBase, IInputSlave
{
	public Transform puzzleObject;
	public ParticleSystem puzzleSolvedEffect;
	public Transform[] regularObjects;
	public Pair[] pairs;
	public float topZMult = -0.025f;
	protected bool puzzleSolved;
	protected Pair lastPickedPrimaryOfPair;
	protected Transform lastPickedPrimary;
	
	protected List<Transform> showHideObjects;
	protected EyeSpyCollectableItem[] collectableItems;
	internal Dictionary<Transform, bool> visibleItems;
	
	private EyeSpyCollectableItem[] collectableItemsOnPanel;
	private EyeSpyCollectableItem[] collectableItemsOnPanelQueue;
	
	private HLMNodeBase interfaceLockNode;
	
	protected abstract void SaveGame (bool commit = false);
	
	/// <summary>
	/// Picks a random panel slot. If that slot is empty, it falls back to the first non-null slot.
	/// Returns null when the panel is empty or every slot is null.
	/// </summary>
	public Transform GetRandomItemForHint ()
	{
		if (collectableItemsOnPanel == null || collectableItemsOnPanel.Length == 0)
		{
			return null;
		}
		
		// The int overload of Random.Range excludes its max, so the index stays inside the array.
		int index = Random.Range (0, collectableItemsOnPanel.Length);
		if (collectableItemsOnPanel [index] == null)
		{
			index = 0;
			foreach (EyeSpyCollectableItem item in collectableItemsOnPanel)
			{
				if (item != null)
				{
					break;
				}
				index++;
			}
			
			if (index == collectableItemsOnPanel.Length)
			{
				return null;
			}
		}
		
		return collectableItemsOnPanel [index].transform;
	}
	
	/// <summary>
	/// Builds the visibility map and the panel from the inspector arrays.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		interfaceLockNode = HLMNodeBase.FindNode ("Interface");
		showHideObjects = new List<Transform> ();
		showHideObjects.AddRange (regularObjects);
		
		List<EyeSpyCollectableItem> validItems = new List<EyeSpyCollectableItem> ();
		visibleItems = new Dictionary<Transform, bool> ();
		int i = 0;
		// Every regularObjects entry must be unique, because Dictionary.Add throws on a repeated
		// key.
		for (i = 0; i < regularObjects.Length; i++)
		{
			// if null - error in prefab
			visibleItems.Add (regularObjects [i], regularObjects [i].renderer.enabled);
			
			Transform t = regularObjects [i];
			EyeSpyCollectableItem item = t.GetComponent<EyeSpyCollectableItem> ();
			if (item != null)
			{
				validItems.Add (item);
			}
		}
		
		// convert to array
		collectableItems = validItems.ToArray ();
		
		// pick 4 and put them to "current"
		collectableItemsOnPanel = validItems.ToArray ();
		// Sorting uses EyeSpyCollectableItem.CompareTo, so the first four by state value start on
		// the panel. Example: with 6 items, 4 go on the panel and the queue holds sorted positions
		// 4 and 5.
		System.Array.Sort (collectableItemsOnPanel);
		
		int queueCount = collectableItemsOnPanel.Length - 4;
		if (queueCount < 0)
		{
			queueCount = 0;
		}
		collectableItemsOnPanelQueue = new EyeSpyCollectableItem[queueCount];
		for (int j = 4; j < collectableItemsOnPanel.Length; j++)
		{
			collectableItemsOnPanelQueue [j - 4] = collectableItemsOnPanel [j];
		}
		
		// resize
		System.Array.Resize (ref collectableItemsOnPanel, 4);
		
		// all other lists - bind to all objects
		for (i = 0; i < pairs.Length; i++)
		{
			Pair pair = pairs [i];
			
			int j = 0;
			for (j = 0; j < pair.showObjects.Length; j++)
			{
				Transform t = pair.showObjects [j];
				if (showHideObjects.IndexOf (t) == -1)
				{
					showHideObjects.Add (t);
					visibleItems.Add (t, true);
				}
			}
			for (j = 0; j < pair.hideObjects.Length; j++)
			{
				Transform t = pair.hideObjects [j];
				if (showHideObjects.IndexOf (t) == -1)
				{
					showHideObjects.Add (t);
					visibleItems.Add (t, true);
				}
			}
			if (pair.replacePrimaryWith != null)
			{
				if (showHideObjects.IndexOf (pair.replacePrimaryWith) == -1)
				{
					showHideObjects.Add (pair.replacePrimaryWith);
					visibleItems.Add (pair.replacePrimaryWith, true);
				}
				if (showHideObjects.IndexOf (pair.primaryObject) == -1)
				{
					showHideObjects.Add (pair.primaryObject);
				}
			}
			if (!visibleItems.ContainsKey (pair.primaryObject))
			{
				visibleItems.Add (pair.primaryObject, pair.primaryObject.renderer.enabled);
			}
			if (!visibleItems.ContainsKey (pair.secondaryObject))
			{
				visibleItems.Add (pair.secondaryObject, pair.secondaryObject.renderer.enabled);
			}
		}
		
		// hide puzzle object
		ShowObject (puzzleObject, false, true, false, false);
		
		canSkip = true;
	}
	
	protected void AddCollectableItemsToPanel ()
	{
		RefreshCollectableItemsPanel ();
	}
	
	/// <summary>
	/// Each collected slot is refilled from the queue, skipping items already collected; with an
	/// empty queue the slot is cleared. Then exactly four names and states go to the Interface,
	/// left at default for empty slots, plus the count of all collectables still Reachable or
	/// Pending.
	/// </summary>
	private void RefreshCollectableItemsPanel ()
	{
		for (int i = 0; i < collectableItemsOnPanel.Length; i++)
		{
			if (collectableItemsOnPanel [i] != null)
			{
				if (collectableItemsOnPanel [i].state == Interface.ISpyObjectState.Collected)
				{
					// drop
					// pick a new one
					if (collectableItemsOnPanelQueue.Length > 0)
					{
						EyeSpyCollectableItem e = collectableItemsOnPanelQueue.Shift ();
						while (e != null && e.state == Interface.ISpyObjectState.Collected)
						{
							e = collectableItemsOnPanelQueue.Shift ();
						}
						collectableItemsOnPanel [i] = e;
					}
					else
					{
						collectableItemsOnPanel [i] = null;
					}
				}
			}
		}
		
		// Size 4 matches the panel array length fixed in Awake.
		StringID[] sids = new StringID[4];
		Interface.ISpyObjectState[] states = new Interface.ISpyObjectState[4];
		for (int i = 0; i < 4; i++)
		{
			EyeSpyCollectableItem item = collectableItemsOnPanel [i];
			if (item != null)
			{
				sids [i] = item.nameStringID;
				states [i] = item.state;
			}
		}
		int totalReachable = 0;
		foreach (EyeSpyCollectableItem item in collectableItems)
		{
			if (item.state == Interface.ISpyObjectState.Reachable || item.state == Interface.ISpyObjectState.Pending)
			{
				totalReachable++;
			}
		}
		Interface.InvokeSetStringList (sids, states, totalReachable);
	}
	
	protected void EnableISpyPanel ()
	{
		if (Interface.Instance != null)
		{
			Interface.Instance.EnableISpyPanel ();
		}
	}
	
	protected void DisableISpyPanel ()
	{
		if (Interface.Instance != null)
		{
			Interface.Instance.DisableISpyPanel ();
		}
	}
	
	/// <summary>
	/// Unlocks scene input when a match or return finishes. This pairs with the lock set when a
	/// drag ends.
	/// </summary>
	private void OnTweenCompleteCallback ()
	{
		master.gameSceneLock.IsLocked = false;
	}
	
	private void OnDisable ()
	{
		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.ReleaseInput (this);
		}
	}
	
	#region InputSlave
	
	/// <summary>
	/// A null obj means nothing is being dragged: a raycast then collects a single-hit object,
	/// starts a pair drag, or defers to TryDraggablePuzzleItemDrag. A non-null obj means a drag has
	/// ended. Returns Skip when nothing was hit.
	/// </summary>
	public InputHelper.ActionInfo OnInputEvent (GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
	{
		// nothing dragged, try to pick
		if (obj == null)
		{
			if (lastPickedPrimaryOfPair == null)
			{
				// try to hit other things
				RaycastHit rchit;
				if (Physics.Raycast (ray, out rchit, float.PositiveInfinity, LAYER_MASK))
				{
					Transform hitObject = rchit.transform;
					
					if (hitObject != null)
					{
						if (!isSingleHitObject (hitObject))
						{
							Pair pair = getPairByPrimaryObject (hitObject);
							if (pair != null)
							{
								AudioManager.InvokePlay (GameConfig.Instance.iSpyActionSound);
								
								lastPickedPrimary = hitObject;
								Vector3 lastPickedPrimaryPos = lastPickedPrimary.position;
								
								lastPickedPrimaryOfPair = pair;
								lastPickedPrimaryOfPair.primaryOriginalPosition = lastPickedPrimaryPos;
								
								// calc new position
								Vector3 worldPos = InputHelper.ObjectConversionInfo.Construct (master.cam, lastPickedPrimary).GetPosition (mousePosition) + (lastPickedPrimaryPos - master.cam.transform.position) * topZMult;
								DraggableItemRotation dir = lastPickedPrimary.GetComponent<DraggableItemRotation> ();
								if (dir)
									dir.StartRotation (false);
								
								InputHelper.ActionInfo action = InputHelper.ActionInfo.Construct (InputHelper.ActionType.Drag, lastPickedPrimary.gameObject, true);
								action.useCustomConvertionInfo = true;
								InputHelper.Instance.SetObjectConversionInfo (InputHelper.ObjectConversionInfo.Construct (master.cam, worldPos));
								
								return action;
							}
							else
							{
								return TryDraggablePuzzleItemDrag (hitObject, mousePosition);
							}
						}
						else
						{
							return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Hit, null, false);
						}
					}
				}
			}
		}
		else
		{
			if (lastPickedPrimary != null)
			{
				// check something
				Bounds b1 = lastPickedPrimaryOfPair.primaryObject.collider.bounds;
				Bounds b2 = lastPickedPrimaryOfPair.secondaryObject.collider.bounds;
				Rect r1 = ToScreenSpace (b1, master.cam);
				Rect r2 = ToScreenSpace (b2, master.cam);
				
				// Every path through Match or returnPrimaryObject invokes OnTweenCompleteCallback,
				// either at once or when the tween ends, so this lock is always released.
				master.gameSceneLock.IsLocked = true;
				
				Transform nextPrimaryObject = null;
				
				// A match needs the screen rects to overlap and both objects to be visible.
				if (RectsOverlap (r1, r2) && visibleItems [lastPickedPrimaryOfPair.primaryObject] && visibleItems [lastPickedPrimaryOfPair.secondaryObject])
				{
					// matched
					AudioManager.InvokePlay (lastPickedPrimaryOfPair.matchSound);
					nextPrimaryObject = lastPickedPrimaryOfPair.Match (this, OnTweenCompleteCallback);
				}
				else
				{
					// do not match
					lastPickedPrimaryOfPair.returnPrimaryObject (this, OnTweenCompleteCallback);
				}
				
				// A non-null result is the replacement object. It is picked up at once as the new
				// drag if it is the primary of another pair.
				if (nextPrimaryObject == null)
				{
					// do not change picked pair
					lastPickedPrimaryOfPair = null;
					lastPickedPrimary = null;
					return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Hit, null, false);
				}
				else
				{
					// if hit the hideobject - catch
					if (!isSingleHitObject (nextPrimaryObject))
					{
						Pair pair = getPairByPrimaryObject (nextPrimaryObject);
						if (pair != null)
						{
							Vector3 oldPickedPrimaryObjectOriginPosition = lastPickedPrimaryOfPair.primaryOriginalPosition;
							
							lastPickedPrimary = nextPrimaryObject;
							lastPickedPrimaryOfPair = pair;
							// The chained pair inherits the first primary's start position, so a
							// miss returns the replacement to where the chain began.
							lastPickedPrimaryOfPair.primaryOriginalPosition = oldPickedPrimaryObjectOriginPosition;
							DraggableItemRotation dir = lastPickedPrimary.GetComponent<DraggableItemRotation> ();
							if (dir)
								dir.StartRotation (true);
							// Keeps input open for the continued drag.
							master.gameSceneLock.IsLocked = false;
							return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Drag, lastPickedPrimary.gameObject, true);
						}
					}
				}
				
				// if clean
				// do not change picked pair
				lastPickedPrimaryOfPair = null;
				lastPickedPrimary = null;
				return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Hit, null, false);
			}
			
			// drag
			return TryDraggablePuzzleItemDrop (obj, ray);
		}
		
		return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Skip, null, false);
	}
	
	#endregion
	
	#region CalcCollision
	
	public Rect ToScreenSpace (Bounds b, Camera cam)
	{
		Vector3 screenMin = cam.WorldToScreenPoint (b.min);
		Vector3 screenMax = cam.WorldToScreenPoint (b.max);
		return new Rect (screenMin.x, screenMin.y, Mathf.Abs (screenMax.x - screenMin.x), Mathf.Abs (screenMax.y - screenMin.y));
	}
	
	/// <summary>
	/// Edges count as inclusive: r1 x 0..10 and r2 x 10..20 overlap on x.
	/// </summary>
	public bool RectsOverlap (Rect r1, Rect r2)
	{
		bool x = (r1.xMin >= r2.xMin && r1.xMin <= r2.xMax) || (r2.xMin >= r1.xMin && r2.xMin <= r1.xMax);
		bool y = (r1.yMin >= r2.yMin && r1.yMin <= r2.yMax) || (r2.yMin >= r1.yMin && r2.yMin <= r1.yMax);
		return x && y;
	}
	
	#endregion
	
	protected virtual bool isSingleHitObject (Transform hitObject)
	{
		return isCommonSingleHitObject (hitObject);
	}
	
	protected virtual InputHelper.ActionInfo TryDraggablePuzzleItemDrag (Transform hitObject, Vector3 mousePosition)
	{
		return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Skip, null, false);
	}
	
	protected virtual InputHelper.ActionInfo TryDraggablePuzzleItemDrop (GameObject draggableObject, Ray ray)
	{
		return InputHelper.ActionInfo.Construct (InputHelper.ActionType.Skip, null, false);
	}
	
	/// <summary>
	/// puzzleObject is blocked until puzzleSolved, and other items count only while in a panel
	/// slot. Returns true only when the object was collected and hidden.
	/// </summary>
	protected bool isCommonSingleHitObject (Transform hitObject, Transform overrideParticleEffectSource = null)
	{
		bool snd = false;
		// single hit
		if (System.Array.IndexOf (regularObjects, hitObject) != -1)
		{
			if (hitObject == puzzleObject && !puzzleSolved)
			{
				// block - puzzle is not solved
				snd = false;
			}
			else
			{
				if (AllowedToPickObject (hitObject))
				{
					// hide collectables, show not-collected objects
					TryChangeCollectableItemState (hitObject, Interface.ISpyObjectState.Collected, true, overrideParticleEffectSource);
					ShowObject (hitObject, false, false, true);
					snd = true;
				}
			}
		}
		
		return snd;
	}
	
	/// <summary>
	/// Queued items and objects without an EyeSpyCollectableItem are rejected.
	/// </summary>
	protected bool AllowedToPickObject (Transform hitObject)
	{
		bool result = false;
		EyeSpyCollectableItem item = hitObject.GetComponent<EyeSpyCollectableItem> ();
		if (item != null)
		{
			if (System.Array.IndexOf (collectableItemsOnPanel, item) != -1)
			{
				result = true;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Finishing requires puzzleObject to be solved and hidden, every pair to be matched, and every
	/// regularObject to be hidden.
	/// </summary>
	protected virtual void checkEyeSpyFinished ()
	{
		bool finish = true;
		
		// check all visible items
		if (visibleItems [puzzleObject] || !puzzleSolved)
		{
			finish = false;
		}
		
		for (int i = 0; i < pairs.Length; i++)
		{
			Pair pair = pairs [i];
			if (!pair.matched)
			{
				finish = false;
				break;
			}
		}
		
		for (int i = 0; i < regularObjects.Length; i++)
		{
			if (visibleItems [regularObjects [i]])
			{
				finish = false;
				break;
			}
		}
		
		if (finish == true)
		{
			// finish
			// hide skip button if it is obvious eye spy minigame is finished
			if (SkipButton.Instance != null)
			{
				SkipButton.Instance.Unarm ();
			}
			ISpyEndSequense ();
		}
	}
	
	protected void OnPuzzleSolved ()
	{
		// sendPos is false, so the panel refreshes at once with no fly-to-panel effect.
		TryChangeCollectableItemState (puzzleObject, Interface.ISpyObjectState.Reachable, false);
		if (puzzleSolvedEffect != null)
		{
			puzzleSolvedEffect.Clear ();
			puzzleSolvedEffect.time = 0;
			puzzleSolvedEffect.Play ();
		}
	}
	
	protected Pair getPairByPrimaryObject (Transform hitObject)
	{
		Pair result = null;
		int pairsLength = pairs.Length;
		for (int i = 0; i < pairsLength; i++)
		{
			Pair t = pairs [i];
			if (t.primaryObject == hitObject)
			{
				result = t;
				break;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Keeps visibleItems in step with the base visual, because matching, skipping and finishing
	/// all read it. The particle burst plays only on an animated or forced hide, and only from a
	/// first child named "particle". The finish check runs only on a hide.
	/// </summary>
	internal void ShowObject (Transform obj, bool show = true, bool instant = false, bool save = true, bool checkFinished = true, bool forceParticles = false)
	{
		base.ShowObject (obj, show, instant);
		visibleItems [obj] = show;
		
		if (!instant || forceParticles)
		{
			if (!show && obj.childCount > 0)
			{
				Transform t = obj.GetChild (0);
				if (t && t.name == "particle")
				{
					ParticleSystem ps = t.GetComponent<ParticleSystem> ();
					ps.Clear ();
					ps.time = 0f;
					ps.Play ();
				}
			}
		}
		
		if (save)
		{
			SaveGame ();
		}
		
		if (!show)
		{
			// hide skip button if it is obvious eye spy minigame is finished
			if (checkFinished)
			{
				checkEyeSpyFinished ();
			}
		}
	}
	
	/// <summary>
	/// With sendPos, the panel refresh waits for the Interface to call OnISpyPanelParticlesEmitted.
	/// Without it, the refresh happens immediately.
	/// </summary>
	internal void TryChangeCollectableItemState (Transform eyeSpyObject, Interface.ISpyObjectState eyeSpyObjectState, bool sendPos = true, Transform overrideParticleEffectSource = null)
	{
		EyeSpyCollectableItem item = eyeSpyObject.GetComponent<EyeSpyCollectableItem> ();
		if (item != null)
		{
			item.state = eyeSpyObjectState;
			if (sendPos)
			{
				if (overrideParticleEffectSource == null)
				{
					overrideParticleEffectSource = eyeSpyObject;
				}
				Interface.InvokeEmitISpyParticleEffect (item.nameStringID, master.cam.WorldToScreenPoint (overrideParticleEffectSource.position), OnISpyPanelParticlesEmitted);
				AudioManager.InvokePlay (GameConfig.Instance.iSpyPickupSound);
			}
			else
			{
				RefreshCollectableItemsPanel ();
			}
		}
	}
	
	private void OnISpyPanelParticlesEmitted ()
	{
		RefreshCollectableItemsPanel ();
	}
	
	public override bool SkipPuzzle ()
	{
		if (!canSkip)
		{
			return false;
		}
		
		// Emptying the panel and queue first stops any item from being picked or refilling a slot
		// during the fade.
		System.Array.Clear (collectableItemsOnPanel, 0, collectableItemsOnPanel.Length);
		System.Array.Clear (collectableItemsOnPanelQueue, 0, collectableItemsOnPanelQueue.Length);
		RefreshCollectableItemsPanel ();
		
		if (GameConfig.Instance.iSpyFastSkip)
		{
			AfterEyeSpySkipped ();
			return true;
		}
		
		// lock input
		master.gameSceneLock.IsLocked = true;
		
		SequenceParms mSequenceParms = new SequenceParms ();
		mSequenceParms.AutoKill (true);
		mSequenceParms.OnComplete (AfterEyeSpySkipped);
		Sequence mSequence = new Sequence (mSequenceParms);
		int counter = 0;
		float fadeInterval = GameConfig.Instance.iSpySkipFadeInterval;
		
		// run through all items
		// anything shown -> hide
		for (int i = 0; i < regularObjects.Length; i++)
		{
			Transform t = regularObjects [i];
			if (t.renderer != null && visibleItems [t])
			{
				// The nth scheduled change fires at n*fadeInterval. Example: an interval of 0.2
				// with 3 visible regulars fires at 0.2, 0.4 and 0.6.
				counter++;
				mSequence.InsertCallback (counter * fadeInterval, HideObjectOnSkipCallback, t);
			}
		}
		
		// all hideObjects -> hide
		for (int i = 0; i < pairs.Length; i++)
		{
			Pair pair = pairs [i];
			// A pair's hides and shows both count from the same start, so they fire side by side.
			// A replaced primary follows after the shows.
			int tempCounter = counter;
			
			for (int j = 0; j < pair.hideObjects.Length; j++)
			{
				Transform t = pair.hideObjects [j];
				if (t.renderer != null && visibleItems [t])
				{
					counter++;
					mSequence.InsertCallback (counter * fadeInterval, HideObjectOnSkipCallback, t);
				}
			}
			
			// all showObjects -> show if hidden
			counter = tempCounter;
			for (int j = 0; j < pair.showObjects.Length; j++)
			{
				Transform t = pair.showObjects [j];
				// Objects also in regularObjects are skipped here, because the first loop owns
				// them.
				if (t.renderer != null && !visibleItems [t] && System.Array.IndexOf (regularObjects, t) == -1)
				{
					counter++;
					mSequence.InsertCallback (counter * fadeInterval, ShowObjectOnSkipCallback, t);
				}
			}
			
			// replacePrimaryWith -> show/hide
			if (pair.replacePrimaryWith != null)
			{
				if (pair.primaryObject.renderer != null && visibleItems [pair.primaryObject])
				{
					counter++;
					mSequence.InsertCallback (counter * fadeInterval, HideObjectOnSkipCallback, pair.primaryObject);
				}
			}
		}
		
		// bc of play delay
		mSequence.AppendInterval (counter * fadeInterval + 0.5f);
		
		mSequence.Play ();
		return true;
	}
	
	private void HideObjectOnSkipCallback (TweenEvent p_callbackData)
	{
		Transform response = (Transform)p_callbackData.parms [0];
		// Skip changes are not saved individually, and the finish is left to AfterEyeSpySkipped.
		ShowObject (response, false, false, false, false);
		TryChangeCollectableItemState (response, Interface.ISpyObjectState.Collected);
	}
	
	private void ShowObjectOnSkipCallback (TweenEvent p_callbackData)
	{
		ShowObject ((Transform)p_callbackData.parms [0], true, false, false, true);
	}
	
	private void AfterEyeSpySkipped ()
	{
		master.gameSceneLock.IsLocked = false;
		ISpyEndSequense ();
	}
	
	/// <summary>
	/// Without an Interface instance the game closes at once. Otherwise input is locked and the
	/// close waits in two phases.
	/// </summary>
	private void ISpyEndSequense ()
	{
		if (Interface.Instance == null)
		{
			DisableISpyPanel ();
			PuzzleAttemptStateChange ();
			PuzzleAttemptClose ();
		}
		else
		{
			master.gameSceneLock.IsLocked = true;
			StartCoroutine (ISpyEndSequense_phase1 ());
		}
	}
	
	private System.Collections.IEnumerator ISpyEndSequense_phase1 ()
	{
		// Waits for the panel string animations to end, then for the configured delay, before
		// disabling the panel.
		while (Interface.Instance.GetActiveStringAnimations() > 0)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds (GameConfig.Instance.iSpyAfterSkipWaitDelay);
		
		DisableISpyPanel ();
		PuzzleAttemptStateChange ();
		
		StartCoroutine (ISpyEndSequense_phase2());
	}
	
	private System.Collections.IEnumerator ISpyEndSequense_phase2 ()
	{
		// The close waits until the "Interface" node is unlocked.
		while (interfaceLockNode.IsLocked)
		{
			yield return null;
		}
		
		PuzzleAttemptClose ();
	}
}
