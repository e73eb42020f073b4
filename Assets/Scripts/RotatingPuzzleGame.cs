/*
 * Runs a rotating-ring puzzle: loose pieces must each be snapped onto a turnable center, and the
 * puzzle counts as solved once no piece is left under the detached container. PuzzleInit restores
 * the saved layout or builds a shuffled one, then grabs input. OnInputEvent then either turns the
 * center in stepAngle increments or tries to attach a clicked piece. Each completed rotation tween
 * and each finished attach tween ends in CheckPuzzleSolved. That call releases the scene lock set
 * when the tween started, copies the current transforms into saveData and tests for the solved
 * state. Input is skipped until the missing detail has been found.
 */
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class RotatingPuzzleGame : MiniGameBase, IInputSlave
{
    /// <summary>
    /// Rotation step in degrees; both the random start angle and every tap snap the center to
    /// multiples of it.
    /// </summary>
    public int stepAngle = 45;
    public float rotationDuration = 0.3f;
    public EaseType rotationEaseType = EaseType.EaseInOutCubic;
    public float rotationSensevity = 0.4f;

    public Transform centerContainer;
    public Transform detachedContainer;
    public Transform[] pieces;

    /// <summary>
    /// Shared by every center-rotation tween; its completion callback is what unlocks the scene and
    /// records the new angle.
    /// </summary>
    private TweenParms tweenParams;
    private Vector3 lastMousePosition;
    private Vector3 dragRotation;

    /// <summary>
    /// Each piece's local rotation as authored, captured in Awake before PuzzleInit can reparent or
    /// move anything; TryAttachPiece and PrepareForSkip treat these as the target orientations.
    /// </summary>
    private Quaternion[] piecesLocalRotations;

    private SaveData saveData;
    private CustomDataManager<SaveData> saveDataManager;

    protected override void Awake()
    {
        base.Awake();
        saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

        tweenParams = new TweenParms();
        tweenParams.AutoKill(true);
        tweenParams.Ease(rotationEaseType);
        tweenParams.OnComplete(CheckPuzzleSolved);
        piecesLocalRotations = new Quaternion[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            piecesLocalRotations[i] = pieces[i].localRotation;
        }
    }

    private void OnDisable()
    {
        if (InputHelper.Instance != null)
        {
            InputHelper.Instance.ReleaseInput(this);
        }
    }

    public override bool PuzzleInit(int state)
    {
        // A non-null result means this puzzle was played before, so the saved layout is restored
        // instead of shuffled.
        saveData = saveDataManager.LoadData();
        if (saveData != null)
        {
            // this state has been played before
            centerContainer.rotation = saveData.rotation;
            // Each loop runs over the saved array's own length, so pieces must hold at least as
            // many entries as were saved.
            for (int i = 0; i < saveData.piecesPositions.Length; i++)
            {
                pieces[i].position = saveData.piecesPositions[i];
            }

            for (int i = 0; i < saveData.piecesRotations.Length; i++)
            {
                pieces[i].rotation = saveData.piecesRotations[i];
            }

            for (int i = 0; i < saveData.attachedPieces.Length; i++)
            {
                if (saveData.attachedPieces[i])
                {
                    pieces[i].parent = centerContainer;
                }
                else
                {
                    pieces[i].parent = detachedContainer;
                }
            }
        }
        else
        {
            saveData = new SaveData();
            saveDataManager.InitNewData(saveData);

            // creating random puzzle state
            Quaternion[] rotations = new Quaternion[pieces.Length];
            Vector3[] positions = new Vector3[pieces.Length];
            for (int i = 0; i < pieces.Length; i++)
            {
                // storing transform params
                pieces[i].parent = detachedContainer;
                // Every piece is moved to the world origin and lifted 0.25 along its own up axis;
                // TryAttachPiece undoes this lift with its -0.25 offset when measuring the target
                // spot.
                pieces[i].position = new Vector3(0, 0, 0);
                pieces[i].Translate(0, 0.25f, 0, Space.Self);
                rotations[i] = pieces[i].rotation;
                positions[i] = pieces[i].position;
            }
            // The shuffle covers indexes 0 to 7, so pieces needs at least eight entries; each
            // piece then takes the position and rotation recorded for another, so pieces swap
            // slots.
            int[] shuffleIndexes = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
            shuffleIndexes.Shuffle();
            for (int i = 0; i < shuffleIndexes.Length; i++)
            {
                pieces[i].position = positions[shuffleIndexes[i]];
                pieces[i].rotation = rotations[shuffleIndexes[i]];
            }

            // random center rotation
            centerContainer.Rotate(0, 0, stepAngle * Random.Range(1, 360));

            // creating saveData
            saveData.rotation = centerContainer.rotation;
            // The center was just turned by stepAngle times an integer from 1 to 359 (the int
            // overload of Random.Range excludes its upper bound), e.g. 3 × 45 = 135 degrees; every
            // piece is saved as detached.
            saveData.attachedPieces = new bool[pieces.Length];
            saveData.piecesRotations = new Quaternion[pieces.Length];
            saveData.piecesPositions = new Vector3[pieces.Length];
            for (int i = 0; i < pieces.Length; i++)
            {
                saveData.attachedPieces[i] = false;
                saveData.piecesRotations[i] = pieces[i].rotation;
                saveData.piecesPositions[i] = pieces[i].position;
            }
            // The new layout is committed at once so a later load restores this exact shuffle.
            saveDataManager.CommitData();
        }

        // State 0 shows the puzzle with the detail still missing, any positive state with it
        // found; a negative state changes neither.
        if (state == 0)
        {
            ActivateMissingDetail(false, true);
        }
        else if (state > 0)
        {
            // detail was found
            ActivateMissingDetail(true, true);
        }

        if (InputHelper.Instance != null)
        {
            // Input stays grabbed until OnDisable releases it.
            InputHelper.Instance.GrabInput(this);
        }

        return true;
    }

    public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
    {
        if (!missingDetailFound)
        {
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
        }

        // A null obj means the input system supplied no target of its own, so a physics ray
        // against LAYER_MASK decides between a piece and the center.
        if (obj == null)
        {
            // no hits at gameobject, trying physics raycast
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, LAYER_MASK))
            {
                Transform hitObj = hit.transform;
                if (hitObj != null)
                {
                    Debug.Log("Hit: " + hitObj.name);
                    // The collider hit is looked up by its parent in pieces; this check runs
                    // before the center check, so a hit under an attached piece still counts as a
                    // piece.
                    int pieceIndex = System.Array.IndexOf(pieces, hitObj.parent);
                    if (pieceIndex > -1)
                    {
                        Debug.Log("pieceIndex: " + pieceIndex);
                        Transform piece = pieces[pieceIndex];
                        TryAttachPiece(piece, pieceIndex);
                        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
                    }
                    else if (hitObj.parent == centerContainer)
                    {
                        // A hit directly under the center that is not a piece hands the center to
                        // the input system as a Rotate target.
                        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Rotate, hitObj.parent.gameObject);
                    }
                }
            }

        }
        else if (obj == centerContainer.gameObject)
        {
            // hit at center container, rotating
            Vector3 cont = obj.transform.rotation.eulerAngles;
            // The current angle is snapped to the nearest step first, e.g. 47 degrees with a 45
            // step gives Round(1.04) × 45 = 45, so drift from earlier tweens does not build up.
            cont.z = Mathf.Round(cont.z / stepAngle) * stepAngle;
            if (InputHelper.Instance.Phase == InputHelper.InputPhase.PreDrag)
            {
                // In the PreDrag phase a positive x adds one step and anything else subtracts one,
                // so 45 becomes 90 or 0.
                cont.z = scrnHeightNormPos.x > 0f ? cont.z + stepAngle : cont.z - stepAngle;
            }
            HOTween.To(obj.transform, rotationDuration, tweenParams.NewProp("rotation", new PlugQuaternion(cont)));
            // Stays locked until tweenParams' completion callback, CheckPuzzleSolved, clears it.
            master.gameSceneLock.IsLocked = true;
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
        }
        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
    }

    public override void OnPuzzleStateChanged(int newState, string unitName)
    {
        if (newState == 1)
        {
            ActivateMissingDetail(true, false);
            saveDataManager.CommitData();
        }
    }

    private void CheckPuzzleSolved()
    {
        master.gameSceneLock.IsLocked = false;

        // Called on completion of both center rotations and attach tweens; arrays are created when
        // missing so data loaded without them can still be filled.
        saveData.rotation = centerContainer.rotation;
        if (saveData.attachedPieces == null)
        {
            saveData.attachedPieces = new bool[pieces.Length];
        }
        if (saveData.piecesRotations == null)
        {
            saveData.piecesRotations = new Quaternion[pieces.Length];
        }
        if (saveData.piecesPositions == null)
        {
            saveData.piecesPositions = new Vector3[pieces.Length];
        }

        AudioManager.InvokePlay(actionSound);

        bool ok = true;
        for (int i = 0; i < pieces.Length; i++)
        {
            saveData.attachedPieces[i] = pieces[i].parent == centerContainer;
            saveData.piecesRotations[i] = pieces[i].rotation;
            saveData.piecesPositions[i] = pieces[i].position;
            // One piece still under detachedContainer makes the puzzle unsolved, but the loop
            // keeps going so every piece's transform is still recorded.
            if (ok && pieces[i].parent == detachedContainer)
            {
                ok = false;
            }
        }
        if (ok)
        {
            PuzzleSolved();
        }
    }

    private void TryAttachPiece(Transform piece, int pieceIndex)
    {
        Debug.Log("TryAttachPiece: " + piece.name + " pieceIndex = " + pieceIndex);

        // Pieces already under the center are left alone.
        if (piece.parent == centerContainer)
        {
            return;
        }

        // check if has right rotation        
        piece.Translate(0, -0.25f, 0.3f, Space.Self);                         // normalizing transform
        // The piece is moved to where it would sit when attached and parented to the center only
        // long enough to read its rotation relative to the center and its target world position;
        // both changes are reverted before anything is shown.
        piece.parent = centerContainer;
        float localRotation = Mathf.Floor(piece.localRotation.eulerAngles.z);               // storing actual values
        float refLocalRotation = Mathf.Floor(piecesLocalRotations[pieceIndex].eulerAngles.z);
        // Angles are floored to whole degrees and must differ by less than 5 either way round the
        // circle. For example, 47.8 against 45.2 gives 47 − 45 = 2, and 359.7 against 0 gives 1.
        bool allowed = System.Math.Abs(Mathf.DeltaAngle(localRotation, refLocalRotation)) < 5;
        Vector3 refPosition = piece.position;
        piece.Translate(0, 0.25f, -0.3f, Space.Self);                        // recovering transform
        // Back under detachedContainer, the piece only joins the center in OnPieceAttached after
        // its tween finishes.
        piece.parent = detachedContainer;
        Debug.Log("allowed: " + allowed);
        // tweening result
        if (allowed)
        {
            // Locked until OnPieceAttached; any running tween on the piece is killed first so the
            // new position tween does not compete with an old one.
            master.gameSceneLock.IsLocked = true;
            HOTween.Kill(piece);
            HOTween.To(piece, 0.3f, new TweenParms().NewProp("position", new PlugVector3(refPosition)).OnComplete(OnPieceAttached, piece));
        }
        else
        {
            HOTween.Kill(piece);
            // A rejected piece only nudges 10% of the way toward the target, e.g. a gap of 0.5
            // units gives a 0.05 nudge, and the two yoyo loops bring it back to where it started.
            refPosition = Vector3.Lerp(piece.position, refPosition, 0.1f);
            HOTween.To(piece, .3f, new TweenParms().NewProp("position", new PlugVector3(refPosition)).Ease(EaseType.EaseInBack).Loops(2, LoopType.Yoyo));
        }
    }

    private void OnPieceAttached(TweenEvent pCallbackData)
    {
        // The piece arrives as the first callback parameter; reparenting it before
        // CheckPuzzleSolved lets the check see it as attached.
        master.gameSceneLock.IsLocked = false;

        ((Transform)pCallbackData.parms[0]).parent = centerContainer;
        CheckPuzzleSolved();
    }

    protected override void PrepareForSkip()
    {
        // Any running center rotation is stopped so it does not fight the skip sequence.
        HOTween.Kill(centerContainer.transform);

        Sequence seq = new Sequence(new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true));
        TweenParms parms = new TweenParms();
        parms.AutoKill(true);
        parms.Ease(rotationEaseType);
        for (int i = 0; i < pieces.Length; i++)
        {
            // Pieces are detached and, with the center, tweened from time 0 for 2 seconds: each
            // back to its Awake rotation and to the world origin, the center to zero rotation;
            // AfterPuzzleSkipped runs when the sequence ends.
            pieces[i].parent = detachedContainer;
            seq.Insert(0, HOTween.To(pieces[i].transform, 2, parms.NewProp("rotation", new PlugQuaternion(piecesLocalRotations[i]))));
            seq.Insert(0, HOTween.To(pieces[i].transform, 2, parms.NewProp("position", new PlugVector3(Vector3.zero))));
        }
        seq.Insert(0, HOTween.To(centerContainer.transform, 2, parms.NewProp("rotation", new PlugQuaternion(Quaternion.Euler(0, 0, 0)))));
        seq.Play();
    }

    /// <summary>
    /// Holds the center's world rotation and, per piece index, whether the piece is attached plus
    /// its world rotation and position.
    /// </summary>
    private class SaveData
    {
        public Quaternion rotation;
        public bool[] attachedPieces;
        public Quaternion[] piecesRotations;
        public Vector3[] piecesPositions;
    }
}
