/*
 * Runs two drag-and-drop key puzzles inside an I-spy scene. Each KeyItem pairs a draggable
 * itemToFind with a foundItem; dropping a piece so its on-screen rectangle overlaps its set's base
 * hides the piece and shows the found version, and when every found version of a set is visible
 * that set is solved. Awake registers all pieces and both bases in visibleItems, which the drop,
 * solve and save code read by Transform. Solving the second set reveals puzzle2Object as a
 * collectable, and the scene only counts as finished once it has been picked up. PuzzleInit
 * restores or creates SaveData and SaveGame writes it back.
 */
using System;
using UnityEngine;

public class EyeSpyKeys : EyeSpyBase {

    public SoundID puzzle1PieceSound;
    public SoundID puzzle1SolvedSound;
    public SoundID puzzle2PieceSound;
    public SoundID puzzle2SolvedSound;

	/// <summary>
	/// First set, placed on puzzleBase; its completion shows puzzleObject.
	/// </summary>
	public KeyItem[] puzzleItems;
    public Transform puzzleBase;

    public Transform puzzle2Object;
    public bool puzzle2Solved;
    /// <summary>
    /// Second set, placed on puzzle2Base; its completion shows puzzle2Object.
    /// </summary>
    public KeyItem[] puzzle2Items;
    public Transform puzzle2Base;
    public ParticleSystem puzzle2SolvedEffect;

	/// <summary>
	/// Saved snapshot; found flags are indexed like puzzleItems and puzzle2Items, the other arrays
	/// like showHideObjects, pairs and collectableItems.
	/// </summary>
	private class SaveData {
		public bool[] puzzleItemsFound;
        public bool[] puzzle2ItemsFound;

        public bool puzzleSolved;
        public bool puzzle2Solved;

        public bool[] renderedObjects;
        public bool[] pairsMatchState;
        public int[] collectableItemsStates;
	}
	
	/// <summary>
	/// Start position of the piece being dragged, set when a drag begins and shared by both sets
	/// for the return tween.
	/// </summary>
	private Vector3 puzzleItemOriginalPosition;
	private Holoville.HOTween.TweenParms tweenParams;
	
	private SaveData saveData;
	private CustomDataManager<SaveData> saveDataManager;
	
    protected override void Awake() {
        base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create (unitName, master);
		
        // Pieces are added only when absent, so a Transform used twice is registered once; each
        // entry starts from the renderer's current enabled state.
        for (int i = 0; i < puzzle2Items.Length; i++) {
            if (!visibleItems.ContainsKey (puzzle2Items [i].foundItem))
                visibleItems.Add (puzzle2Items [i].foundItem, puzzle2Items [i].foundItem.renderer.enabled);
            if (!visibleItems.ContainsKey (puzzle2Items [i].itemToFind))
                visibleItems.Add (puzzle2Items [i].itemToFind, puzzle2Items [i].itemToFind.renderer.enabled);
        }
        visibleItems.Add(puzzle2Base, puzzle2Base.renderer.enabled);
        for (int i = 0; i < puzzleItems.Length; i++) {
            if (!visibleItems.ContainsKey (puzzleItems [i].foundItem))
                visibleItems.Add (puzzleItems [i].foundItem, puzzleItems [i].foundItem.renderer.enabled);
            if (!visibleItems.ContainsKey (puzzleItems [i].itemToFind))
                visibleItems.Add (puzzleItems [i].itemToFind, puzzleItems [i].itemToFind.renderer.enabled);
        }
        visibleItems.Add(puzzleBase, puzzleBase.renderer.enabled);
    }

