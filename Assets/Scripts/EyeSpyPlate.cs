/*
 * Runs a drag-and-drop puzzle next to the shared collectable and pair logic of EyeSpyBase. Each
 * PlateItem pairs a draggable transform with a transform revealed once it is dropped on
 * puzzleBase. PuzzleInit restores which items were found from saved data, or starts with all items
 * to find shown. Dragging sets up screen conversion for the item. Dropping it onto puzzleBase
 * swaps it for its found counterpart; otherwise it is tweened back. When every found item is
 * visible, the puzzle is marked solved and committed.
 */
using System;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using CodeStage.Tools.Extensions;


public class EyeSpyPlate: EyeSpyBase
{
	/// <summary>
	/// puzzleItemsFound[i] mirrors whether puzzleItems[i].foundItem is visible.
	/// </summary>
	private class SaveData
	{
		public bool[] puzzleItemsFound;
		public bool puzzleSolved;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}

	/// <summary>
	/// Gets or sets the plate drop sound id.
	/// </summary>
	public SoundID plateDropSound;
	/// <summary>
	/// Gets or sets the plate done sound id.
	/// </summary>
	public SoundID plateDoneSound;

	/// <summary>
	/// Gets or sets the puzzle items.
	/// </summary>
	public PlateItem[] puzzleItems;
	/// <summary>
	/// Gets or sets the puzzle base transform.
	/// </summary>
	public Transform puzzleBase;

	/// <summary>
	/// Position of the last dragged item at drag start. ReturnDraggablePuzzleItem tweens back to
	/// it.
	/// </summary>
	Vector3 puzzleItemOriginalPosition;
	/// <summary>
	/// Created on first return and reused afterwards. Each return adds a new position property and
	/// completion callback.
	/// </summary>
	TweenParms tweenParams;

	#region private

	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;

	#endregion

	protected override void Awake()
	{
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(this.unitName, master);
		for (int i = 0; i < puzzleItems.Length; i++)
		{
			// Registers the puzzle transforms with their current renderer state. SaveGame, the
			// drop test and CheckPuzzleSolved all look them up in visibleItems. The ContainsKey
			// checks skip transforms that are already registered.
			if (!visibleItems.ContainsKey(puzzleItems[i].foundItem))
				visibleItems.Add(puzzleItems[i].foundItem, puzzleItems[i].foundItem.renderer.enabled);
			if (!visibleItems.ContainsKey(puzzleItems[i].itemToFind))
				visibleItems.Add(puzzleItems[i].itemToFind, puzzleItems[i].itemToFind.renderer.enabled);
		}
		visibleItems.Add(puzzleBase, puzzleBase.renderer.enabled);
	}

