#region Using Statements
using System;
using UnityEngine;
using Holoville.HOTween;
#endregion

public class EyeSpyInjun : EyeSpyBase
{
	/** \fn protected override void Awake()
	 * \brief awake function
	 * \return void
	 */
	protected override void Awake()
	{
		base.Awake();

		// create a data manager
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

		// add all the items from the puzzleItems to the visible items.  This is needed to give them base rendered state
		for (int i = 0; i < puzzleItems.Length; ++i)
		{
			// The guard keeps a transform that is already registered, or shared by two entries,
			// from being added a second time.
			if (!visibleItems.ContainsKey(puzzleItems[i].foundItem))
			{
				visibleItems.Add(puzzleItems[i].foundItem, puzzleItems[i].foundItem.renderer.enabled);
			}

			if (!visibleItems.ContainsKey(puzzleItems[i].itemToFind))
			{
				visibleItems.Add(puzzleItems[i].itemToFind, puzzleItems[i].itemToFind.renderer.enabled);
			}
		}

		// add the base as well
		visibleItems.Add(puzzleBase, puzzleBase.renderer.enabled);
	}

	/** \fn public override bool PuzzleInit(int state)
	 * \brief puzzle init function
	 * \return whether puzzle was initialized
	 */
	public override bool PuzzleInit(int state)
	{
		// set up the ispy panel
		EnableISpyPanel();

		// load our save
		saveData = saveDataManager.LoadData();
		if (saveData != null)
		{
			// load up the values

			// handle the puzzle solved values
			puzzleSolved = saveData.puzzleSolved;
			if (puzzleSolved)
			{
				// do the pairs of objects settings
				UpdatePuzzleState();
			}
			else
			{
				// do the puzzle items states 
				for (int i = 0; i < saveData.puzzleItemsFound.Length; ++i)
				{
					// Saved arrays are indexed against the current arrays, so they must be no
					// longer than puzzleItems, showHideObjects, collectableItems and pairs.
					ShowObject(puzzleItems[i].foundItem, saveData.puzzleItemsFound[i], true, false);
					ShowObject(puzzleItems[i].itemToFind, !saveData.puzzleItemsFound[i], true, false);
				}
			}

			// load up the base injun items found count
			injunItemsFound = saveData.injunItemsFound;

			// set the rendered object values
			for (int i = 0; i < showHideObjects.Count; ++i)
			{
				ShowObject(showHideObjects[i], saveData.renderedObjects[i], true, false);
			}

			// set the collectable items values
			for (int i = 0; i < collectableItems.Length; ++i)
			{
				collectableItems[i].state = (Interface.ISpyObjectState)saveData.collectableItemsStates[i];
			}

			// set the match pair states
			for (int i = 0; i < pairs.Length; ++i)
			{
				pairs[i].matched = saveData.pairsMatchState[i];
			}
		}
		else
		{
			// make a new save
			saveData = new SaveData();
			// InitNewData runs before SaveGame(true), so the commit below has data to write.
			saveDataManager.InitNewData(saveData);

			// defaults
			injunItemsFound = 0;

			// pairs default states  also the finish puzzle items
			for (int i = 0; i < puzzleItems.Length; ++i)
			{
				ShowObject(puzzleItems[i].foundItem, false);
				ShowObject(puzzleItems[i].itemToFind, true);
			}

			// set up the pair states
			for (int i = 0; i < pairs.Length; ++i)
			{
				Pair pair = pairs[i];
				for (int j = 0; j < pair.showObjects.Length; ++j)
				{
					ShowObject(pair.showObjects[j], false);
				}

				// handle when we want to replace with some object (usually a player with item in hand)
				if (null != pair.replacePrimaryWith)
				{
					ShowObject(pair.replacePrimaryWith, false);
				}
			}


			// This applies the current puzzleSolved to puzzleObject before the first commit.
			UpdatePuzzleState();

			// save out the new save file
			SaveGame(true);
		}

		// add the collectable items for THIS puzzle to the inventory - make sure we add these after the save is committed since we may not want to see the collectible item
		AddCollectableItemsToPanel();

		// Input is grabbed only when an InputHelper instance exists.
		if (null != InputHelper.Instance)
		{
			// grab input
			InputHelper.Instance.GrabInput(this);
		}

		return true;
	}

