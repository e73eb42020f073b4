/*
 * Runs a drag-and-drop puzzle in which each item to find is dragged onto the puzzle base. When the
 * item's screen rectangle overlaps the base's, the item is hidden and its found counterpart is
 * shown. Awake registers every item and the base in visibleItems, which SaveGame and
 * CheckPuzzleSolved read as the record of progress. PuzzleInit runs after Awake and either
 * restores state from loaded save data or builds fresh data, hides pair objects and commits it.
 * Once every found item is visible, the puzzle object is shown, the items and base are hidden, and
 * the solved state is committed.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;

/// <summary>
/// Class for storing items to show and hide when puzzle is being solved.
/// The item to find (itemToFind) is shown until it is dragged onto the puzzle base,
/// after which the found item (foundItem) is shown in its place.
/// </summary>
[Serializable]
public class FishItem
{
	/// <summary>
	/// Compared against the grabbed transform in FindPuzzleItemByTransform, so this is the object
	/// the player drags. Its collider bounds are tested against the base at drop.
	/// </summary>
	public Transform itemToFind;
	public Transform foundItem;
}

/// <summary>
/// Fish puzzle controller, EXTENDED
/// </summary>
public class EyeSpyFish : EyeSpyBase 
{
	/// <summary>
	/// Each array holds one entry per element of puzzleItems, showHideObjects, collectableItems or
	/// pairs, in that list's order.
	/// </summary>
	class SaveData
	{
		public bool[] puzzleItemsFound;
		public bool puzzleSolved;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}
	
	public SoundID puzzlePiecePutSound;
	public SoundID puzzleSolvedSound;
	
	public FishItem[] puzzleItems;
	public Transform puzzleBase;
	
	/// <summary>
	/// Recorded when a drag starts and used as the tween target when a drop misses the base.
	/// </summary>
	Vector3 puzzleItemOriginalPosition;
	/// <summary>
	/// Built on the first miss and reused afterwards; each return adds a new position property to
	/// it.
	/// </summary>
	TweenParms tweenParams;
	
	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;
	
	/// <summary>
	/// Creates the save data manager and registers the puzzle items' visibility.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
		
		// The ContainsKey guards keep Add from throwing when a transform is already registered,
		// for example by the base class or by another item sharing it.
		for(int i = 0; i < puzzleItems.Length; ++i)
		{
			if(!visibleItems.ContainsKey(puzzleItems[i].foundItem))
			{
				visibleItems.Add(puzzleItems[i].foundItem, puzzleItems[i].foundItem.renderer.enabled);
			}
			if(!visibleItems.ContainsKey(puzzleItems[i].itemToFind))
			{
				visibleItems.Add(puzzleItems[i].itemToFind, puzzleItems[i].itemToFind.renderer.enabled);
			}
		}
		//Add puzzle base (_pic_fishTankTable) so that we can turn it off and on.
		visibleItems.Add(puzzleBase, puzzleBase.renderer.enabled);
	}
	
	public override bool PuzzleInit(int state)
	{
		EnableISpyPanel();
		
		saveData = saveDataManager.LoadData();
		
		if(saveData != null)
		{
			// When the puzzle is solved, UpdatePuzzleState hides all items and the base, so the
			// per-item found flags are not replayed.
			puzzleSolved = saveData.puzzleSolved;
			if(puzzleSolved)
			{
				UpdatePuzzleState();
			}
			else
			{
				// Each item shows exactly one of its two objects: the found one if it was placed,
				// otherwise the one still to find.
				for(int i = 0; i < saveData.puzzleItemsFound.Length; ++i)
				{
					ShowObject(this.puzzleItems[i].foundItem, saveData.puzzleItemsFound[i], true, false);
					ShowObject(this.puzzleItems[i].itemToFind, !saveData.puzzleItemsFound[i], true, false);
				}
			}
			
			for(int i = 0; i < showHideObjects.Count; ++i)
			{
				ShowObject(showHideObjects[i], saveData.renderedObjects[i], true, false);
			}
			
			for(int i = 0; i < collectableItems.Length; ++i)
			{
				collectableItems[i].state = (Interface.ISpyObjectState)saveData.collectableItemsStates[i];
			}
			
			for(int i = 0; i < pairs.Length; ++i)
			{
				pairs[i].matched = saveData.pairsMatchState[i];
			}
		}
		else
		{
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);
			
			for(int i = 0; i < puzzleItems.Length; ++i)
			{
				ShowObject(this.puzzleItems[i].foundItem, false, true, false);
				ShowObject(this.puzzleItems[i].itemToFind, true, true, false);
			}
			
			for(int i = 0; i < pairs.Length; ++i)
			{
				Pair pair = pairs[i];
				foreach(var p in pair.showObjects)
				{
					ShowObject(p, false, true, false);
				}

				if(pair.replacePrimaryWith != null)
				{
					ShowObject(pair.replacePrimaryWith, false, true, false);
				}
			}
			// Sets puzzleObject's visibility from puzzleSolved; items and base are hidden only
			// when puzzleSolved is true.
			UpdatePuzzleState();
			
			// Committing here writes the fresh data at once, so the next load takes the restore
			// branch.
			SaveGame(true);
		}
		
		AddCollectableItemsToPanel();
		
		if(InputHelper.Instance != null)
		{ InputHelper.Instance.GrabInput(this); }
		return true;
	}
	
	/// <summary>
	/// Shared by restore, fresh init and completion, so the solved layout looks the same however it
	/// is reached.
	/// </summary>
	private void UpdatePuzzleState()
	{
		ShowObject(this.puzzleObject, puzzleSolved, true, false);
		if(puzzleSolved)
		{
			for(int i = 0; i < puzzleItems.Length; ++i)
			{
				ShowObject(this.puzzleItems[i].foundItem, false, false, false);
				ShowObject(this.puzzleItems[i].itemToFind, false, true, false);
			}
			ShowObject(puzzleBase, false, true, false);
		}
	}
	
	/// <summary>
	/// Returns true if this class should handle the input click, false if not.
	/// Sets up an action info structure about the action to do 
	/// </summary>
	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool know = false;
		// Clicks never advance this puzzle because only drags do, so every click goes to the
		// shared handler.
		know = isCommonSingleHitObject(hitObject);
		return know;
	}
	
	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition)
	{
		FishItem item = FindPuzzleItemByTransform(hitObject);
		if(item != null)
		{
			puzzleItemOriginalPosition = item.itemToFind.position;
			// The cursor is mapped to a world point at the item's depth, then shifted by the
			// camera-to-item vector scaled by topZMult. That point becomes the custom conversion
			// info for the drag.
			Vector3 mousePos = InputHelper.ObjectConversionInfo.Construct(master.cam, item.itemToFind).GetPosition(mousePosition)
					+ (item.itemToFind.position - master.cam.transform.position) * topZMult;
			
			var actionInfo = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, item.itemToFind.gameObject, true);
			actionInfo.useCustomConvertionInfo = true;
			InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, mousePos));
			
			return actionInfo;
		}
		// Skip leaves the input to other handlers when the grabbed object is not a puzzle item.
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}
	
	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray)
	{
		FishItem item = FindPuzzleItemByTransform(draggableObject.transform);
		if(item != null)
		{
			// Overlap is checked on screen-space rectangles of both colliders, so depth
			// differences are ignored. Both objects must also be visible for the item to count as
			// placed.
			Bounds draggableObjectBounds = draggableObject.collider.bounds;
			Bounds itemToFindBase = puzzleBase.collider.bounds;
			Rect rect1 = ToScreenSpace(draggableObjectBounds, master.cam);
			Rect rect2 = ToScreenSpace(itemToFindBase, master.cam);
			if(RectsOverlap(rect1, rect2) && visibleItems[draggableObject.transform] && visibleItems[puzzleBase])
			{
				ShowObject(item.itemToFind, false, false, false);
				ShowObject(item.foundItem, true, false, true);
				AudioManager.InvokePlay(puzzlePiecePutSound);
				CheckPuzzleSolved();
			}
			else
			{ ReturnDraggablePuzzleItem(item.itemToFind); }
			// Hit is returned both when the item is placed and when it is sent back, marking the
			// drop as handled.
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}
	
	private void ReturnDraggablePuzzleItem(Transform item)
	{
		// Input stays locked during the 0.3s tween; OnReturnDraggablePuzzleItemCompleteCallback
		// releases it.
		// Vector3.zero is read as "no start position recorded".
		if(visibleItems[item] && puzzleItemOriginalPosition != Vector3.zero)
		{
			master.gameSceneLock.IsLocked = true;
			if(tweenParams == null)
			{
				tweenParams = new TweenParms();
				tweenParams.AutoKill(true);
			}
			// AutoKill frees the tween when it finishes, and the completion callback clears the
			// scene lock set just above.
			HOTween.To(item, 0.3f, tweenParams.NewProp("position", new PlugVector3(puzzleItemOriginalPosition)).OnComplete(OnReturnDraggablePuzzleItemCompleteCallback));
		}
	}
	
	private void OnReturnDraggablePuzzleItemCompleteCallback()
	{
		master.gameSceneLock.IsLocked = false;
	}
	
	private FishItem FindPuzzleItemByTransform(Transform item)
	{
		FishItem candidate = null;
		for(int i = 0; i < puzzleItems.Length; ++i)
		{
			if(puzzleItems[i].itemToFind == item)
			{
				candidate = puzzleItems[i];
				break;
			}
		}
		return candidate;
	}	
	
	/// <summary>
	/// Saves without committing first, so partial progress is in saveData even when the puzzle is
	/// not finished. With an empty puzzleItems array, finished stays true and the puzzle solves on
	/// the first check.
	/// </summary>
	private void CheckPuzzleSolved()
	{
		var finished = true;
		if(!puzzleSolved)
		{
			SaveGame();
			for(int i = 0; i < puzzleItems.Length; ++i)
			{
				if(!visibleItems[puzzleItems[i].foundItem]) 
				{ finished = false; }
			}
			
			if(finished)
			{
				puzzleSolved = true;
				UpdatePuzzleState();
				AudioManager.InvokePlay(puzzleSolvedSound);
				OnPuzzleSolved();
				SaveGame(true);
			}
		}
	}
	
	/// <summary>
	/// Copies the current state into saveData on every call. Unlike the other arrays,
	/// puzzleItemsFound is allocated only when null.
	/// </summary>
	protected override void SaveGame(bool commit = false)
	{
		if(saveData.puzzleItemsFound == null)
		{	saveData.puzzleItemsFound = new bool[puzzleItems.Length]; }
		for(int i = 0; i < puzzleItems.Length; ++i)
		{
			saveData.puzzleItemsFound[i] = (visibleItems[puzzleItems[i].foundItem]);
		}
		saveData.puzzleSolved = puzzleSolved;
		if(saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count)
		{	saveData.renderedObjects = new bool[showHideObjects.Count]; }
		for(int i = 0; i < showHideObjects.Count; ++i)
		{
			saveData.renderedObjects[i] = visibleItems[showHideObjects[i]];
		}
		
		if(saveData.collectableItemsStates == null || saveData.collectableItemsStates.Length != collectableItems.Length)
		{	saveData.collectableItemsStates = new int[collectableItems.Length]; }
		for(int i = 0; i < collectableItems.Length; ++i)
		{
			saveData.collectableItemsStates[i] = (int)collectableItems[i].state;
		}
		
		if(saveData.pairsMatchState == null || saveData.pairsMatchState.Length != pairs.Length)
		{	saveData.pairsMatchState = new bool[pairs.Length]; }
		for(int i = 0; i < pairs.Length; ++i)
		{
			saveData.pairsMatchState[i] = pairs[i].matched;
		}
		
		// Data reaches the store only when commit is true; other calls just update saveData in
		// memory.
		if(commit)
		{ saveDataManager.CommitData(); }
	}
}
