/*
 * Runs a swap puzzle over six slots that sits alongside the shared collectable and pair logic of
 * EyeSpyBase. Awake records each piece's scene position as a slot. PuzzleInit then either restores
 * slot contents and visibility from saved data, or shuffles the pieces and commits a fresh save.
 * In isSingleHitObject, the first click enlarges a piece and a click on a neighbouring slot swaps
 * the two pieces. Every swap is saved and compared with one fixed arrangement; a match shows
 * puzzleObject, hides the pieces and commits.
 */
using System;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using CodeStage.Tools.Extensions;

public class EyeSpyButterfly: EyeSpyBase
{
	/// <summary>
	/// Persisted per unitName. puzzleItemsSlots[i] is the index into puzzleItems of the piece
	/// sitting in slot i.
	/// </summary>
	private class SaveData
	{
		public bool puzzleSolved;
		public int[] puzzleItemsSlots;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}
	
	/// <summary>
	/// Gets or sets the puzzle's easing type.
	/// </summary>
	public EaseType butterfyPuzzleSwapEase = EaseType.EaseInOutQuad;
	
	/// <summary>
	/// Gets the puzzle items.
	/// </summary>
	public EyeSpyButterflyItem[] puzzleItems;

	/// <summary>
	/// Gets or sets the butterfly puzzle click sound id.
	/// </summary>
	public SoundID buttSound;

	#region private
	/// <summary>
	/// Built once in Awake, one slot per piece in puzzleItems order. Slot positions never change
	/// afterwards; only their contents are swapped.
	/// </summary>
	EyeSpyButterflySlot[] puzzleSlots;
	/// <summary>
	/// Piece awaiting a second click. It is null when nothing is selected.
	/// </summary>
	EyeSpyButterflyItem lastSelectedItem = null;
	
	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;
	#endregion

	#region Inherited

	protected override void Awake()
	{
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(this.unitName, master);
		InitSlots();
	}
	
	/// <summary>
	/// Inits the slots.
	/// </summary>
	void InitSlots()
	{
		// Slot i takes the position puzzleItems[i] has in the scene at Awake, so the authored
		// layout defines the slot positions.
		int numSlots = puzzleItems.Length;
		puzzleSlots = new EyeSpyButterflySlot[numSlots];
		for (int i = 0; i < numSlots; i++)
		{
			EyeSpyButterflyItem item = puzzleItems[i];
			EyeSpyButterflySlot slot = new EyeSpyButterflySlot(item);
			puzzleSlots[i] = slot;
		}
	}

	public override bool PuzzleInit(int state = 0)
	{
		EnableISpyPanel();
		
		saveData = saveDataManager.LoadData();
		if (saveData != null)
		{
			puzzleSolved = saveData.puzzleSolved;
			for (int i = 0; i < saveData.puzzleItemsSlots.Length; i++)
			{
				// Rebuilds the saved layout. If slot 0 saved 4, puzzleItems[4] is moved onto slot
				// 0's position and its currentSlot is set to slot 0.
				puzzleSlots[i].AttachedItem = puzzleItems[saveData.puzzleItemsSlots[i]];
			}
			UpdatePuzzleState();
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
			
			// A fresh game shuffles the pieces into slots. The shuffle result is not checked
			// against the solved arrangement.
			RandomizePuzzle();
			UpdatePuzzleState();
			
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
			// Commits right away so that the shuffled layout and hidden pair objects survive a
			// reload before any move.
			SaveGame(true);
		}
		
		AddCollectableItemsToPanel();

		if (InputHelper.Instance != null)
			InputHelper.Instance.GrabInput(this);

		return true;
	}
	
	/// <summary>
	/// Randomizes the puzzle.
	/// </summary>
	private void RandomizePuzzle()
	{
		// Shuffles a copy, so puzzleItems keeps its authored order. Saved indices and the solved
		// check both rely on that order.
		var items = puzzleItems.Clone() as EyeSpyButterflyItem[];
		items.Shuffle();
		for (int i = 0; i < puzzleSlots.Length; i++)
		{
			puzzleSlots[i].AttachedItem = items[i];
		}
	}
	
	/// <summary>
	/// Updates the puzzle state.
	/// </summary>
	private void UpdatePuzzleState()
	{
		// puzzleObject and the pieces are shown exclusively: when solved, only puzzleObject is
		// shown; otherwise only the pieces are.
		ShowObject(puzzleObject, puzzleSolved, false, false);
		for (int i = 0; i < puzzleItems.Length; i++)
		{
			ShowObject(puzzleItems[i].CachedTransform, !puzzleSolved, false, false);
		}
	}
	
	/// <summary>
	/// Returns true for any click on a piece, even one that doesn't swap, so the click is consumed
	/// here. Other hits fall through to the shared handler.
	/// </summary>
	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool result = false;

