/*
 * Runs a three-button code puzzle on a skull within the shared hidden-object scene. Buttons 2 and
 * 3 are hidden until their loose pieces are found and dragged onto their drop zones. Each button
 * press appends its digit to symbolsQueue, and after the push delay one diamond lights per symbol.
 * At six symbols the queue is compared with the solution: a match solves the puzzle and opens the
 * cap, while a miss locks the scene and clears everything after a second. Progress, including the
 * partial queue, is saved after each press.
 */
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using static Interface;

using UnityEngine;

/// <summary>
/// Delayed steps are scheduled with Unity's Invoke by method name, so renaming OnButtonPushed,
/// DeactivateDiamonds or PuzzleSolved stops them from running without any compile error.
/// </summary>
public class EyeSpySkull : EyeSpyBase
{
	public SoundID putPieceInChestSound;
	public SoundID puzzleActionSound;
	public SoundID puzzleSolvedSound;
	public SkullDiamond[] skullDiamonds;
	public Animation puzzleSolvedAnimation;
	public Transform minigameButton1;
	public Transform minigameButton2;
	public Transform minigameButton3;

	public Transform minigameButton1Push;
	public Transform minigameButton2Push;
	public Transform minigameButton3Push;

	public Transform minigameButton2ToFind;
	public Transform minigameButton3ToFind;

	public Transform minigameButton2DropZone;
	public Transform minigameButton3DropZone;
	/// <summary>
	/// Seconds between a press and its diamond update and solution check; the scene lock is held
	/// for this time.
	/// </summary>
	public float buttonPushDuration = 0.3f;

	/// <summary>
	/// Recorded on every grab of a findable piece; it is never reset, so a return always targets
	/// the most recent grab.
	/// </summary>
	private Vector3 originalDraggableButtonPosition;

	// saving
	private SaveData saveData;
	private CustomDataManager<SaveData> saveDataManager;
	/// <summary>
	/// Digits of the presses so far, for example "21" after pressing button 2 and then button 1.
	/// </summary>
	private string symbolsQueue = string.Empty;

	//method variables
	private TweenParms returnItemTweenParams;

	#region Methods================
	protected override void Awake()
	{
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
		// Only the findable pieces and buttons 2 and 3 are registered; SaveGame reads the buttons'
		// flags as "found".
		visibleItems.Add(minigameButton2ToFind.transform, minigameButton2ToFind.renderer.enabled);
		visibleItems.Add(minigameButton3ToFind.transform, minigameButton3ToFind.renderer.enabled);

		visibleItems.Add(minigameButton2.transform, minigameButton2.renderer.enabled);
		visibleItems.Add(minigameButton3.transform, minigameButton3.renderer.enabled);
	}

	public override bool PuzzleInit(int state)
	{
		EnableISpyPanel();

		saveData = saveDataManager.LoadData();
		if (saveData != null)
		{
			ShowObject(minigameButton2, saveData.button2Found, true, false, true, false);
			ShowObject(minigameButton2ToFind, !saveData.button2Found, true, false, true, false);
			ShowObject(minigameButton2DropZone, !saveData.button2Found, true, false, true, false);

			ShowObject(minigameButton3, saveData.button3Found, true, false, true, false);
			ShowObject(minigameButton3ToFind, !saveData.button3Found, true, false, true, false);
			ShowObject(minigameButton3DropZone, !saveData.button3Found, true, false, true, false);
			// Restoring the partial queue relights the matching number of diamonds.
			symbolsQueue = saveData.symbolsQueue;
			UpdateSkullDiamondsState();
			puzzleSolved = saveData.puzzleSolved;
			if (puzzleSolved)
			{
				HideDiamonds();
				// Setting normalizedTime to 1 before playing jumps the cap-open animation to its
				// end pose, instead of replaying it on load.
				puzzleSolvedAnimation["05_04_01_CapOpen"].normalizedTime = 1f;
				puzzleSolvedAnimation.Play();
			}

			for (int i = 0; i < showHideObjects.Count; i++)
			{
				ShowObject(showHideObjects[i], saveData.renderedObjects[i], true, false, true, false);
			}

			for (int i = 0; i < collectableItems.Length; i++)
			{
				collectableItems[i].state = (ISpyObjectState)saveData.collectableItemsStates[i];
			}

			for (int i = 0; i < pairs.Length; i++)
			{
				pairs[i].matched = saveData.pairsMatchState[i];
			}
		}
		else
		{
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);

			puzzleSolved = false;
			ShowObject(minigameButton2, false, true, false, true, false);
			// With no save, buttons 2 and 3 start hidden, and their loose pieces and drop zones
			// start visible.
			ShowObject(minigameButton2ToFind, true, true, false, true, false);
			ShowObject(minigameButton2DropZone, true, true, false, true, false);

			ShowObject(minigameButton3, false, true, false, true, false);
			ShowObject(minigameButton3ToFind, true, true, false, true, false);
			ShowObject(minigameButton3DropZone, true, true, false, true, false);
			for (int i = 0; i < pairs.Length; i++)
			{
				Pair p = pairs[i];
				for (int j = 0; j < p.showObjects.Length; j++)
				{
					ShowObject(p.showObjects[j], false, true, false, true, false);
				}
				if (p.replacePrimaryWith != null)
				{
					ShowObject(p.replacePrimaryWith, false, true, false, true, false);
				}
			}

			SaveGame(true);
		}

