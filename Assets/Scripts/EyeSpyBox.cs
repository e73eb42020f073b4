using UnityEngine;
using System;
using Holoville.HOTween.Core;

/// <summary>
/// Controlls grid where the player has to solve a puzzle.
/// For puzzle to be completed, this sequence should be followed: 0, 1, 2, 3
/// Each pressed crystall adds its index to the queue of currently 
/// activated crystalls ("0132") and, once four are pressed, checks whether "0132" == "0123".
/// If true, the puzzle is solved. If false, the crystalls are deactivated 
/// after a short delay and the process repeats.
/// </summary>
public class EyeSpyBox : EyeSpyBase
{
	/// <summary>
	/// Each array mirrors a scene list by index: boxCrystalls, showHideObjects, collectableItems
	/// and pairs. A load assumes those lists have not changed length since the save.
	/// </summary>
	class SaveData
	{
		public bool[] boxCrystallsActive;
		public bool puzzleSolved;
		public string crystallsQueue;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}
	
	public SoundID buttonPress;
	public SoundID boxOpen;
	
	public BoxCrystall[] boxCrystalls;
	
	public Animation puzzleSolvedAnimation;
	
	private string crystallsQueue = string.Empty;
	
	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;
	
	/// <summary>
	/// Creates the save data manager.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		// Save data is keyed by unitName, so each unit keeps its own progress.
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
	}
	
	public override bool PuzzleInit(int state)
	{
		EnableISpyPanel();
				
		saveData = saveDataManager.LoadData();
		if(saveData != null)
		{
			for (int i=0; i<boxCrystalls.Length; i++)
			{
				if (saveData.boxCrystallsActive[i])
				{
					boxCrystalls[i].Activated = true;
				}
			}
			// Init queue
			crystallsQueue = saveData.crystallsQueue;
			
			// The restored queue lets a partly entered sequence go on after a reload.
			puzzleSolved = saveData.puzzleSolved;
			if(puzzleSolved)
			{				
				// Setting the clip to its last frame makes Play show the box already open rather
				// than replaying the opening.
				puzzleSolvedAnimation["02_05_03_CapOpen"].normalizedTime = 1.0f;
				puzzleSolvedAnimation.Play();
				for(int i = 0; i < boxCrystalls.Length; ++i)
				{
					ShowObject(boxCrystalls[i].transform, false, true, false);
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
			
			puzzleSolved = false;
			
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
			
			// Commit at once so the next load takes the restore branch.
			SaveGame(true);
		}
		
		AddCollectableItemsToPanel();
		
		if(InputHelper.Instance != null)
		{ InputHelper.Instance.GrabInput(this); }
		
		return true;
	}
		
	/// <summary>
	/// Returns true if this class should handle the input click, false if not.
	/// Sets up an action info structure about the action to do 
	/// </summary>
	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool know = false;
		BoxCrystall crystall = FindBoxCrystallByTransform(hitObject);
		if (crystall!= null)
		{
			// The crystal's array index is its symbol in the queue. Pressing crystals 0, 1, 3, 2
			// builds "0132".
			int crystallId = Array.IndexOf(boxCrystalls, crystall);
			
			//Check if already activated
			// "Return -1 if not contain"
			if(crystallsQueue.IndexOf(crystallId.ToString(), StringComparison.Ordinal)==-1 && !puzzleSolved)
			{
				AudioManager.InvokePlay(buttonPress);
				crystallsQueue += crystallId.ToString();
				
				
				crystall.Activated = true;
				
				CheckPuzzleSolved();
			}
			
			// A crystal click counts as handled even when it was ignored because the crystal is
			// already queued or the puzzle is solved.
			know = true;
		}
		else
		{			
			know = isCommonSingleHitObject(hitObject);
		}
		return know;
	}
	
	/// <summary>
	/// Find the crystall by its transform. Needed for determining if hitObject is one of the crystalls.
	/// </summary>
	/// <param name="hitObject">The Transform of a crystall we are trying to find.</param>
	/// <returns>A BoxCrystall object for a hitObject.</returns>
	private BoxCrystall FindBoxCrystallByTransform(Transform hitObject)
	{
		BoxCrystall candidate = null;
		for(int i = 0; i < boxCrystalls.Length; ++i)
		{
			if(boxCrystalls[i].transform == hitObject)
			{
				candidate = boxCrystalls[i];
				break;
			}
		}
		return candidate;
	}
	
	private void CheckPuzzleSolved()
	{
		if(!puzzleSolved)
		{
			// Records the partial sequence without committing it; only a solve commits.
			SaveGame();
		
			if(crystallsQueue.Length==4)
			{
				// Only an exact order matches. "0132" has the right length and crystals but fails
				// here.
				if(crystallsQueue=="0123")
				{
					puzzleSolved = true;
					AudioManager.InvokePlay(boxOpen);				
								
					ShowObject(puzzleObject, puzzleSolved, true, false);
					// Clears the queue and releases the scene lock on success too.
					DeactivateCrystalls();
					
					// Invoke finds the method by name, so renaming PuzzleSolved breaks this call
					// silently.
					Invoke("PuzzleSolved", 0.5f);
					SaveGame(true);
				}
				else
				{
					// Blocks further input while the wrong sequence stays lit; DeactivateCrystalls
					// unlocks after 1s.
					master.gameSceneLock.IsLocked = true;
					Invoke("DeactivateCrystalls", 1f);
				}
			}
		}
	}
	private void DeactivateCrystalls()
	{
		for(int i = 0; i < boxCrystalls.Length; ++i)
		{
			boxCrystalls[i].Activated = false;
		}
		crystallsQueue = string.Empty;
		SaveGame();
		master.gameSceneLock.IsLocked = false;
	}
	private void PuzzleSolved()
	{	
		puzzleSolvedAnimation.Play();
		
		OnPuzzleSolved();
		
		for(int i = 0; i < boxCrystalls.Length; ++i)
		{
			ShowObject(boxCrystalls[i].transform, false, true, false);
		}
		SaveGame(true);
	}
	
	protected override void SaveGame(bool commit = false)
	{
		if(saveData.boxCrystallsActive == null)
		{	saveData.boxCrystallsActive = new bool[boxCrystalls.Length]; }
		for(int i = 0; i < boxCrystalls.Length; ++i)
		{
			saveData.boxCrystallsActive[i] = (boxCrystalls[i].Activated);
		}
		saveData.crystallsQueue = crystallsQueue;
		saveData.puzzleSolved = puzzleSolved;
		if(saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count)
		{	saveData.renderedObjects = new bool[showHideObjects.Count]; }
		for(int i = 0; i < showHideObjects.Count; ++i)
		{
			// Every entry of showHideObjects must already be a key in visibleItems, or this lookup
			// throws.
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
		
		if(commit)
		{ saveDataManager.CommitData(); }
	}
}