	public override bool PuzzleInit (int state) {
        EnableISpyPanel ();
		saveData = saveDataManager.LoadData ();
		
		if (saveData != null) {
            // A solved set skips the per-piece restore and lets UpdatePuzzleState hide everything;
            // otherwise each saved flag shows either the found version or the draggable, never
            // both.
            puzzleSolved = saveData.puzzleSolved;
            if (puzzleSolved) {
                UpdatePuzzleState();
            } else {
                // These loops run to the saved array length, so saved data must not be longer than
                // the current piece arrays.
                for (int i = 0; i < saveData.puzzleItemsFound.Length; i++) {
                    ShowObject(puzzleItems[i].foundItem, saveData.puzzleItemsFound[i], true, false);
                    ShowObject(puzzleItems[i].itemToFind, !saveData.puzzleItemsFound[i], true, false);
                }
            }
            puzzle2Solved = saveData.puzzle2Solved;
            if (puzzle2Solved) {
                UpdatePuzzle2State();
            } else {
                for (int i = 0; i < saveData.puzzle2ItemsFound.Length; i++) {
                    ShowObject(puzzle2Items[i].foundItem, saveData.puzzle2ItemsFound[i], true, false);
                    ShowObject(puzzle2Items[i].itemToFind, !saveData.puzzle2ItemsFound[i], true, false);
                }
            }
            for (int i = 0; i < showHideObjects.Count; i++) {
                ShowObject(showHideObjects[i], saveData.renderedObjects[i], true, false);
            }
			for (int i = 0; i < collectableItems.Length; i++) {
                collectableItems[i].state = (Interface.ISpyObjectState)saveData.collectableItemsStates[i];
			}
			for (int i = 0; i < pairs.Length; i++) {
                pairs[i].matched = saveData.pairsMatchState[i];
			}
		}
		else {
			// First visit: show every draggable, hide every found version and the pair objects,
			// then let both update methods hide the unsolved reward objects before committing.
			saveData = new SaveData();
            saveDataManager.InitNewData(saveData);
            for (int i = 0; i < puzzleItems.Length; i++) {
                ShowObject(puzzleItems[i].foundItem, false);
                ShowObject(puzzleItems[i].itemToFind);
            }
            for (int i = 0; i < puzzle2Items.Length; i++) {
                ShowObject(puzzle2Items[i].foundItem, false);
                ShowObject(puzzle2Items[i].itemToFind);
            }
            for (int i = 0; i < pairs.Length; i++) {
                Pair pair = pairs[i];
                for (int j = 0; j < pair.showObjects.Length; j++) {
                    ShowObject(pair.showObjects[j], false);
                }
                if (pair.replacePrimaryWith != null) {
                    ShowObject(pair.replacePrimaryWith, false);
                }
			}
            UpdatePuzzleState();
            UpdatePuzzle2State();
            SaveGame(true);
		}

        AddCollectableItemsToPanel();

        // Input is grabbed only when the InputHelper singleton exists.
        if (InputHelper.Instance != null) {
            InputHelper.Instance.GrabInput (this);
        }
		
		return true;
	}

    /// <summary>
    /// Shows puzzleObject only once solved; then both versions of every piece and the base are
    /// hidden, leaving only the reward.
    /// </summary>
    private void UpdatePuzzleState() {
        ShowObject(puzzleObject, puzzleSolved, false, false);
        if ( puzzleSolved ) {
            for ( int i = 0; i < puzzleItems.Length; i++ ) {
                ShowObject(puzzleItems[i].foundItem, false, false, false);
                ShowObject(puzzleItems[i].itemToFind, false, false, false);
            }
            ShowObject(puzzleBase, false, false, false);
        }
    }

    /// <summary>
    /// Same as UpdatePuzzleState for the second set.
    /// </summary>
    private void UpdatePuzzle2State() {
        ShowObject(puzzle2Object, puzzle2Solved, false, false);
        if (puzzle2Solved) {
            for (int i = 0; i < puzzle2Items.Length; i++) {
                ShowObject(puzzle2Items[i].foundItem, false, false, false);
                ShowObject(puzzle2Items[i].itemToFind, false, false, false);
            }
            ShowObject(puzzle2Base, false, false, false);
        }
    }

    protected override bool isSingleHitObject(Transform hitObject) {
        bool result = false;
        // puzzle2Object is collected only after the second set is solved and AllowedToPickObject
        // agrees; until then a hit on it returns false and is not passed to the common handler.
        if (hitObject == puzzle2Object) {
            if (puzzle2Solved && AllowedToPickObject(hitObject)) {
				TryChangeCollectableItemState(hitObject, Interface.ISpyObjectState.Collected);
				ShowObject(hitObject, false, false, true);
                result = true;
			}
        }
        else {
            result = isCommonSingleHitObject(hitObject);
        }
		
        return result;
    }