		AddCollectableItemsToPanel();

		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.GrabInput(this);
		}

		return true;
	}

	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool isHit = false;
		if (hitObject == minigameButton1)
		{
			// The digit is appended at once, but the diamonds and the solution check wait for
			// OnButtonPushed.
			symbolsQueue += "1";
			AnimateButtonPush(this.minigameButton1);
			isHit = true;
		}
		else if (hitObject == minigameButton2)
		{
			symbolsQueue += "2";
			AnimateButtonPush(this.minigameButton2);
			isHit = true;
		}
		else if (hitObject == minigameButton3)
		{
			symbolsQueue += "3";
			AnimateButtonPush(this.minigameButton3);
			isHit = true;
		}
		else
		{
			isHit = isCommonSingleHitObject(hitObject);
		}

		return isHit;
	}

	private void UpdateSkullDiamondsState()
	{
		for (int i = 0; i < skullDiamonds.Length; i++)
		{
			// Diamond i is lit only while i is below the queue length. For example, "21" with six
			// diamonds lights the first two. The setter is only called on a change, because each
			// set replays a fade clip.
			if (i < symbolsQueue.Length)
			{
				if (!skullDiamonds[i].Activated)
				{
					skullDiamonds[i].Activated = true;
				}
			}
			else
			{
				if (skullDiamonds[i].Activated)
				{
					skullDiamonds[i].Activated = false;
				}
			}
		}
	}

	private void AnimateButtonPush(Transform minigameButton)
	{
		AudioManager.InvokePlay(puzzleActionSound);
		// Each push raises the lock counter, and the matching OnButtonPushed lowers it after
		// buttonPushDuration, so overlapping pushes stay balanced.
		master.gameSceneLock.IncrLockCounter();
		Invoke("OnButtonPushed", this.buttonPushDuration);
		minigameButton.animation.Play();
	}

	private void OnButtonPushed()
	{
		master.gameSceneLock.DecrLockCounter();
		UpdateSkullDiamondsState();
		// Runs after the diamonds update, so the sixth diamond lights before a wrong code clears
		// them.
		CheckPuzzleSolved();
	}

	private void HideDiamonds()
	{
		for (int i = 0; i < skullDiamonds.Length; i++)
		{
			ShowObject(skullDiamonds[i].transform, false, true, false, true, false);
		}
	}

	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition)
	{
		if (hitObject == minigameButton2ToFind || hitObject == minigameButton3ToFind)
		{
			// Both findable pieces share one stored home position.
			originalDraggableButtonPosition = hitObject.position;
			Vector3 objectPosition = InputHelper.ObjectConversionInfo.Construct(master.cam, hitObject).GetPosition(mousePosition) +
				(hitObject.position - master.cam.transform.position) * topZMult;
			InputHelper.ActionInfo res = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, hitObject.gameObject, true);
			res.useCustomConvertionInfo = true;
			InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, objectPosition));

			return res;
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray)
	{
		if (draggableObject == minigameButton2ToFind.gameObject)
		{
			// A piece dropped on its zone becomes the working button, and the piece and the zone
			// are hidden; otherwise the piece is tweened back. Either way the drag ends with Hit.
			if (TransformsOverlap(draggableObject.transform, minigameButton2DropZone))
			{
				AudioManager.InvokePlay(putPieceInChestSound);
				ShowObject(minigameButton2, true, false, true, true, false);
				ShowObject(minigameButton2ToFind, false, false, true, true, false);
				ShowObject(minigameButton2DropZone, false, false, true, true, false);
			}
			else
			{
				ReturnDraggablePuzzleItem(minigameButton2ToFind);
			}
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
		}
		if (draggableObject == minigameButton3ToFind.gameObject)
		{
			if (TransformsOverlap(draggableObject.transform, minigameButton3DropZone))
			{
				AudioManager.InvokePlay(putPieceInChestSound);
				ShowObject(minigameButton3, true, false, true, true, false);
				ShowObject(minigameButton3ToFind, false, false, true, true, false);
				ShowObject(minigameButton3DropZone, false, false, true, true, false);
			}
			else
			{
				ReturnDraggablePuzzleItem(minigameButton3ToFind);
			}
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	/// <summary>
	/// Tests only the screen-space overlap of the two colliders' bounds, with no visibility check.
	/// </summary>
	private bool TransformsOverlap(Transform primaryObject, Transform secondaryObject)
	{
		bool res = false;
		Bounds primaryBounds = primaryObject.collider.bounds;
		Bounds secondaryBounds = secondaryObject.collider.bounds;
		Rect rectPrimaryObjectViewport = ToScreenSpace(primaryBounds, master.cam);
		Rect rectSecondaryObjectViewport = ToScreenSpace(secondaryBounds, master.cam);
		if (RectsOverlap(rectPrimaryObjectViewport, rectSecondaryObjectViewport))
		{
			res = true;
		}

		return res;
	}

	private void ReturnDraggablePuzzleItem(Transform item)
	{
		if (visibleItems[item] && originalDraggableButtonPosition != Vector3.zero)
		{
			// The scene is locked for the 0.3 s return tween and unlocked in the callback.
			master.gameSceneLock.IsLocked = true;
			if (returnItemTweenParams == null)
			{
				returnItemTweenParams = new TweenParms();
				returnItemTweenParams.AutoKill(true);
			}
			HOTween.To(item, 0.3f, returnItemTweenParams.NewProp("position", new PlugVector3(originalDraggableButtonPosition)).OnComplete(OnReturnDraggablePuzzleItemCompleteCallback));
		}
	}

	private void OnReturnDraggablePuzzleItemCompleteCallback()
	{
		master.gameSceneLock.IsLocked = false;
	}

	private void CheckPuzzleSolved()
	{
		if (!puzzleSolved)
		{
			// The partial queue is saved, uncommitted, after every press until the puzzle is
			// solved.
			SaveGame();
			// The queue is only judged at exactly six symbols.
			if (symbolsQueue.Length == 6)
			{
				// The solving order is button 2, 1, 1, 2, 3, 1.
				if (symbolsQueue == "211231")
				{
					puzzleSolved = true;
					ShowObject(puzzleObject, puzzleSolved, true, false, true, false);
					OnPuzzleSolved();
					// Clears the queue and the diamonds right away; the commit below therefore
					// stores an empty queue together with the solved flag.
					DeactivateDiamonds();
					//wait 0.5 seconds before proceeding to the puzzle solved state
					Invoke("PuzzleSolved", 0.5f);
					AudioManager.InvokePlay(puzzleSolvedSound);
					SaveGame(true);
				}
				else
				{
					// A wrong code keeps the scene locked for one second, then DeactivateDiamonds
					// clears the queue and unlocks.
					master.gameSceneLock.IsLocked = true;
					this.Invoke("DeactivateDiamonds", 1.0f);
				}
			}
		}
	}

	private void DeactivateDiamonds()
	{
		for (int i = 0; i < this.skullDiamonds.Length; i++)
		{
			this.skullDiamonds[i].Activated = false;
		}
		this.symbolsQueue = string.Empty; //empty symbols queue
		// The emptied queue is saved without committing.
		SaveGame();
		master.gameSceneLock.IsLocked = false;
	}

	/// <summary>
	/// Called 0.5 s after solving; plays the cap-open animation and hides the diamonds.
	/// </summary>
	private void PuzzleSolved()
	{
		this.puzzleSolvedAnimation.Play();
		this.HideDiamonds();
	}

	protected override void SaveGame(bool commit = false)
	{
		// The found flags mirror the visibility of buttons 2 and 3.
		saveData.button2Found = visibleItems[minigameButton2];
		saveData.button3Found = visibleItems[minigameButton3];

		saveData.symbolsQueue = symbolsQueue;

		saveData.puzzleSolved = puzzleSolved;

		// An array is rebuilt when it is missing or its length differs from the scene's current
		// count.
		if (saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count)
		{
			saveData.renderedObjects = new bool[showHideObjects.Count];
		}
		for (int i = 0; i < showHideObjects.Count; i++)
		{
			saveData.renderedObjects[i] = visibleItems[showHideObjects[i]];
		}

		if (saveData.collectableItemsStates == null || saveData.collectableItemsStates.Length != collectableItems.Length)
		{
			saveData.collectableItemsStates = new int[collectableItems.Length];
		}
		for (int i = 0; i < collectableItems.Length; i++)
		{
			saveData.collectableItemsStates[i] = (int)collectableItems[i].state;
		}

		if (saveData.pairsMatchState == null || saveData.pairsMatchState.Length != pairs.Length)
		{
			saveData.pairsMatchState = new bool[pairs.Length];
		}
		for (int i = 0; i < pairs.Length; i++)
		{
			saveData.pairsMatchState[i] = pairs[i].matched;
		}

		if (commit)
		{
			saveDataManager.CommitData();
		}
	}

	#endregion

	#region Save_Data_Class_Extension
	/// <summary>
	/// Persisted progress: found buttons, the partial code, the solved flag, and the shared
	/// hidden-object state arrays.
	/// </summary>
	class SaveData
	{
		public bool button2Found;
		public bool button3Found;
		public bool puzzleSolved;
		public string symbolsQueue;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}
	#endregion
}
