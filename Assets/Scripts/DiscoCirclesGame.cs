/*
 * Runs a rotating-disc puzzle in which each disc turns in fixed angle steps and each lamp's state
 * comes from casting a ray and counting the colliders it passes through. A lamp with exactly one
 * hit turns blue, more than one turns it red, and none turns it off; the puzzle counts as solved
 * only when every lamp has exactly one hit. Player input starts a rotation tween, and its
 * completion re-checks the lamps and then saves and tests for a win. Disc rotations are saved and
 * restored by index, so the disc order must stay the same between sessions.
 */
using System.Collections;
using CodeStage.Tools.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using UnityEngine;

public class DiscoCirclesGame : MiniGameBase, IInputSlave
{
    /// <summary>
    /// Holds one rotation per disc, in the order GetComponentsInChildren returned the discs in
    /// Awake.
    /// </summary>
    class SaveData
    {
        public Quaternion[] discRotations;
    }

    /// <summary>
    /// Every layer except 2 and 12; layer 2 is Unity's built-in Ignore Raycast layer.
    /// </summary>
    const int IGNORE_RAYCAST_LAYER_MASK = ~((1 << 12) | (1 << 2));

    /// <summary>
    /// Both the random scramble and each input step turn a disc by multiples of this angle.
    /// </summary>
    public int stepAngleDegrees = 45;
    public float rotationDuration = 0.3f;
    public EaseType rotationEaseType = EaseType.EaseInOutCubic;
    public Transform discsContainer;
    public Transform lightsContainer;
    public float rotationSensevity = 0.4f;
    public Material blueLightMaterial, redLightMaterial;

    MonoBehaviourAugmented[] discs;
    MonoBehaviourAugmented[] lights;

    TweenParms rotationTweenParams;

    /// <summary>
    /// Written by CheckLamps: true only when every lamp got exactly one hit in the latest check.
    /// </summary>
    bool solved;
    /// <summary>
    /// Set only after a player rotation, so lamp checks started by loading, scrambling or a state
    /// change neither save nor test for a win.
    /// </summary>
    bool checkForSolve;

    /// <summary>
    /// Built once in Awake with a fixed origin; CheckLamps only changes its direction for each
    /// lamp.
    /// </summary>
    Ray ray;

    Vector3 rayOrigin;

    SaveData saveData;
    CustomDataManager<SaveData> saveDataManager;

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

        // The lamp rays start two units from the puzzle along -z.
        rayOrigin = transform.position;
        rayOrigin.z += -2;

        saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

        ray = new Ray();
        ray.origin = rayOrigin;

        // Shared by all disc rotation tweens; each of those tweens calls OnDiscRotated when it
        // ends.
        rotationTweenParams = new TweenParms();
        rotationTweenParams.AutoKill(true);
        rotationTweenParams.Ease(rotationEaseType);
        rotationTweenParams.OnComplete(OnDiscRotated);

        ActivateMissingDetail(false, true);

        discs = discsContainer.GetComponentsInChildren<MonoBehaviourAugmented>();
        lights = lightsContainer.GetComponentsInChildren<MonoBehaviourAugmented>();