    /// <summary>
    /// Only draggable pieces match, so found versions and other objects are not dragged.
    /// </summary>
    protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrag(Transform hitObject, Vector3 mousePosition) {
        KeyItem item = FindPuzzleItemByTransform(hitObject);
        KeyItem item2 = FindPuzzle2ItemByTransform(hitObject);
        if (item != null) {
            puzzleItemOriginalPosition = item.itemToFind.position;
            InputHelper.ObjectConversionInfo info = InputHelper.ObjectConversionInfo.Construct(master.cam, item.itemToFind);
            // The conversion point is the pointer's world position plus the camera-to-piece vector
            // scaled by topZMult; for a piece 10 units ahead of the camera and a topZMult of 0.2
            // it shifts 2 units along that line.
            Vector3 result = info.GetPosition(mousePosition) + (item.itemToFind.position - master.cam.transform.position) * topZMult;
            InputHelper.ActionInfo ai = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, item.itemToFind.gameObject, true);
            ai.useCustomConvertionInfo = true;
            InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, result));
            return ai;
        }
        else if (item2 != null) {
            puzzleItemOriginalPosition = item2.itemToFind.position;
            InputHelper.ObjectConversionInfo info = InputHelper.ObjectConversionInfo.Construct(master.cam, item2.itemToFind);
            Vector3 result = info.GetPosition(mousePosition) + (item2.itemToFind.position - master.cam.transform.position) * topZMult;
            InputHelper.ActionInfo ai = InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, item2.itemToFind.gameObject, true);
            ai.useCustomConvertionInfo = true;
            InputHelper.Instance.SetObjectConversionInfo(InputHelper.ObjectConversionInfo.Construct(master.cam, result));
            return ai;
        }
        // Neither set owns this object, so the drag is skipped.
        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
    }

    /// <summary>
    /// Overlap is judged between collider bounds projected to screen rectangles, so it is tested in
    /// 2D as seen by master.cam. A drop only counts while the piece and its base are visible;
    /// anything else sends the piece back, and either way the input is reported as a Hit.
    /// </summary>
    protected override InputHelper.ActionInfo TryDraggablePuzzleItemDrop(GameObject draggableObject, Ray ray) {
        KeyItem item = FindPuzzleItemByTransform(draggableObject.transform);
        KeyItem item2 = FindPuzzle2ItemByTransform(draggableObject.transform);
        if (item != null) {
            Bounds rectBounds = draggableObject.collider.bounds;
            Bounds basicRectBounds = puzzleBase.collider.bounds;
            Rect rect = ToScreenSpace(rectBounds, master.cam);
            Rect basicRect = ToScreenSpace(basicRectBounds, master.cam);
            if (RectsOverlap(rect, basicRect) && visibleItems[draggableObject.transform] && visibleItems[puzzleBase]) {
                AudioManager.InvokePlay (puzzle1PieceSound);
                // This visibility swap is what CheckPuzzleSolved reads to count placed pieces.
                ShowObject(item.itemToFind, false, false);
                ShowObject(item.foundItem, true, false, true);
                CheckPuzzleSolved();
            }
            else {
                ReturnDraggablePuzzleItem(item.itemToFind);
            }
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null, false);
        }
        else if (item2 != null) {
            Bounds rectBounds = draggableObject.collider.bounds;
            Bounds basicRectBounds = puzzle2Base.collider.bounds;
            Rect rect = ToScreenSpace(rectBounds, master.cam);
            Rect basicRect = ToScreenSpace(basicRectBounds, master.cam);
            if (RectsOverlap(rect, basicRect) && visibleItems[draggableObject.transform] && visibleItems[puzzle2Base]) {
                AudioManager.InvokePlay (puzzle2PieceSound);
                ShowObject(item2.itemToFind, false, false);
                ShowObject(item2.foundItem, true, false, true);
                CheckPuzzle2Solved();
            }
            else {
                // A missed drop tweens the piece back to where the drag began.
                ReturnDraggablePuzzleItem(item2.itemToFind);
            }
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null, false);
        }
        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
    }
	
	/// <summary>
	/// The scene is locked only while the return tween runs, and its completion callback unlocks
	/// it. Vector3.zero counts as "no stored position", so a piece that starts at the origin is not
	/// tweened back.
	/// </summary>
	private void ReturnDraggablePuzzleItem(Transform item) {
		if (visibleItems[item] && puzzleItemOriginalPosition != Vector3.zero) {
			master.gameSceneLock.IsLocked = true;
			// One TweenParms with AutoKill is built on first use and reused for every return
			// tween.
			if (tweenParams == null) {
				tweenParams = new Holoville.HOTween.TweenParms();
				tweenParams.AutoKill(true);
			}
            // The piece moves back over 0.3 seconds; the completion callback then unlocks the
            // scene.
            Holoville.HOTween.HOTween.To(item, 0.3f, tweenParams.NewProp("position", new Holoville.HOTween.Plugins.Core.PlugVector3(puzzleItemOriginalPosition)).OnComplete(OnReturnDraggablePuzzleItemCompleteCallback));
		}
	}
	
	private void OnReturnDraggablePuzzleItemCompleteCallback() {
		master.gameSceneLock.IsLocked = false;
	}
	
	/// <summary>
	/// Matches only itemToFind, so found versions never count as draggable pieces.
	/// </summary>
	private KeyItem FindPuzzleItemByTransform(Transform item) {
		KeyItem result = null;
		for (int i = 0; i < puzzleItems.Length; i++) {
			if (puzzleItems[i].itemToFind == item) {
				result = puzzleItems[i];
				break;
			}
		}
		
		return result;
	}

    private KeyItem FindPuzzle2ItemByTransform(Transform item) {
        KeyItem result = null;
        for (int i = 0; i < puzzle2Items.Length; i++) {
            if (puzzle2Items[i].itemToFind == item) {
                result = puzzle2Items[i];
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Saves without committing first so each placed piece persists, and commits only on the solve.
    /// An empty puzzleItems array counts as solved at the first check.
    /// </summary>
    private void CheckPuzzleSolved() {
        bool allPiecesDone = true;
        if (!puzzleSolved) {
			SaveGame();
            for (int i = 0; i < puzzleItems.Length; i++) {
                // Every piece is checked; a single hidden found version keeps the set unsolved.
                if (!visibleItems[puzzleItems[i].foundItem]) {
                    allPiecesDone = false;
                }
            }
            if (allPiecesDone) {
                puzzleSolved = true;
                UpdatePuzzleState();
                AudioManager.InvokePlay (puzzle1SolvedSound);
                OnPuzzleSolved();
				SaveGame(true);
			}
        }
    }

    /// <summary>
    /// Mirrors CheckPuzzleSolved for the second set but ends in OnPuzzle2Solved instead of
    /// OnPuzzleSolved.
    /// </summary>
    private void CheckPuzzle2Solved() {
        bool allPiecesDone = true;
        if (!puzzle2Solved) {
			SaveGame();
            for (int i = 0; i < puzzle2Items.Length; i++) {
                if (!visibleItems[puzzle2Items[i].foundItem]) {
                    allPiecesDone = false;
                }
            }
            if (allPiecesDone) {
                puzzle2Solved = true;
                UpdatePuzzle2State();
                AudioManager.InvokePlay (puzzle2SolvedSound);
                OnPuzzle2Solved();
				SaveGame(true);
			}
        }
    }

    /// <summary>
    /// Marks puzzle2Object as Reachable without further effects, then plays the optional effect.
    /// </summary>
    protected void OnPuzzle2Solved() {
        TryChangeCollectableItemState(puzzle2Object, Interface.ISpyObjectState.Reachable, false);

        if ( puzzle2SolvedEffect != null ) {
            // Clearing and rewinding makes the effect replay from its start even if it played
            // before.
            puzzle2SolvedEffect.Clear();
            puzzle2SolvedEffect.time = 0;
            puzzle2SolvedEffect.Play();
        }
    }
	
	protected override void checkEyeSpyFinished () {
		// The base finish check runs only after the second set is solved and its reward has been
		// hidden by collecting it.
		if (!visibleItems[puzzle2Object] && puzzle2Solved) {
			base.checkEyeSpyFinished ();
		}
	}
	
	// Save/Restore
    protected override void SaveGame(bool commit = false) {
		// Found flag arrays are sized once from the piece counts.
		if (saveData.puzzleItemsFound == null) {
			saveData.puzzleItemsFound = new bool[puzzleItems.Length];
		}
		if (saveData.puzzle2ItemsFound == null) {
			saveData.puzzle2ItemsFound = new bool[puzzle2Items.Length];
		}
        // A solved set saves every piece as found, because UpdatePuzzleState has hidden the found
        // versions whose visibility would otherwise be read.
        saveData.puzzleSolved             = puzzleSolved;
		for (int i = 0; i < puzzleItems.Length; i++) {
            if (puzzleSolved) {
                saveData.puzzleItemsFound[i] = true;
            }
            else {
                saveData.puzzleItemsFound[i] = visibleItems[puzzleItems[i].foundItem];
            }
		}
        saveData.puzzle2Solved             = puzzle2Solved;
		for (int i = 0; i < puzzle2Items.Length; i++) {
            if (puzzle2Solved) {
                saveData.puzzle2ItemsFound[i] = true;
            }
            else {
                saveData.puzzle2ItemsFound[i] = visibleItems[puzzle2Items[i].foundItem];
            }
		}
        // These arrays are reallocated whenever their length differs from the current count.
        if (saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count) {
            saveData.renderedObjects = new bool[showHideObjects.Count];
        }
        for (int i = 0; i < showHideObjects.Count; i++) {
            saveData.renderedObjects[i] = visibleItems[showHideObjects[i]];
        }
		if (saveData.collectableItemsStates == null || saveData.collectableItemsStates.Length != collectableItems.Length) {
			saveData.collectableItemsStates = new int[collectableItems.Length];
		}
		for (int i = 0; i < collectableItems.Length; i++) {
			saveData.collectableItemsStates[i] = (int)collectableItems[i].state;
		}
		if (saveData.pairsMatchState == null || saveData.pairsMatchState.Length != pairs.Length) {
			saveData.pairsMatchState = new bool[pairs.Length];
		}
		for (int i = 0; i < pairs.Length; i++) {
			saveData.pairsMatchState[i] = pairs[i].matched;
		}
		// Without commit only the in-memory SaveData changes.
		if (commit) {
			saveDataManager.CommitData();
		}
	}
}

/// <summary>
/// Serializable so piece pairs can be set in the inspector; itemToFind is dragged, and foundItem is
/// shown in its place once it is dropped on the base.
/// </summary>
[Serializable]
public class KeyItem {
    public Transform itemToFind;
    public Transform foundItem;
}
