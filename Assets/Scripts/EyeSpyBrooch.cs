/*
 * Runs a brooch puzzle inside an I-spy scene: tapping a brooch symbol lights it and appends its
 * index to symbolsQueue, and once seven indices are queued the puzzle is solved if they read 0 to
 * 6 in order. A wrong seven-symbol sequence locks the scene for one second, after which every
 * symbol is cleared. PuzzleInit restores symbols, visibility, collectable states and pair matches
 * from SaveData loaded through CustomDataManager, or builds and commits fresh data on a first
 * visit. SaveGame copies live state into that SaveData and commits only when asked.
 */
using System;
using UnityEngine;

public class EyeSpyBrooch : EyeSpyBase {

    /// <summary>
    /// Saved snapshot; each array is indexed like broochSymbols, showHideObjects, pairs and
    /// collectableItems.
    /// </summary>
    private class SaveData {
        public bool[] broochSymbolsActive;
        public bool puzzleSolved;
        public string symbolsQueue;

        public bool[] renderedObjects;
        public bool[] pairsMatchState;
        public int[] collectableItemsStates;
    }

    public SoundID puzzleActionSound;
    public SoundID puzzleSolvedSound;

    public BroochSymbol[] broochSymbols;
    public Transform broochHider;

    /// <summary>
    /// Lit symbol indices as decimal digits in tap order, so tapping symbol 2 then symbol 0 gives
    /// "20".
    /// </summary>
    private string symbolsQueue = string.Empty;

    private SaveData saveData;
    private CustomDataManager<SaveData> saveDataManager;

    protected override void Awake() {
        base.Awake();

        saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
    }

    public override bool PuzzleInit(int state) {
        EnableISpyPanel();

        // A null result is treated as a first visit.
        saveData = saveDataManager.LoadData();

        // The restore loops read saved arrays by the current counts, so each saved array must be
        // at least that long.
        if ( saveData != null ) {
            for ( int i = 0; i < broochSymbols.Length; i++ ) {
                if ( saveData.broochSymbolsActive[i] )
                    broochSymbols[i].Activated = true;
            }
            symbolsQueue = saveData.symbolsQueue;
            puzzleSolved = saveData.puzzleSolved;
            // A solved puzzle keeps the hider and all symbols hidden on load.
            if ( puzzleSolved ) {
                ShowObject(broochHider, false, true, false);
                for ( int i = 0; i < broochSymbols.Length; i++ ) {
                    ShowObject(broochSymbols[i].transform, false, true, false);
                }
            }
            for ( int i = 0; i < showHideObjects.Count; i++ ) {
                ShowObject(showHideObjects[i], saveData.renderedObjects[i], true, false);
            }
            for ( int i = 0; i < collectableItems.Length; i++ ) {
                collectableItems[i].state = (Interface.ISpyObjectState)saveData.collectableItemsStates[i];
            }
            for ( int i = 0; i < pairs.Length; i++ ) {
                pairs[i].matched = saveData.pairsMatchState[i];
            }
        }
        else {
            // First visit: hide puzzleObject and every pair's extra and replacement objects, then
            // commit so later loads find data.
            saveData = new SaveData();
            saveDataManager.InitNewData(saveData);

            puzzleSolved = false;
            ShowObject(puzzleObject, false);
            
            for ( int i = 0; i < pairs.Length; i++ ) {
                Pair pair = pairs[i];
                for ( int j = 0; j < pair.showObjects.Length; j++ ) {
                    ShowObject(pair.showObjects[j], false);
                }
                if ( pair.replacePrimaryWith != null ) {
                    ShowObject(pair.replacePrimaryWith, false);
                }
            }

            SaveGame(true);
        }

        AddCollectableItemsToPanel();

        if ( InputHelper.Instance != null ) {
            InputHelper.Instance.GrabInput(this);
        }

        return true;
    }

