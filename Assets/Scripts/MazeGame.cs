/*
 * Runs a tile-rotation puzzle of 30 cells: each click turns a cell a quarter turn, and the layout
 * is saved and tested for a solved pattern after every turn. PuzzleInit restores saved rotations
 * or randomizes them to quarter turns, restores skip state and registers for input. OnInputEvent
 * starts rotation and scale tweens and locks the scene; CheckPuzzleSolved runs when the rotation
 * finishes, unlocking, recording rotations and testing the pattern. PrepareForSkip animates every
 * cell into a solved orientation before AfterPuzzleSkipped runs.
 */
using UnityEngine;
using CodeStage.Tools.Extensions;
using CodeStage.Tools.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class MazeGame : MiniGameBase, IInputSlave
{
    /// <summary>
    /// Indexed by fixed position; PuzzleInit, UpdateSaveData and CheckPuzzleSolved assume at least
    /// 30 entries.
    /// </summary>
    public MonoBehaviourAugmented[] cells;

    public float rotationDuration = 0.3f;
    public EaseType rotationEaseType = EaseType.EaseInOutCubic;

    public EaseType scaleEaseType = EaseType.EaseInOutCubic;

    /// <summary>
    /// Built once in Awake and reused for every click, with NewProp supplying each tween's target.
    /// </summary>
    private TweenParms rotationTweenParams;
    private TweenParms scaleTweenParams;

    private SaveData saveData;
    private CustomDataManager<SaveData> saveDataManager;

    /// <summary>
    /// Persisted state: one quaternion per cell, in the same order as cells.
    /// </summary>
    private class SaveData
    {
        public Quaternion[] cellsRotations;
    }

    /// <summary>
    /// Releases input so a disabled unit stops receiving OnInputEvent calls.
    /// </summary>
    void OnDisable()
    {
        if (InputHelper.Instance != null)
        {
            InputHelper.Instance.ReleaseInput(this);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Keyed by unitName and master, so each puzzle unit keeps its own save.
        saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

        cachedTransform = transform;

        // AutoKill frees each tween when it completes; easing is read here in Awake, so changing
        // the public ease fields later does not affect clicks.
        rotationTweenParams = new TweenParms();
        rotationTweenParams.AutoKill(true);
        rotationTweenParams.Ease(rotationEaseType);

        scaleTweenParams = new TweenParms();
        scaleTweenParams.AutoKill(true);
        scaleTweenParams.Ease(scaleEaseType);
    }

    public override bool PuzzleInit(int state)
    {
        // A null result means no save exists yet, which triggers the random start below.
        saveData = saveDataManager.LoadData();

        if (saveData != null)
        {
            for (int i = 0; i < 30; i++)
            {
                // The saved array must hold 30 rotations; every cell is put back at z -1.
                cells[i].CachedTransform.rotation = saveData.cellsRotations[i];
                cells[i].CachedTransform.SetPositionZ(-1);
            }
        }
        else
        {
            saveData = new SaveData();
            saveDataManager.InitNewData(saveData);

            for (int i = 0; i < 30; i++)
            {
                // Rotate adds a multiple of 90 to the current rotation; e.g. a roll of 200 gives
                // 200/90 = 2.22, rounded to 2, so 180 degrees.
                cells[i].CachedTransform.Rotate(0, 0, AlignToGrid(Random.Range(0f, 360f), 90f));
                cells[i].CachedTransform.SetPositionZ(-1);
            }
            // The random layout is recorded and committed at once so a reload shows the same
            // puzzle.
            UpdateSaveData();
            saveDataManager.CommitData();
        }

        // restore skip state
        if (state == (int)PuzzleState.missingDetail)
        {
            ActivateMissingDetail(false, true);
        }
        else if (state == (int)PuzzleState.solved)
        {
            ActivateMissingDetail(true, true);
        }

        // register game as input slave
        if (InputHelper.Instance != null)
        {
            InputHelper.Instance.GrabInput(this, null);
        }

        return true;
    }

    public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
    {
        // Until the missing detail is found, clicks pass through as Skip and no cell turns.
        if (missingDetailFound == false)
        {
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
        }

        RaycastHit hitInfo;
        // Handles only clicks without a pre-resolved object, doing its own raycast against
        // LAYER_MASK.
        if (obj == null)
        {
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, LAYER_MASK))
            {
                Transform t = hitInfo.transform;

                // Accepts only hits whose grandparent is this unit's transform.
                if (t != null && t.parent.parent == cachedTransform)
                {
                    // A cell still turning ignores the click, which falls through to Skip.
                    if (!HOTween.IsTweening(t))
                    {
                        // Targets are the current z angle plus 90, and x and y scale plus 0.4.
                        Vector3 end1 = t.rotation.eulerAngles;
                        end1.z += 90;

                        Vector3 end2 = t.localScale;
                        end2.x += 0.4f;
                        end2.y += 0.4f;

                        for (int i = 0; i < 30; i++)
                        {
                            Vector3 p = cells[i].CachedTransform.position;
                            p.Set(cells[i].CachedTransform.position.x, cells[i].CachedTransform.position.y, -1);
                        }

                        // Offsets the turning cell by 0.1 along local z during the tween;
                        // CheckPuzzleSolved moves it back by the same amount.
                        t.Translate(0, 0, 0.1f);

                        // The scene lock stays on until CheckPuzzleSolved runs at rotation
                        // completion.
                        master.gameSceneLock.IsLocked = true;
                        AudioManager.InvokePlay(actionSound);

                        // The cell is passed as the OnComplete parameter so CheckPuzzleSolved can
                        // undo the offset on that same cell.
                        HOTween.To(t, rotationDuration, rotationTweenParams.NewProp("rotation", new PlugQuaternion(end1)).OnComplete(CheckPuzzleSolved, t));
                        // Half duration with two Yoyo loops grows and shrinks over the full
                        // rotationDuration, e.g. 0.15 s each way for the default 0.3.
                        HOTween.To(t, rotationDuration / 2, scaleTweenParams.NewProp("localScale", new PlugVector3(end2)).Loops(2, LoopType.Yoyo));

                        // return like hit to prevent all other units from receiving action
                        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null, false);
                    }
                }
            }
        }

        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
    }

    public override void OnPuzzleStateChanged(int newState, string unitName)
    {
        if (newState == (int)PuzzleState.solved)  // if missing detail taken from this unit
        {
            ActivateMissingDetail(true, false);
            // Commits saveData, which holds the rotations recorded by the last UpdateSaveData.
            saveDataManager.CommitData();
        }
    }

    void CheckPuzzleSolved(TweenEvent e)
    {
        // Unlocks first so input resumes whether or not the pattern is solved.
        master.gameSceneLock.IsLocked = false;

        object[] parms = e.parms;
        Transform t = parms[0] as Transform;

        if (t != null)
        {
            t.Translate(0, 0, -0.1f);
        }

        // Only updates saveData in memory; PuzzleInit and OnPuzzleStateChanged are what commit it.
        UpdateSaveData();

        // Solved only when cell 22 is Active and 26 listed cells sit at 0 degrees, with cells 7,
        // 20, 21, 17, 10, 9, 3 and 4 also accepting 180; cells 6, 16, 24 and 29 are not checked.
        // Angles are rounded to whole degrees, e.g. 179.6 counts as 180.
        if (cells[22].Active == true)
        {
            if (Mathf.RoundToInt(cells[0].CachedTransform.rotation.eulerAngles.z) == 0)
            {
                if (Mathf.RoundToInt(cells[1].CachedTransform.rotation.eulerAngles.z) == 0)
                {
                    if (Mathf.RoundToInt(cells[7].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[7].CachedTransform.rotation.eulerAngles.z) == 180)
                    {
                        if (Mathf.RoundToInt(cells[13].CachedTransform.rotation.eulerAngles.z) == 0)
                        {
                            if (Mathf.RoundToInt(cells[12].CachedTransform.rotation.eulerAngles.z) == 0)
                            {
                                if (Mathf.RoundToInt(cells[18].CachedTransform.rotation.eulerAngles.z) == 0)
                                {
                                    if (Mathf.RoundToInt(cells[19].CachedTransform.rotation.eulerAngles.z) == 0)
                                    {
                                        if (Mathf.RoundToInt(cells[25].CachedTransform.rotation.eulerAngles.z) == 0)
                                        {
                                            if (Mathf.RoundToInt(cells[26].CachedTransform.rotation.eulerAngles.z) == 0)
                                            {
                                                if (Mathf.RoundToInt(cells[20].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[20].CachedTransform.rotation.eulerAngles.z) == 180)
                                                {
                                                    if (Mathf.RoundToInt(cells[14].CachedTransform.rotation.eulerAngles.z) == 0)
                                                    {
                                                        if (Mathf.RoundToInt(cells[15].CachedTransform.rotation.eulerAngles.z) == 0)
                                                        {
                                                            if (Mathf.RoundToInt(cells[21].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[21].CachedTransform.rotation.eulerAngles.z) == 180)
                                                            {
                                                                if (Mathf.RoundToInt(cells[27].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                {
                                                                    if (Mathf.RoundToInt(cells[28].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                    {
                                                                        if (Mathf.RoundToInt(cells[22].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                        {
                                                                            if (Mathf.RoundToInt(cells[23].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                            {
                                                                                if (Mathf.RoundToInt(cells[17].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[17].CachedTransform.rotation.eulerAngles.z) == 180)
                                                                                {
                                                                                    if (Mathf.RoundToInt(cells[11].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                                    {
                                                                                        if (Mathf.RoundToInt(cells[10].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[10].CachedTransform.rotation.eulerAngles.z) == 180)
                                                                                        {
                                                                                            if (Mathf.RoundToInt(cells[9].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[9].CachedTransform.rotation.eulerAngles.z) == 180)
                                                                                            {
                                                                                                if (Mathf.RoundToInt(cells[8].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                                                {
                                                                                                    if (Mathf.RoundToInt(cells[2].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                                                    {
                                                                                                        if (Mathf.RoundToInt(cells[3].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[3].CachedTransform.rotation.eulerAngles.z) == 180)
                                                                                                        {
                                                                                                            if (Mathf.RoundToInt(cells[4].CachedTransform.rotation.eulerAngles.z) == 0 || Mathf.RoundToInt(cells[4].CachedTransform.rotation.eulerAngles.z) == 180)
                                                                                                            {
                                                                                                                if (Mathf.RoundToInt(cells[5].CachedTransform.rotation.eulerAngles.z) == 0)
                                                                                                                {
                                                                                                                    // Reached only when every check above passes; any
                                                                                                                    // failing cell ends the test without feedback.
                                                                                                                    PuzzleSolved();
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void UpdateSaveData()
    {
        // Before PuzzleInit assigns saveData, nothing is recorded.
        if (saveData != null)
        {
            if (saveData.cellsRotations == null)
            {
                // Allocated on first use for the fresh SaveData created in PuzzleInit.
                saveData.cellsRotations = new Quaternion[30];
            }

            for (int i = 0; i < 30; i++)
            {
                saveData.cellsRotations[i] = cells[i].CachedTransform.rotation;
            }
        }
    }

    private float AlignToGrid(float input, float step)
    {
        // Rounds to the nearest multiple of step; e.g. 50 with step 90 gives 0.56, rounded to 1,
        // so 90.
        return Mathf.Round(input / step) * step;
    }

    protected override void PrepareForSkip()
    {
        for (int i = 0; i < cells.Length; i++)
        {
            // Stops any click animation so the skip tweens alone drive every cell.
            HOTween.Kill(cells[i].transform);
        }

        // With 30 cells, AfterPuzzleSkipped runs after the last cell starts at 2.9 s and finishes
        // its 1 s animations at 3.9 s.
        Sequence seq = new Sequence(new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true));

        TweenParms p1 = new TweenParms();
        p1.AutoKill(true);
        p1.Ease(EaseType.EaseInOutCubic);

        TweenParms p2 = new TweenParms();
        p2.AutoKill(true);
        p2.Ease(rotationEaseType);

        TweenParms p3 = new TweenParms();
        p3.AutoKill(true);
        p3.Ease(scaleEaseType);

        Vector3 normalScale = new Vector3(1f, 1f, 1f);
        Vector3 zBounce = new Vector3(1.4f, 1.4f, 1f);

        Vector3 startPoint = new Vector3(0f, 0f, 0f);
        Vector3 endPoint = new Vector3(0f, 0f, 360f);

        for (int i = 0; i < cells.Length; i++)
        {
            MonoBehaviourAugmented currCell = cells[i];
            Vector3 currCellEuler = currCell.transform.rotation.eulerAngles;

            // retract marks a cell already solved: at 0, or at 180 for the eight cells whose check
            // also accepts 180; such a cell spins a full relative 360 and ends where it started.
            bool retract = false;
            if (!currCellEuler.z.EqualsInaccurate(0))
            {
                if (i == (7) ||
                    i == (20) ||
                    i == (21) ||
                    i == (17) ||
                    i == (10) ||
                    i == (9) ||
                    i == (3) ||
                    i == (4))
                {
                    if (currCellEuler.z.EqualsInaccurate(180))
                    {
                        retract = true;
                    }
                }
            }
            else
            {
                retract = true;
            }

            // Each cell starts i/10 s after the first; its z is set instantly to -1 + i/100, e.g.
            // cell 5 at -0.95.
            seq.Insert(i / 10.0f, HOTween.To(currCell.transform, 0f, p2.NewProp("position", new PlugVector3Z(-1 + i / 100.0f))));
            // Scale bounces to 1.4 on x and y over 0.5 s, then back to 1 over the next 0.5 s.
            seq.Insert(i / 10.0f, HOTween.To(currCell.transform, 0.5f, p3.NewProp("localScale", new PlugVector3(zBounce))));
            seq.Insert(i / 10.0f + 0.5f, HOTween.To(currCell.transform, 0.5f, p3.NewProp("localScale", new PlugVector3(normalScale))));

            if (retract)
            {
                seq.Insert(i / 10.0f, HOTween.To(currCell.transform, 1f, p2.NewProp("rotation", new PlugQuaternion(endPoint, true))));
            }
            else
            {
                // A relative turn of 360 - z ends at a full turn, so the cell lands at 0; e.g. z
                // 90 turns 270 more.
                float rotFloat = currCell.transform.rotation.eulerAngles.z;
                startPoint.z = 360 - (rotFloat);
                seq.Insert(i / 10.0f, HOTween.To(currCell.transform, 1f, p2.NewProp("rotation", new PlugQuaternion(startPoint, true))));
            }
        }

        seq.Play();
    }
}