        // Lamps start hidden and red until the first CheckLamps run sets them.
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].Active = false;
            lights[i].CachedRenderer.material = redLightMaterial;
        }
    }

    public override bool PuzzleInit(int state)
    {
        // State 2 returns at once, so nothing is loaded and input is not grabbed.
        if (state == 2)
        {
            return true;
        }

        saveData = saveDataManager.LoadData();
        if (saveData != null)
        {
            // Rotations are applied by index, so the saved array must match the current disc count
            // and order.
            for (int i = 0; i < discs.Length; i++)
            {
                discs[i].CachedTransform.rotation = saveData.discRotations[i];
            }

            StartCoroutine(CheckLamps());
        }
        else
        {
            saveData = new SaveData();
            saveDataManager.InitNewData(saveData);

            // Randomize runs synchronously up to its first yield, so the save below stores the
            // rotations from the first random pass.
            StartCoroutine(Randomize());

            SaveGame(true);
        }

        if (state == 0)
        {
            ActivateMissingDetail(false, true);
        }
        else if (state == 1)
        {
            ActivateMissingDetail(true, true);
        }

        if (InputHelper.Instance != null)
        {
            InputHelper.Instance.GrabInput(this);
        }

        return true;
    }

    IEnumerator Randomize()
    {
        // The scene stays locked until a scramble is found that leaves at least one lamp without
        // exactly one hit.
        master.gameSceneLock.IsLocked = true;
        solved = true;
        do
        {
            for (int i = 0; i < discs.Length; i++)
            {
                // Integer Random.Range excludes its upper bound, so each disc turns 1 to 359
                // steps; with 45 degrees, 8 steps make 360 and leave a disc where it was.
                discs[i].CachedTransform.Rotate(0, 0, stepAngleDegrees * Random.Range(1, 360));
            }

            // Waiting for the whole lamp check makes solved reflect this pass before the loop
            // condition reads it.
            yield return StartCoroutine(CheckLamps());
        }
        while (solved);
        master.gameSceneLock.IsLocked = false;
    }

    public override void OnPuzzleStateChanged(int newState, string unitName)
    {
        // Entering state 1 reveals the missing detail, refreshes the lamps and commits the save.
        if (newState == 1)
        {
            ActivateMissingDetail(true, false);
            StartCoroutine(CheckLamps());
            saveDataManager.CommitData();
        }
    }

    public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
    {
        // All input is skipped until the missing detail has been found.
        if (!missingDetailFound)
        {
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
        }

        // mouse or finger isn't over any game object, so checking for puzzle pieces manually
        if (obj == null)
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, LAYER_MASK))
            {
                var hitTr = hit.transform;
                if (hitTr != null)
                {
                    // Only direct children of the discs container, or the missing detail, count as
                    // discs.
                    if (hitTr.parent == discsContainer || hitTr == missingDetail)
                    {
                        // A hit on the missing detail is turned into a hit on its parent.
                        if (hitTr == missingDetail.transform)
                        {
                            hitTr = hitTr.parent;
                        }

                        AudioManager.InvokePlay(actionSound);
                        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Rotate, hitTr.gameObject);
                    }
                }
            }
        }
        else // disc was hit
        {
            if (obj.transform.parent == discsContainer || obj.transform == missingDetail)
            {
                // The current angle is first snapped to the nearest step, e.g. z 47 with 45-degree
                // steps gives round(1.04) * 45 = 45.
                var rotation = obj.transform.rotation.eulerAngles;
                rotation.z = Mathf.Round(rotation.z / stepAngleDegrees) * stepAngleDegrees;
                // In the PreDrag phase one step is added when scrnHeightNormPos.x is zero or less
                // and subtracted otherwise, so 45 becomes 90 or 0; in other phases the tween only
                // settles the disc on the snapped angle.
                if (InputHelper.Instance.Phase == InputHelper.InputPhase.PreDrag)
                {
                    rotation.z = scrnHeightNormPos.x <= 0 ? rotation.z + stepAngleDegrees : rotation.z - stepAngleDegrees;
                }
                
                // The scene stays locked until OnDiscRotated runs at the end of this tween.
                HOTween.To(obj.transform, rotationDuration, rotationTweenParams.NewProp("rotation", new PlugQuaternion(rotation)));
                master.gameSceneLock.IsLocked = true;
                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
            }
        }

        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
    }

    void OnDiscRotated(TweenEvent e)
    {
        master.gameSceneLock.IsLocked = false;
        // Flagging checkForSolve makes the lamp check started next save and test for a win.
        checkForSolve = true;
        StartCoroutine(CheckLamps());
    }

    IEnumerator CheckLamps()
    {
        master.gameSceneLock.IsLocked = true;

        // otherwise Physics.RaycastAll will fail immediately after sequence creation
        yield return new WaitForFixedUpdate();
        // Starts as solved; any lamp without exactly one hit clears it.
        solved = true;
        for (int i = 0; i < lights.Length; i++)
        {
            var lamp = lights[i];

            // The lamp's local z angle, offset by -120 degrees, picks the ray direction; e.g. a
            // lamp at 0 gives -120 degrees, putting targetPos at (-0.5, -0.866) from the centre.
            float angle = -lamp.CachedTransform.localRotation.eulerAngles.z - 120f;
            float angleRad = angle * Mathf.Deg2Rad;

            Vector3 targetPos = transform.position;
            targetPos.x += Mathf.Cos(angleRad);
            targetPos.y += Mathf.Sin(angleRad);
            targetPos.z += -2;

            // Both points carry the same -2 z offset, so the direction lies in the XY plane and
            // points away from targetPos: (0.5, 0.866, 0) in the example above.
            ray.direction = rayOrigin - targetPos;

            // Casts up to 1000 units, ignoring layers 2 and 12.
            RaycastHit[] currentHits = Physics.RaycastAll(ray, 1000, IGNORE_RAYCAST_LAYER_MASK);
            var hitsCount = currentHits.Length;
            if (hitsCount > 0)
            {
                // Exactly one hit lights the lamp blue; more than one lights it red and marks the
                // puzzle unsolved.
                if (hitsCount == 1)
                {
                    lamp.Active = true;
                    lamp.CachedRenderer.material = blueLightMaterial;
                }
                else
                {
                    lamp.Active = true;
                    lamp.CachedRenderer.material = redLightMaterial;
                    solved = false;
                }
            }
            else
            {
                // No hit turns the lamp off and also marks the puzzle unsolved.
                lamp.Active = false;
                solved = false;
            }
        }
        master.gameSceneLock.IsLocked = false;

        if (checkForSolve)
        {
            checkForSolve = false;
            CheckPuzzleSolved();
        }
    }

    void CheckPuzzleSolved()
    {
        // Saves without committing after every completed player rotation.
        SaveGame();

        if (solved)
        {
            PuzzleSolved();
        }
    }
    protected void SaveGame(bool commit = false)
    {
        if (saveData != null)
        {
            // The array is created at the disc count on the first save.
            if (saveData.discRotations == null)
            {
                saveData.discRotations = new Quaternion[discs.Length];
            }

            for (int i = 0; i < discs.Length; i++)
            {
                saveData.discRotations[i] = discs[i].CachedTransform.rotation;
            }

            // Only a true commit argument writes through the save manager here.
            if (commit)
            {
                saveDataManager.CommitData();
            }
        }
    }

    protected override void PrepareForSkip()
    {
        // Running rotation tweens are killed so they do not fight the skip tweens.
        for (int i = 0; i < discs.Length; i++)
        {
            HOTween.Kill(discs[i].transform);
        }

        var sequence = new Sequence(new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true));
        var parms = new TweenParms();
        parms.AutoKill(true);
        parms.Ease(rotationEaseType);
        for (int i = 0; i < discs.Length; i++)
        {
            // Every tween is inserted at time 0, so all discs turn to zero rotation together over
            // 2 seconds.
            sequence.Insert(0, HOTween.To(discs[i].transform, 2f, parms.NewProp("rotation", new PlugQuaternion(Quaternion.Euler(0, 0, 0)))));
        }
        // Appended after the rotations, so the lamps go blue once the discs arrive;
        // AfterPuzzleSkipped follows when the sequence completes.
        sequence.AppendCallback(activateAllLamps);
        sequence.Play();
    }

    void activateAllLamps()
    {
        // Sets every lamp blue directly, without raycasting.
        for (int i = 0; i < lights.Length; i++)
        {
            var lamp = lights[i];
            lamp.Active = true;
            lamp.CachedRenderer.material = blueLightMaterial;
        }
    }
}