    protected override bool isSingleHitObject(Transform hitObject) {
        bool result = false;

        // Symbol hits are always reported as handled, even when ignored; other hits go to the
        // common handler along with the child named particle.
        BroochSymbol broochSymbol = FindBroochSymbolByTransform(hitObject);
        if ( broochSymbol != null ) {
            int symbolIndex = Array.IndexOf(broochSymbols, broochSymbol);
            // A symbol already in the queue, or any tap after solving, changes nothing.
            if ( symbolsQueue.IndexOf(symbolIndex.ToString(), StringComparison.Ordinal) == -1 && !puzzleSolved ) {
                symbolsQueue += symbolIndex.ToString();
                broochSymbol.Activated = true;
                AudioManager.InvokePlay(puzzleActionSound);
                CheckPuzzleSolved();
            }

            result = true;
        }
        else {
            result = isCommonSingleHitObject(hitObject, hitObject.FindChild("particle"));
        }

        return result;
    }

    private BroochSymbol FindBroochSymbolByTransform(Transform hitObject) {
        BroochSymbol result = null;

        for ( int i = 0; i < broochSymbols.Length; i++ ) {
            if ( broochSymbols[i].transform == hitObject ) {
                result = broochSymbols[i];
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Every tap is saved without a commit, and a sequence is judged only at seven digits. Example:
    /// "0123456" solves, while "0213456" locks the scene and DeactivateSymbols clears and unlocks
    /// it one second later.
    /// </summary>
    private void CheckPuzzleSolved() {
        if ( !puzzleSolved ) {
            SaveGame();
            if ( symbolsQueue.Length == 7 ) {
                if ( symbolsQueue == "0123456" ) {
                    puzzleSolved = true;
                    ShowObject(puzzleObject, puzzleSolved);
                    DeactivateSymbols();
                    AudioManager.InvokePlay(puzzleSolvedSound);
                    // PuzzleSolved hides the hider and the symbols half a second later, while
                    // DeactivateSymbols clears the lit symbols right away.
                    Invoke("PuzzleSolved", 0.5f);
                    OnPuzzleSolved();
                    SaveGame(true);
                }
                else {
                    master.gameSceneLock.IsLocked = true;
                    Invoke("DeactivateSymbols", 1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Runs both after a wrong sequence and right after a solve; it always unlocks the scene and
    /// saves the empty queue without committing.
    /// </summary>
    private void DeactivateSymbols() {
        for ( int i = 0; i < broochSymbols.Length; i++ ) {
            broochSymbols[i].Activated = false;
        }
        symbolsQueue = string.Empty;
        SaveGame();
        master.gameSceneLock.IsLocked = false;
    }

    private void PuzzleSolved() {
        ShowObject(broochHider, false, false, true);
        for ( int i = 0; i < broochSymbols.Length; i++ ) {
            ShowObject(broochSymbols[i].transform, false);
        }
    }

    protected override void SaveGame(bool commit = false) {
        // broochSymbolsActive is sized once; the other arrays are reallocated whenever their
        // length differs from the current count.
        if ( saveData.broochSymbolsActive == null ) {
            saveData.broochSymbolsActive = new bool[broochSymbols.Length];
        }
        for ( int i = 0; i < broochSymbols.Length; i++ ) {
            saveData.broochSymbolsActive[i] = broochSymbols[i].Activated;
        }
        saveData.symbolsQueue = symbolsQueue;
        saveData.puzzleSolved = puzzleSolved;
        if ( saveData.renderedObjects == null || saveData.renderedObjects.Length != showHideObjects.Count ) {
            saveData.renderedObjects = new bool[showHideObjects.Count];
        }
        for ( int i = 0; i < showHideObjects.Count; i++ ) {
            saveData.renderedObjects[i] = visibleItems[showHideObjects[i]];
        }
        if ( saveData.collectableItemsStates == null || saveData.collectableItemsStates.Length != collectableItems.Length ) {
            saveData.collectableItemsStates = new int[collectableItems.Length];
        }
        for ( int i = 0; i < collectableItems.Length; i++ ) {
            saveData.collectableItemsStates[i] = (int)collectableItems[i].state;
        }
        if ( saveData.pairsMatchState == null || saveData.pairsMatchState.Length != pairs.Length ) {
            saveData.pairsMatchState = new bool[pairs.Length];
        }
        for ( int i = 0; i < pairs.Length; i++ ) {
            saveData.pairsMatchState[i] = pairs[i].matched;
        }
        // Without commit only the in-memory SaveData changes.
        if ( commit ) {
            saveDataManager.CommitData();
        }
    }
}