	/** \fn private void UpdatePuzzleState()
	 * \brief changes the main state of the puzzle
	 * \return void
	 */
	private void UpdatePuzzleState()
	{
		// change the puzzle object default values 
		ShowObject(puzzleObject, puzzleSolved, true, false);

		// if solved - turn off all usable items and sign
		if (puzzleSolved)
		{
			// turn off the items
			for (int i = 0; i < puzzleItems.Length; ++i)
			{
				ShowObject(puzzleItems[i].foundItem, false, false, false);
				ShowObject(puzzleItems[i].itemToFind, false, false, false);
			}

			// remove the base
			ShowObject(puzzleBase, false, false, false);
		}
	}

	/** \fn protected override bool isSingleHitObject(Transform hitObject)
	 * \brief marks if this object is the only item that can be hit on this scene point
	 * 
	 * \param hitObject the trasnform to check against
	 * 
	 * \return true if object is the only item allowed tot be hit on the screne point
	 */
	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool isSingleHit = false;

		// get the common single hit object
		isSingleHit = isCommonSingleHitObject(hitObject);

		return isSingleHit;
	}

	/** \fn protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition)
	 * \brief if you hit a drag, this will check to see if it is actually a valid drag action
	 * 
	 * \param hitObject the object hit with input
	 * \param mousePosition the screen position of the input
	 * 
	 * \return ActionInfo with action options
	 */
	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition)
	{
		InjunItem item = FindPuzzleItemByTransform(hitObject);

		if (null != item)
		{
			// store the original position
			puzzleItemOriginalPosition = item.itemToFind.position;

			// construct the position
			Vector3 position = InputHelper.ObjectConversionInfo.Construct(master.cam, item.itemToFind).GetPosition(mousePosition);
			// The position is pushed along the camera-to-item vector scaled by topZMult, so the
			// offset grows with the item's distance from the camera.
			position += ((item.itemToFind.position - master.cam.transform.position) * topZMult);

			// drag this item around!
			InputHelper.ActionInfo info = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, item.itemToFind.gameObject, true);
			// Set this before SetObjectConversionInfo, so the drag uses the depth built above
			// instead of a default conversion.
			info.useCustomConvertionInfo = true;

			// get the object convertion info
			InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, position));

			return info;
		}

		// else do nothing
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	/** \fn  protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray)
	 * \brief Checks the drop of an item to see if it landed in a valid spot
	 * \brief it searches the draggablePuzzleItem list for the item and checks to see if it hits another item it can use - if so, the calls to that items OnActionComplete are invoked
	 * 
	 * \param draggableObject the object to be dropped
	 * \param ray the completing input ray
	 * 
	 * \return InputHelper.ActionInfo  - hit if the item is a puzzle item, skip otherwise
	 */
	protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray)
	{
		InjunItem item = FindPuzzleItemByTransform(draggableObject.transform);
		if (null != item)
		{
			// Overlap is tested on screen-space rectangles, not 3D bounds, so the depth offset
			// applied during the drag does not stop a drop from counting.
			Bounds bounds1 = draggableObject.collider.bounds;
			Bounds bounds2 = puzzleBase.collider.bounds;

			//make rectangles
			Rect rect1 = ToScreenSpace(bounds1, master.cam);
			Rect rect2 = ToScreenSpace(bounds2, master.cam);

			// the drag was completed - did we hit something we can use?
			int itemIndex = Array.IndexOf(puzzleItems, item);

			// An item is accepted only when its index equals the number already placed, which
			// enforces the set order. With 2 items placed, only puzzleItems[2] can land, and any
			// other item is sent back even if it overlaps the base.
			if (RectsOverlap(rect1, rect2) && visibleItems[draggableObject.transform] && visibleItems[puzzleBase] && itemIndex == injunItemsFound)
			{
				// do the swap in item positions
				ShowObject(item.itemToFind, false, false);
				ShowObject(item.foundItem, true, false, true);

				// increment the item found count
				++injunItemsFound;

				// play the action sound
				AudioManager.InvokePlay(puzzleActionSound);

				// check to see if all items are found - if so, then turn on the action item and disable all the interface items - and also save that this puzzle is completed
				CheckPuzzleSolved();
			}
			else
			{
				// return the piece
				ReturnDraggablePuzzleItem(item.itemToFind);
			}

			// Hit is returned for every puzzle item, accepted or returned, so the drop is consumed
			// here.
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
		}

		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	/** \fn private void ReturnDraggablePuzzleItem(Transform item)
	 * \brief Called when a draggable item needs to return to its starting position
	 * \brief this could be when the item did not find its proper hit location or you are reseting the game, etc.
	 * 
	 * \param item the Transform of the GameObject to return 
	 * 
	 * \return void
	 */
	private void ReturnDraggablePuzzleItem(Transform item)
	{
		// if the item is visible and we've stored it's original position - then we can tween it and return
		if (visibleItems[item] && puzzleItemOriginalPosition != Vector3.zero)
		{
			// lock the scene input while we return the item
			master.gameSceneLock.IsLocked = true;

			// construct a base if necessary
			if (null == tweenParams)
			{
				// Created once and reused, with AutoKill, so finished return tweens are freed.
				tweenParams = new TweenParms();
				tweenParams.AutoKill(true);
			}

			// return the item to its starting position
			HOTween.To(item,
						0.3f,
						tweenParams.NewProp("position", new Holoville.HOTween.Plugins.Core.PlugVector3(puzzleItemOriginalPosition))
						.OnComplete(OnReturnDraggablePuzzleItemCompleteCallback)
						);
		}
	}

	/** \fn private void OnReturnDraggablePuzzleItemCompleteCallback()
	 * \brief unlock the scne input as we are done returning the item!
	 * \return void
	 */
	private void OnReturnDraggablePuzzleItemCompleteCallback()
	{
		// This is the only place the lock taken in ReturnDraggablePuzzleItem is released, and it
		// runs when the return tween completes.
		master.gameSceneLock.IsLocked = false;
	}

	/** \fn private InjunItem FindPuzzleItemByTransform(Transform item)
	 * \brief finds the puzzleItem given a Transform item
	 * 
	 * \param item the Transform component searching for
	 * 
	 * \return InjunItem entry
	 */
	private InjunItem FindPuzzleItemByTransform(Transform item)
	{
		InjunItem puzzleItem = null;

		for (int i = 0; i < puzzleItems.Length; ++i)
		{
			// Only itemToFind is matched, so passing a foundItem returns null. The first match
			// wins.
			if (puzzleItems[i].itemToFind == item)
			{
				puzzleItem = puzzleItems[i];
				break;
			}
		}

		return puzzleItem;
	}

	/** \fn private void CheckPuzzleSolved()
	 * 
	 * \brief checks to see if the puzzle is solved!  - if it is invoke the states from there
	 * 
	 * 
	 * \return void
	 */
	private void CheckPuzzleSolved()
	{
		// This starts true, so an empty puzzleItems would count as solved. A call only follows a
		// drop of an existing item, though.
		bool puzzleDone = true;

		if (false == puzzleSolved)
		{
			// Each placement updates saveData in memory only. In this method, the disk commit
			// happens only when the last item is placed.
			SaveGame();

			// check the puzzle items
			for (int i = 0; i < puzzleItems.Length; ++i)
			{
				// see if all puzzle items are found
				if (!visibleItems[puzzleItems[i].foundItem])
				{
					puzzleDone = false;
				}
			}

			// if it is done - change states and save
			if (puzzleDone)
			{
				// set the puzzle as solved
				puzzleSolved = true;

				// change the state
				UpdatePuzzleState();

				// play the puzzle solved sound
				AudioManager.InvokePlay(puzzleSolvedSound);
				OnPuzzleSolved();

				// save and commit the save file
				SaveGame(true);
			}
		}
	}

	/** \fn  protected override void SaveGame(bool commit = false)
	 * \brief Save Game function
	 * \param commit commits the save to disk if true
	 * \return void
	 */
	protected override void SaveGame(bool commit = false)
	{
		// puzzle items found save
		if (null == saveData.puzzleItemsFound || saveData.puzzleItemsFound.Length != puzzleItems.Length)
		{
			// Allocated when missing or of another size, sized to puzzleItems.
			saveData.puzzleItemsFound = new bool[puzzleItems.Length];
		}

		for (int i = 0; i < puzzleItems.Length; ++i)
		{
			saveData.puzzleItemsFound[i] = visibleItems[puzzleItems[i].foundItem];
		}


		// save the state
		saveData.puzzleSolved = puzzleSolved;

		// injun items caught save
		saveData.injunItemsFound = injunItemsFound;

		// rendered system
		if (null == saveData.renderedObjects || saveData.renderedObjects.Length != showHideObjects.Count)
		{
			// It is reallocated whenever the count differs, so the saved array always matches
			// showHideObjects.
			saveData.renderedObjects = new bool[showHideObjects.Count];
		}

		for (int i = 0; i < showHideObjects.Count; ++i)
		{
			saveData.renderedObjects[i] = visibleItems[showHideObjects[i]];
		}

		// collection statue save data
		if (null == saveData.collectableItemsStates || saveData.collectableItemsStates.Length != collectableItems.Length)
		{
			saveData.collectableItemsStates = new int[collectableItems.Length];
		}

		for (int i = 0; i < collectableItems.Length; ++i)
		{
			saveData.collectableItemsStates[i] = (int)collectableItems[i].state;
		}

		// match pairs state
		if (null == saveData.pairsMatchState || saveData.pairsMatchState.Length != pairs.Length)
		{
			saveData.pairsMatchState = new bool[pairs.Length];
		}

		for (int i = 0; i < pairs.Length; ++i)
		{
			saveData.pairsMatchState[i] = pairs[i].matched;
		}

		// save the game
		if (commit)
		{
			saveDataManager.CommitData();
		}
	}

	/*--- INTERNAL CLASSES ---*/
	#region Internal Clases

	private class SaveData
	{
		// puzzle data
		public bool[] puzzleItemsFound;
		public bool puzzleSolved;

		// the number of injun items found
		public int injunItemsFound;

		// array for the rendered objects
		public bool[] renderedObjects;

		// pairstates
		public bool[] pairsMatchState;

		// collectable items state
		public int[] collectableItemsStates;
	}
	#endregion

	// members
	public SoundID puzzleActionSound;
	public SoundID puzzleSolvedSound;
	public InjunItem[] puzzleItems;
	public Transform puzzleBase;

	// internal

	// injuns!
	private int injunItemsFound;

	private Vector3 puzzleItemOriginalPosition;
	private TweenParms tweenParams;
	private SaveData saveData;
	private CustomDataManager<SaveData> saveDataManager;
}

/// <summary>
/// Serializable so that puzzleItems entries can be edited in the Inspector.
/// </summary>
[Serializable]
public class InjunItem
{
	/// <summary>
	/// itemToFind is the draggable piece. It is hidden on a correct drop, and foundItem is shown in
	/// its place.
	/// </summary>
	public Transform itemToFind;
	public Transform foundItem;
}
