using System;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using CodeStage.Tools.Extensions;

public class EyeSpyChest: EyeSpyBase
{
	/// <summary>
	/// Each tap turns a disk by this angle, so five taps make a full turn. Every turn is a multiple
	/// of 72, so a target z in DisksPlacedCorrectly (276, 204, 132, each 60 more than a multiple of
	/// 72) is reachable only if the disk's scene rotation starts at 60 plus a multiple of 72.
	/// </summary>
	private const int ROTATION_STEP_ANGLE = 72;
	private class SaveData
	{
		public Quaternion puzzleDisk1Rotation;
		public Quaternion puzzleDisk2Rotation;
		public Quaternion puzzleDisk3Rotation;
		public bool puzzleSolved;
		public bool[] renderedObjects;
		public bool[] pairsMatchState;
		public int[] collectableItemsStates;
	}
	
	/// <summary>
	/// Gets or sets scene's first puzzle left disk instance.
	/// </summary>
	public Transform puzzleDisk1;
	
	/// <summary>
	/// Gets or sets scene's second puzzle middle disk instance.
	/// </summary>
	public Transform puzzleDisk2;
	
	/// <summary>
	/// Gets or sets scene's third puzzle right disk instance.
	/// </summary>
	public Transform puzzleDisk3;
	
	/// <summary>
	/// Gets or sets scene's puzzle box solved animation.
	/// </summary>
	public Animation puzzleSolvedAnimation;
	
	/// <summary>
	/// Gets or sets scene's unlocking disk sound ID.
	/// </summary>
	public SoundID diskRotateSound;
	
	/// <summary>
	/// Gets or sets scene's box opening sound ID.
	/// </summary>
	public SoundID boxOpenSound;
	
	/// <summary>
	/// Gets or sets scene's rotation duration.
	/// </summary>
	public float rotationDuration = 0.3f;
	
	/// <summary>
	/// Gets or sets scene's rotation ease type.
	/// </summary>
	public EaseType rotationEaseType = EaseType.EaseInOutCubic;

	#region private

	TweenParms rotationTweenParams;

	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;

	#endregion

	#region Inherited

	protected override void Awake()
	{
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(this.unitName, master);

		rotationTweenParams = new TweenParms();
		// The tween parameters are shared by all three disks. NewProp is called on every tap, so
		// each tween gets its own target.
		rotationTweenParams.AutoKill(true);
		rotationTweenParams.Ease(rotationEaseType);
		// The solved check runs when a tween completes, so it sees the final angle and not a
		// mid-turn one.
		rotationTweenParams.OnComplete(CheckPuzzleSolved);
	}

	public override bool PuzzleInit(int state = 0)
	{
		EnableISpyPanel();
		
		// The saved arrays are read by index, so their lengths must match the current
		// showHideObjects, collectableItems and pairs.
		saveData = saveDataManager.LoadData();
		if (saveData != null)
		{
			puzzleDisk1.rotation = saveData.puzzleDisk1Rotation;
			puzzleDisk2.rotation = saveData.puzzleDisk2Rotation;
			puzzleDisk3.rotation = saveData.puzzleDisk3Rotation;
			puzzleSolved = saveData.puzzleSolved;
			if (puzzleSolved)
			{
				// Puts the OpenBox clip at its end so a box saved as solved shows open instead of
				// animating again.
				puzzleSolvedAnimation["OpenBox"].normalizedTime = 1.0f;
				puzzleSolvedAnimation.Play();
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
			
			// Don't start the puzzle in the solved state:
			do
			{
				// Range(1, 5) returns 1 to 4, so each pass turns a disk by 72 to 288 degrees.
				// Rotate adds to the current angle, and the loop repeats until the layout is not
				// solved.
				puzzleDisk1.Rotate(0, 0, ROTATION_STEP_ANGLE * UnityEngine.Random.Range(1, 5));
				puzzleDisk2.Rotate(0, 0, ROTATION_STEP_ANGLE * UnityEngine.Random.Range(1, 5));
				puzzleDisk3.Rotate(0, 0, ROTATION_STEP_ANGLE * UnityEngine.Random.Range(1, 5));
			} while (DisksPlacedCorrectly());
			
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
			// The shuffled start is committed at once, so a reload restores the same disk angles.
			SaveGame(true);
		}
		
		AddCollectableItemsToPanel();
		
		if (InputHelper.Instance != null)
			InputHelper.Instance.GrabInput(this);

		return true;
	}
	
	protected override bool isSingleHitObject(Transform hitObject)
	{
		bool result = false;

		if (hitObject == puzzleDisk1 || hitObject == puzzleDisk2 || hitObject == puzzleDisk3)
		{
			// Taps on a disk that is still turning, or on a solved box, are ignored but still
			// consumed.
			if (!HOTween.IsTweening(hitObject) && !puzzleSolved)
			{
				Vector3 v = hitObject.rotation.eulerAngles;
				// The z angle can go past 360 here; the quaternion target wraps it.
				v.z += ROTATION_STEP_ANGLE;
				DynamicManager<AudioManager>.Instance.Play(diskRotateSound);
				HOTween.To(hitObject, rotationDuration, rotationTweenParams.NewProp("rotation", new PlugQuaternion(v)));
			}
			result = true;
		}
		else
		{
			result = isCommonSingleHitObject(hitObject);
		}

		return result;
	}
	#endregion

	#region Private

	
	/// <summary>
	/// Checks whether puzzle is solved.
	/// </summary>
	private void CheckPuzzleSolved()
	{
		if (!puzzleSolved)
		{
			// Each turn is saved without committing; only solving commits.
			SaveGame();
			if (DisksPlacedCorrectly())
			{
				puzzleSolved = true;
				ShowObject(puzzleObject, true);
				puzzleSolvedAnimation.Play();
				DynamicManager<AudioManager>.Instance.Play(boxOpenSound);
				OnPuzzleSolved();
				SaveGame(true);
			}
		}
	}
	
	
	/// <summary>
	/// Checks whether disks placed correctly.
	/// </summary>
	/// <returns><c>true</c> if disks placed correctly; otherwise, <c>false</c>.</returns>
	private bool DisksPlacedCorrectly()
	{
		// eulerAngles.z comes back in 0 to 360. The 1 degree tolerance absorbs float drift from
		// the tweened quaternions.
		return Mathf.Abs(puzzleDisk1.rotation.eulerAngles.z - 276) < 1 &&
			Mathf.Abs(puzzleDisk2.rotation.eulerAngles.z - 204) < 1 &&
				Mathf.Abs(puzzleDisk3.rotation.eulerAngles.z - 132) < 1;
	}

	
	/// <summary>
	/// Captures current puzzle state and stores it to local <see cref="CustomDataManager"/>.
	/// </summary>
	/// <param name="commit">If set to <c>true</c> changes will be flushed to disk permanently.</param>
	protected override void SaveGame(bool commit = false)
	{
		saveData.puzzleDisk1Rotation = puzzleDisk1.rotation;
		saveData.puzzleDisk2Rotation = puzzleDisk2.rotation;
		saveData.puzzleDisk3Rotation = puzzleDisk3.rotation;
		saveData.puzzleSolved = puzzleSolved;
		// The array is reallocated when the list length has changed since the last save.
		if (saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count)
			saveData.renderedObjects = new bool[showHideObjects.Count];
		for (int i = 0; i < showHideObjects.Count; i++)
		{
			// Every entry of showHideObjects must be a key in visibleItems.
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