		var item = hitObject.GetComponent<EyeSpyButterflyItem>();
		if (item)
		{
			// first cell
			if (lastSelectedItem == null)
			{
				lastSelectedItem = item;
				SelectItem(lastSelectedItem);
				DynamicManager<AudioManager>.Instance.Play(buttSound);
			}
			// unselect
			else if (item == lastSelectedItem)
			{
				SelectItem(lastSelectedItem, false);
				lastSelectedItem = null;
			}
			// only one cell from the same row or the same column, not diagonals
			else
			{
				bool swap = false;
				// The slots form two rows, 0-1-2 above 3-4-5. The table lists each slot's
				// horizontal and vertical neighbours. For example, slot 4 accepts 1, 3 and 5.
				if (lastSelectedItem.currentSlot == puzzleSlots[0])
				{
					if (item.currentSlot == puzzleSlots[1] || item.currentSlot == puzzleSlots[3])
					{
						swap = true;
					}
				}
				else if (lastSelectedItem.currentSlot == puzzleSlots[1])
				{
					if (item.currentSlot == puzzleSlots[0] || item.currentSlot == puzzleSlots[2] || item.currentSlot == puzzleSlots[4])
					{
						swap = true;
					}
				}
				else if (lastSelectedItem.currentSlot == puzzleSlots[2])
				{
					if (item.currentSlot == puzzleSlots[1] || item.currentSlot == puzzleSlots[5])
					{
						swap = true;
					}
				}
				else if (lastSelectedItem.currentSlot == puzzleSlots[3])
				{
					if (item.currentSlot == puzzleSlots[0] || item.currentSlot == puzzleSlots[4])
					{
						swap = true;
					}
				}
				else if (lastSelectedItem.currentSlot == puzzleSlots[4])
				{
					if (item.currentSlot == puzzleSlots[3] || item.currentSlot == puzzleSlots[1] || item.currentSlot == puzzleSlots[5])
					{
						swap = true;
					}
				}
				else if (lastSelectedItem.currentSlot == puzzleSlots[5])
				{
					if (item.currentSlot == puzzleSlots[2] || item.currentSlot == puzzleSlots[4])
					{
						swap = true;
					}
				}

				// A click on a non-neighbouring piece does nothing. The first piece stays
				// selected.
				if (swap)
				{
					SelectItem(lastSelectedItem, false);
					DynamicManager<AudioManager>.Instance.Play(buttSound);
					
					// Both slots are read before reassigning, because the AttachedItem setter
					// rewrites each piece's currentSlot.
					var dslot = item.currentSlot;
					var oslot = lastSelectedItem.currentSlot;
					dslot.AttachedItem = lastSelectedItem;
					oslot.AttachedItem = item;
					// Called after the swap so the check and the save see the new layout.
					CheckPuzzleSolved();
					
					lastSelectedItem = null;
				}
			}
			result = true;
		}
		else
		{
			result = isCommonSingleHitObject(hitObject);
		}
		return result;
	}


	
	/// <summary>
	/// Selects the specified item.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="select">If set to <c>true</c> select.</param>
	void SelectItem(EyeSpyButterflyItem item, bool select = true)
	{
		// Selection is shown only by scaling the piece to 1.3 and back to 1.
		if (select)
		{
			item.CachedTransform.localScale = new Vector3(1.3f,1.3f,1.3f);
		}
		else
		{
			item.CachedTransform.localScale = new Vector3(1,1,1);
		}
	}
	#endregion

	#region private
	/// <summary>
	/// Every move is written to the save data, but it is committed only when the puzzle becomes
	/// solved.
	/// </summary>
	private void CheckPuzzleSolved()
	{
		if (!puzzleSolved)
		{
			SaveGame();
			// Solved layout: slots 0 to 5 must hold pieces 4, 2, 5, 3, 1 and 0, in that order.
			bool result = 
				puzzleSlots[0].AttachedItem == puzzleItems[4] &&
				puzzleSlots[1].AttachedItem == puzzleItems[2] &&
				puzzleSlots[2].AttachedItem == puzzleItems[5] &&
				puzzleSlots[3].AttachedItem == puzzleItems[3] &&
				puzzleSlots[4].AttachedItem == puzzleItems[1] &&
				puzzleSlots[5].AttachedItem == puzzleItems[0];
			
			if (result)
			{
				puzzleSolved = true;
				UpdatePuzzleState();
				OnPuzzleSolved();
				SaveGame(true);
			}
		}
	}

	/// <summary>
	/// Copies the current layout, visibility, collectable states and pair matches into saveData.
	/// Arrays are reallocated when missing or of the wrong length. Data is flushed only when commit
	/// is true.
	/// </summary>
	protected override void SaveGame(bool commit = false)
	{
		saveData.puzzleSolved = puzzleSolved;
		if (saveData.puzzleItemsSlots == null)
			saveData.puzzleItemsSlots = new int[puzzleSlots.Length];
		for (int i = 0; i < saveData.puzzleItemsSlots.Length; i++)
		{
			// Stores each slot's piece as its index in puzzleItems, which PuzzleInit turns back
			// into a piece.
			saveData.puzzleItemsSlots[i] = Array.IndexOf(puzzleItems, puzzleSlots[i].AttachedItem);
		}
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
	#endregion
}