	public override bool PuzzleInit(int state = 0)
	{
		EnableISpyPanel();
		
		saveData = saveDataManager.LoadData();
		if (saveData != null)
		{
			puzzleSolved = saveData.puzzleSolved;
			if (puzzleSolved)
			{
				UpdatePuzzleState();
			}
			else
			{
				// For an unsolved saved game, each item is shown either as found or as still to
				// find, never both.
				for (int i = 0; i < saveData.puzzleItemsFound.Length; i++)
				{
					ShowObject(puzzleItems[i].foundItem, saveData.puzzleItemsFound[i], true, false);
					ShowObject(puzzleItems[i].itemToFind, !saveData.puzzleItemsFound[i], true, false);
				}
			}
			for (int i = 0; i < showHideObjects.Count; i++)
			{
				ShowObject(showHideObjects[i], saveData.renderedObjects[i], true, false); // just pass instantly w/o arguments recheck
			}
			for (int i = 0; i < collectableItems.Length; i++)
			{
				collectableItems[i].state = (Interface.ISpyObjectState)saveData.collectableItemsStates[i];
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
			// New game: every found version is hidden and every item to find is shown.
			for (int i = 0; i < puzzleItems.Length; i++)
			{
				ShowObject(puzzleItems[i].foundItem, false);
				ShowObject(puzzleItems[i].itemToFind);
			}
			for (int i = 0; i < pairs.Length; i++)
			{
				var pair = pairs[i];
				for (int j = 0; j < pair.showObjects.Length; j++)
				{
					// forcing user to find both items
					ShowObject(pair.showObjects[j], false);
				}
				if (pair.replacePrimaryWith != null)
				{
					ShowObject(pair.replacePrimaryWith, false);
				}
			}
			// Hides puzzleObject before the first save, since puzzleSolved is still false.
			UpdatePuzzleState();
			SaveGame(true);
		}
		
		AddCollectableItemsToPanel();

		if (InputHelper.Instance != null)
			InputHelper.Instance.GrabInput(this);

		return true;
	}

	/// <summary>
	/// Updates the state of the puzzle.
	/// </summary>
	private void UpdatePuzzleState()
	{
		// When solved, hides all items and puzzleBase and shows puzzleObject. When unsolved, only
		// puzzleObject is hidden; item visibility is left alone.
		ShowObject(puzzleObject, puzzleSolved, false, false);
		if (puzzleSolved)
		{
			for (int i = 0; i < puzzleItems.Length; i++)
			{
				ShowObject(puzzleItems[i].foundItem, false, false, false);
				ShowObject(puzzleItems[i].itemToFind, false, false, false);
			}
			ShowObject(puzzleBase, false, false, false);
		}

	}

	/// <summary>
	/// Clicks never advance this puzzle, so every hit goes to the shared handler. Progress comes
	/// only from drag and drop.
	/// </summary>
	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool result = false;

		result = isCommonSingleHitObject(hitObject);

		return result;
	}

