/*
 * Runs a drag-the-brush painting minigame on top of the shared hidden-object scene. The player
 * dips the brush into a paint pot to load that pot's color, then drops it on the knight to reveal
 * that color's overlay. When all five overlays are visible, the minigame pieces are hidden and the
 * puzzle object is shown. Awake must register every piece in visibleItems before PuzzleInit runs,
 * because overlap tests, the solved check and SaveGame all read visibility from there. Progress is
 * copied into saveData after each paint and committed on init and on solve.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

using static Interface;

/// <summary>
/// SOUND : PAINT Knight
/// </summary>
public class EyeSpyKnight : EyeSpyBase
{
	public SoundID brusIntoInkSound;
	public SoundID paintSound;
	public Color32 tintRed;
	public Color32 tintBlue;
	public Color32 tintPink;
	public Color32 tintGreen;
	public Color32 tintYellow;
	public Transform minigameBase;
	public BrushKnight minigameBrush;
	public Transform minigameRed;
	public Transform minigameBlue;
	public Transform minigamePink;
	public Transform minigameGreen;
	public Transform minigameYellow;
	/// <summary>
	/// Paint pots; dropping the brush on a visible one loads its KnightPaint color onto the brush.
	/// </summary>
	public KnightPaint[] mingamePaints;

	#region save_data
	/// <summary>
	/// Persisted progress: which overlays are shown, the brush color, the solved flag, and the
	/// shared hidden-object state arrays.
	/// </summary>
	private class SaveData
	{
		public KnightColor currentBrushColor;
		public bool redColored;
		public bool blueColored;
		public bool pinkColored;
		public bool greenColored;
		public bool yellowColored;
		public bool puzzleSolved;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}
	private SaveData saveData;
	private CustomDataManager<SaveData> saveDataManager;
	#endregion

	/// <summary>
	/// Brush home position captured on grab; Vector3.zero doubles as "nothing recorded".
	/// </summary>
	private Vector3 puzzleItemOriginalPosition;
	private TweenParms tweenParams;
	/// <summary>
	/// True from the first drag of the brush until its return tween finishes; it decides whether
	/// the depth offset is applied on grab.
	/// </summary>
	private bool brushTaken;

	protected override void Awake()
	{
		base.Awake();

		// Visibility flags are registered here, once, before any save is loaded.
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

		// The brush registers its own visibility by bushRenderer rather than by
		// transform.renderer.
		visibleItems.Add(minigameBrush.transform, minigameBrush.bushRenderer.enabled);
		visibleItems.Add(minigameBase, minigameBase.renderer.enabled);
		visibleItems.Add(minigameRed, minigameRed.renderer.enabled);
		visibleItems.Add(minigameBlue, minigameBlue.renderer.enabled);
		visibleItems.Add(minigamePink, minigamePink.renderer.enabled);
		visibleItems.Add(minigameGreen, minigameGreen.renderer.enabled);
		visibleItems.Add(minigameYellow, minigameYellow.renderer.enabled);
		for (int i = 0; i < mingamePaints.Length; i++)
		{
			visibleItems.Add(mingamePaints[i].transform, mingamePaints[i].renderer.enabled);
		}

		brushTaken = false;
	}

	public override bool PuzzleInit(int state)
	{
		EnableISpyPanel();

		// check save progress
		saveData = saveDataManager.LoadData();
		// Saved arrays are read using the current counts of showHideObjects, collectableItems and
		// pairs, so a save must hold at least that many entries.
		if (saveData != null)
		{
			ShowObject(minigameRed, saveData.redColored, true, false, true, false);
			ShowObject(minigameBlue, saveData.blueColored, true, false, true, false);
			ShowObject(minigameGreen, saveData.greenColored, true, false, true, false);
			ShowObject(minigamePink, saveData.pinkColored, true, false, true, false);
			ShowObject(minigameYellow, saveData.yellowColored, true, false, true, false);

			minigameBrush.SetColor(saveData.currentBrushColor);

			puzzleSolved = saveData.puzzleSolved;
			// A solved save hides the knight base and the brush, so they can no longer be used.
			ShowObject(minigameBase, !puzzleSolved, true, false, true, false);
			ShowObject(minigameBrush.transform, !puzzleSolved, true, false, true, false);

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
			// With no save, every color overlay and pair reveal starts hidden, and this blank
			// state is committed at once.
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);

			puzzleSolved = false;
			ShowObject(minigameRed, false, true, false, true, false);
			ShowObject(minigameBlue, false, true, false, true, false);
			ShowObject(minigameGreen, false, true, false, true, false);
			ShowObject(minigamePink, false, true, false, true, false);
			ShowObject(minigameYellow, false, true, false, true, false);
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

		// Input is only grabbed when an InputHelper instance exists; with none, the puzzle
		// initialises but gets no drags.
		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.GrabInput(this);
		}

		return true;
	}

	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool isHit = false;

		// Passes the object's child named "particle" along with it to the shared single-hit
		// handling.
		isHit = isCommonSingleHitObject(hitObject, hitObject.FindChild("particle"));

		return isHit;
	}

	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition)
	{
		// Only the brush can be dragged here; anything else is skipped.
		if (hitObject == minigameBrush.transform)
		{
			// The home position is only captured when none is recorded, so a brush that is
			// re-grabbed before its return finishes keeps its first home.
			if (puzzleItemOriginalPosition == Vector3.zero)
			{
				puzzleItemOriginalPosition = hitObject.position;
			}
			DraggableItemRotation drt = hitObject.GetComponent<DraggableItemRotation>();
			if (drt)
			{
				drt.StartRotation();
			}
			// On the first grab the drag point is pushed along the camera-to-brush line by
			// topZMult, and later grabs add nothing. For example, with the brush 10 units ahead of
			// the camera and a topZMult of 0.1, the point moves 1 unit.
			Vector3 objectPosition = InputHelper.ObjectConversionInfo.Construct(master.cam, hitObject).GetPosition(mousePosition) +
				(hitObject.position - master.cam.transform.position) * (brushTaken ? 0 : topZMult);
			InputHelper.ActionInfo res = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, hitObject.gameObject, true);
			res.useCustomConvertionInfo = true;
			InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, objectPosition));
			brushTaken = true;

			return res;
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray)
	{
		if (draggableObject == minigameBrush.gameObject)
		{
			bool overlapsAny = false;

			// The knight base is tested first; the paint pots are only tested when the brush is
			// not over the base.
			if (BrushOverlapsWith(minigameBase))
			{
				AudioManager.InvokePlay(paintSound);
				overlapsAny = true;
				// Returning Drag keeps the brush in the player's hand while the knight is still
				// unsolved; once solved, the code falls through to Hit.
				if (!ApplyBrushToKnight())
				{
					return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, draggableObject, true);
				}
			}
			else for (int i = 0; i < mingamePaints.Length; i++)
			{
				if (BrushOverlapsWith(mingamePaints[i].transform))
				{
					AudioManager.InvokePlay(brusIntoInkSound);
					minigameBrush.SetColor(mingamePaints[i].color);
					overlapsAny = true;
					// Loading a color also keeps the brush held, so the player can go straight to
					// the knight.
					return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, draggableObject, true);
				}
			}
			// Only a drop over nothing sends the brush back home.
			if (!overlapsAny)
			{
				ReturnDraggablePuzzleItem(minigameBrush.transform);
			}
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	private bool BrushOverlapsWith(Transform testObject)
	{
		bool res = false;
		// The brush is measured by its dedicated painting collider, not its whole body.
		Bounds brushViewportBounds = minigameBrush.painitngCollider.bounds;
		Bounds testBounds = testObject.collider.bounds;
		Rect brushRectViewport = ToScreenSpace(brushViewportBounds, master.cam);
		Rect testRectViewport = ToScreenSpace(testBounds, master.cam);
		// Both rects must overlap and both objects must currently be visible, so hidden pots or a
		// hidden base never count.
		if (RectsOverlap(brushRectViewport, testRectViewport) &&
			visibleItems[minigameBrush.transform] && visibleItems[testObject])
		{
			res = true;
		}

		return res;
	}

	private bool ApplyBrushToKnight()
	{
		// A brush holding KnightColor.Full matches no case, so nothing is revealed, but the solved
		// check still runs and saves.
		switch (minigameBrush.currentColor)
		{
			case KnightColor.Blue:
				ShowObject(minigameBlue, true, false, true, true, false);
				break;
			case KnightColor.Green:
				ShowObject(minigameGreen, true, false, true, true, false);
				break;
			case KnightColor.Pink:
				ShowObject(minigamePink, true, false, true, true, false);
				break;
			case KnightColor.Red:
				ShowObject(minigameRed, true, false, true, true, false);
				break;
			case KnightColor.Yellow:
				ShowObject(minigameYellow, true, false, true, true, false);
				break;
		}
		return CheckPuzzleSolved();
	}

	private void ReturnDraggablePuzzleItem(Transform item)
	{
		// Skips the return when the item is hidden or no home position was recorded.
		if (visibleItems[item] && puzzleItemOriginalPosition != Vector3.zero)
		{
			DraggableItemRotation drt = item.GetComponent<DraggableItemRotation>();
			if (drt)
			{
				drt.ReverseRotation();
			}
			// The scene stays locked for the 0.3 s tween and is unlocked in the completion
			// callback.
			master.gameSceneLock.IsLocked = true;
			if (tweenParams == null)
			{
				// The tween parameters are built once with auto-kill and reused for each return
				// through NewProp.
				tweenParams = new TweenParms();
				tweenParams.AutoKill(true);
			}
			HOTween.To(item, 0.3f, tweenParams.NewProp("position", new PlugVector3(puzzleItemOriginalPosition)).OnComplete(OnReturnDraggablePuzzleItemCompleteCallback));
			// Clearing the home position lets the next grab record it again.
			puzzleItemOriginalPosition = Vector3.zero;
		}
	}

	private void OnReturnDraggablePuzzleItemCompleteCallback()
	{
		brushTaken = false;
		master.gameSceneLock.IsLocked = false;
	}

	private bool CheckPuzzleSolved()
	{
		// Each paint saves progress without committing; once solved, this returns true without
		// saving again.
		if (!puzzleSolved)
		{
			SaveGame();
			if (visibleItems[minigameRed] && visibleItems[minigameBlue] && visibleItems[minigameGreen] && visibleItems[minigamePink] && visibleItems[minigameYellow])
			{
				// The brush renderer is switched off here directly, and the brush is tweened home
				// if it is still held, before ShowObject hides it.
				minigameBrush.bushRenderer.enabled = false;
				if (brushTaken)
				{
					ReturnDraggablePuzzleItem(minigameBrush.transform);
				}
				puzzleSolved = true;
				ShowObject(puzzleObject, true, true, false, true, false);
				ShowObject(minigameBrush.transform, false, true, false, true, false);
				ShowObject(minigameRed, false, true, false, true, false);
				ShowObject(minigameBlue, false, true, false, true, false);
				ShowObject(minigameGreen, false, true, false, true, false);
				ShowObject(minigamePink, false, true, false, true, false);
				ShowObject(minigameYellow, false, true, false, true, false);
				ShowObject(minigameBase, false, true, false, true, false);
				OnPuzzleSolved();
				// The solved state is committed right after OnPuzzleSolved.
				SaveGame(true);
				return true;
			}
			return false;
		}
		return true;
	}

	protected override void SaveGame(bool commit = false)
	{
		// Overlay flags come from visibleItems, so ShowObject calls made before this are what get
		// saved; saveData must already be assigned by PuzzleInit.
		saveData.redColored = visibleItems[minigameRed];
		saveData.blueColored = visibleItems[minigameBlue];
		saveData.greenColored = visibleItems[minigameGreen];
		saveData.pinkColored = visibleItems[minigamePink];
		saveData.yellowColored = visibleItems[minigameYellow];

		saveData.currentBrushColor = minigameBrush.currentColor;

		saveData.puzzleSolved = puzzleSolved;

		// An array is reallocated when it is missing or its length no longer matches the scene's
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

		// Without commit, values are only copied into saveData.
		if (commit)
		{
			saveDataManager.CommitData();
		}
	}
}