	/// <summary>
	/// Only an itemToFind can start a drag. Any other hit returns Skip.
	/// </summary>
	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition)
	{
		PlateItem item = FindPuzzleItemByTransform(hitObject);
		if (item != null)
		{
			// Recorded before dragging so that a failed drop can return the item here.
			puzzleItemOriginalPosition = item.itemToFind.position;
			// Cursor position converted through the item's screen mapping, plus the item's offset
			// from the camera scaled by topZMult. It becomes the conversion target for the drag.
			var fixedPosition = 
				InputHelper.ObjectConversionInfo.Construct(master.cam, item.itemToFind).GetPosition(mousePosition) + 
					((item.itemToFind.position - master.cam.transform.position) * topZMult);

			var info = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag,
			                                            item.itemToFind.gameObject, true);
			info.useCustomConvertionInfo = true;

			InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, fixedPosition));

			return info;
		}
		else
		{
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
		}
	}

	/// <summary>
	/// Drop test for a dragged itemToFind. The dragged and target colliders' bounds are projected
	/// to screen rectangles and tested for overlap.
	/// </summary>
	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray)
	{
		PlateItem item = FindPuzzleItemByTransform(draggableObject.transform);
		if (item != null)
		{

			var dragNDropBounds = draggableObject.collider.bounds;
			var targetBounds = puzzleBase.collider.bounds;
			var sboundsDrag = ToScreenSpace(dragNDropBounds, master.cam);
			var sboundsTarget = ToScreenSpace(targetBounds, master.cam);
				
			// Both the dragged item and puzzleBase must still be visible for the drop to count.
			if (RectsOverlap(sboundsDrag, sboundsTarget) 
			    && visibleItems[draggableObject.transform] && visibleItems[puzzleBase])
			{
				AudioManager.InvokePlay(plateDropSound);
				ShowObject(item.itemToFind, false, false);
				ShowObject(item.foundItem, true, false, true);
					
				CheckPuzzleSolved();
			}
			else
			{
				// A missed drop leaves the item unfound and sends it back.
				ReturnDraggablePuzzleItem(item.itemToFind);
			}
			// Any drop of a puzzle item returns Hit, whether it was placed or sent back.
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit,null, false);
		}
		else
		{
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip,null, false);
		}
	}

	private void ReturnDraggablePuzzleItem(Transform item)
	{
		// No tween runs if the item is hidden or no start position was recorded (still
		// Vector3.zero).
		if (visibleItems[item] && puzzleItemOriginalPosition != Vector3.zero)
		{
			// The scene stays locked for the 0.3 s return tween.
			// OnReturnDraggablePuzzleItemCompleteCallback unlocks it when the tween finishes.
			master.gameSceneLock.IsLocked = true;
			if (tweenParams == null)
			{
				tweenParams = new TweenParms();
				tweenParams.AutoKill(true);
			}
			HOTween.To(item, 0.3f, tweenParams.NewProp("position", new PlugVector3(puzzleItemOriginalPosition)).OnComplete(OnReturnDraggablePuzzleItemCompleteCallback));
		}
	}

	void OnReturnDraggablePuzzleItemCompleteCallback()
	{
		master.gameSceneLock.IsLocked = false;
	}

	/// <summary>
	/// Matches only itemToFind transforms and returns the first match. A foundItem or any other
	/// transform gives null.
	/// </summary>
	private PlateItem FindPuzzleItemByTransform(Transform item)
	{
		PlateItem result = null;
		for (int i = 0; i < puzzleItems.Length; i++)
		{
			if (puzzleItems[i].itemToFind == item)
			{
				result = puzzleItems[i];
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// result stays true only if every foundItem is visible. One hidden foundItem leaves the puzzle
	/// unsolved.
	/// </summary>
	private void CheckPuzzleSolved()
	{
		bool result = true;
		if (!puzzleSolved)
		{
			// Saves the drop without committing; a commit happens only once the puzzle is solved.
			SaveGame();
			for (int i = 0; i < puzzleItems.Length; i++)
			{
				if (!visibleItems[puzzleItems[i].foundItem])
				{
					result = false;
				}
			}

			if (result)
			{
				AudioManager.InvokePlay(plateDoneSound);
				puzzleSolved = true;
				UpdatePuzzleState();
				OnPuzzleSolved();
				SaveGame(true);
			}
		}
	}

	/// <summary>
	/// Progress is saved as the visibility of each foundItem, which PuzzleInit uses to rebuild both
	/// versions of every item.
	/// </summary>
	protected override void SaveGame(bool commit = false)
	{
		// Sized from the puzzleItems count when missing or of another size.
		if (saveData.puzzleItemsFound == null || saveData.puzzleItemsFound.Length != puzzleItems.Length)
			saveData.puzzleItemsFound = new bool[puzzleItems.Length];
		for (int i = 0; i < puzzleItems.Length; i++)
		{
			saveData.puzzleItemsFound[i] = visibleItems[puzzleItems[i].foundItem];
		}
		saveData.puzzleSolved = puzzleSolved;
		if (saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count)
			saveData.renderedObjects = new bool[showHideObjects.Count];
		for (int i = 0; i < showHideObjects.Count; i++)
		{
			saveData.renderedObjects[i] = visibleItems[showHideObjects[i]];
		}
		if (saveData.collectableItemsStates == null || saveData.collectableItemsStates.Length != collectableItems.Length)
			saveData.collectableItemsStates = new int[collectableItems.Length];
		for (int i = 0; i < collectableItems.Length; i++)
		{
			saveData.collectableItemsStates[i] = (int)collectableItems[i].state;
		}
		if (saveData.pairsMatchState == null || saveData.pairsMatchState.Length != pairs.Length)
			saveData.pairsMatchState = new bool[pairs.Length];
		for (int i = 0; i < pairs.Length; i++)
		{
			saveData.pairsMatchState[i] = pairs[i].matched;
		}
		if (commit)
		{
			saveDataManager.CommitData();
		}
	}
}
