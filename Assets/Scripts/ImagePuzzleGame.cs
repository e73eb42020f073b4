/*
 * Runs a picture puzzle whose pieces sit on a grid, are dragged through the input system, and drop
 * into empty cells below them. The position each piece has in Awake is its winning spot; a new
 * game shuffles those spots among the pieces, and positions are saved by piece index. A drop snaps
 * the piece to the grid, then FindAndFallPieces fills a shared fall sequence; input is refused
 * while that sequence plays, and its completion checks for a win. The puzzle is solved when every
 * piece is back at its winning position.
 */
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class ImagePuzzleGame : MiniGameBase, IInputSlave
{
    /// <summary>
    /// Holds one world position per piece, index-matched to puzzlePieces.
    /// </summary>
    class SaveData
    {
        public Vector3[] positions;
    }

    public SoundID putPieceSound;

    public Collider gameFieldCollider;

    public Transform puzzlePiecesContainer;

    internal ImagePuzzleItem[] puzzlePieces;

    /// <summary>
    /// The world position of each piece at Awake, taken as its solved position.
    /// </summary>
    internal Vector3[] winPiecesCoords;

    internal ImagePuzzleItem lastPickedPiece;

    /// <summary>
    /// Local position at pick-up, used to fly the piece back after a rejected drop.
    /// </summary>
    internal Vector3 lastPickedPiecePos;

    internal Vector3 lastMousePosition;

    internal bool dragging;

    /// <summary>
    /// Kept alive and reused: cleared and refilled for each drop, and input is accepted only while
    /// it is paused.
    /// </summary>
    internal Sequence currentFallSequence;

    internal SequenceParms fallSequenceParams;

    internal TweenParms fallTweenParams;

    internal TweenParms scaleTweenParams;

    internal TweenParms flyBackTweenParams;

    public float dragThreshold = 0.005f;

    public EaseType fallEaseType = EaseType.EaseInCubic;

    public EaseType flyBackEaseType = EaseType.EaseInCubic;

    SaveData saveData;
    CustomDataManager<SaveData> saveDataManager;

    protected override void Awake()
    {
        base.Awake();

        saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

        fallSequenceParams = new SequenceParms();
        fallSequenceParams.AutoKill(false);
        fallSequenceParams.OnComplete(OnAllPiecesFalled);

        // Created once; OnAllPiecesFalled pauses it, which lets input through again.
        currentFallSequence = new Sequence(fallSequenceParams);

        fallTweenParams = new TweenParms();
        fallTweenParams.AutoKill(true);
        fallTweenParams.Ease(fallEaseType);

        flyBackTweenParams = new TweenParms();
        flyBackTweenParams.AutoKill(true);
        flyBackTweenParams.Ease(flyBackEaseType);

        scaleTweenParams = new TweenParms();
        scaleTweenParams.AutoKill(true);

        InitializePieces();
    }

    void InitializePieces()
    {
        // Piece order follows child order, and the saved positions depend on that order staying
        // the same.
        var count = puzzlePiecesContainer.childCount;
        winPiecesCoords = new Vector3[count];

        System.Collections.Generic.List<ImagePuzzleItem> pieces = new System.Collections.Generic.List<ImagePuzzleItem>(count);

        for (int i = 0; i < count; i++)
        {
            var item = puzzlePiecesContainer.GetChild(i).GetComponent<ImagePuzzleItem>();
            pieces.Add(item);
            winPiecesCoords[i] = item.CachedTransform.position;
        }

        puzzlePieces = pieces.ToArray();
    }

    public override bool PuzzleInit(int state)
    {
        if (state == 2)
        {
            return true;
        }

        saveData = saveDataManager.LoadData();
        if (saveData != null)
        {
            for (int i = 0; i < puzzlePieces.Length; i++)
            {
                puzzlePieces[i].CachedTransform.position = saveData.positions[i];
            }
        }
        else
        {
            saveData = new SaveData();
            saveDataManager.InitNewData(saveData);

            // Cloning keeps winPiecesCoords intact, so each piece lands on one of the winning
            // spots and the same cells stay filled.
            var randomCoords = (Vector3[])winPiecesCoords.Clone();
            ArrayExtensions.Shuffle(randomCoords);
            for (int i = 0; i < puzzlePieces.Length; i++)
            {
                puzzlePieces[i].CachedTransform.position = randomCoords[i];
            }

            // Commits the shuffled layout at once so a reload restores it rather than shuffling
            // again.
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

    void OnDisable()
    {
        if (InputHelper.Instance != null)
        {
            InputHelper.Instance.ReleaseInput(this);
        }
    }

    public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
    {
        // Input is skipped until the missing detail is found and while a fall sequence is running.
        if (!missingDetailFound || !currentFallSequence.isPaused)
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
                    // The field collider itself is excluded; only children of the pieces container
                    // count as pieces.
                    if (hitTr.collider != gameFieldCollider && hitTr.parent == puzzlePiecesContainer)
                    {
                        // found a piece
                        if (lastPickedPiece == null)
                        {
                            var piece = hitTr.GetComponent<ImagePuzzleItem>();
                            // A piece that is still tweening (falling, flying back or scaling)
                            // cannot be picked.
                            if (!HOTween.IsTweening(hitTr) && piece != null)
                            {
                                lastPickedPiece = piece;
                                // The position is stored before the piece is lifted so that a
                                // rejected drop can return it here.
                                lastPickedPiecePos = lastPickedPiece.CachedTransform.localPosition;
                                lastPickedPiece.CachedTransform.position = new Vector3(lastPickedPiecePos.x, lastPickedPiecePos.y, 0.01f);

                                lastMousePosition = mousePosition;
                                // Offset between the piece and the pointer in world space; its
                                // negation goes to the input system with the Drag action.
                                var offset = lastPickedPiece.CachedTransform.position - master.cam.ScreenToWorldPoint(lastMousePosition);

                                StartDrag();
                                AudioManager.InvokePlay(actionSound);

                                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, lastPickedPiece.gameObject, true, -offset.x, -offset.y, 0);
                            }
                        }
                    }
                }
            }
        }
        else // game object were just hit
        {
            // A hit on the piece currently held is a drop.
            if (lastPickedPiece != null && obj == lastPickedPiece.gameObject)
            {
                // dropping

                if (lastPickedPiece.CanBeDropToField())
                {
                    StopDrag();
                    var result = lastPickedPiece.CachedTransform.position;
                    // Snaps to the cell grid: x in steps of 0.257, y in steps of 0.258 shifted by
                    // 0.129, giving row centres -0.387, -0.129, 0.129, 0.387 and 0.645; e.g. y 0.2
                    // gives round(0.071 / 0.258) = 0, then 0.129.
                    result.x = AlignToGrid(lastPickedPiece.CachedTransform.position.x, 0.257f);
                    result.y = AlignToGrid(lastPickedPiece.CachedTransform.position.y - 0.129f, 0.258f) + 0.129f;
                    AudioManager.InvokePlay(putPieceSound);
                    lastPickedPiece.CachedTransform.position = result;
                    lastPickedPiece = null;

                    // With no piece to fall, the win check runs at once; otherwise
                    // OnAllPiecesFalled runs it after the fall.
                    if (!FindAndFallPieces())
                    {
                        CheckPuzzleSolved();
                    }
                }
                else if (lastPickedPiece.CanBeDropOnTop())
                {
                    StopDrag();
                    var result = lastPickedPiece.CachedTransform.position;
                    result.x = AlignToGrid(lastPickedPiece.CachedTransform.position.x, 0.257f);
                    // 0.645 is the row centre 0.129 + 2 * 0.258, the top row of the grid.
                    result.y = 0.645f; // top position hack
                    AudioManager.InvokePlay(putPieceSound);
                    lastPickedPiece.CachedTransform.position = result;
                    lastPickedPiece = null;

                    if (!FindAndFallPieces())
                    {
                        CheckPuzzleSolved();
                    }
                }
                else
                {
                    // The lifted z is kept while the piece flies back to lastPickedPiecePos over
                    // 0.1 seconds.
                    StopDrag(true);
                    HOTween.To(lastPickedPiece.CachedTransform, 0.1f, flyBackTweenParams
                        .NewProp("localPosition", new PlugVector3(lastPickedPiecePos))
                        .OnComplete(OnFliedBack));
                    lastPickedPiece = null;
                }

                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
            }
        }

        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
    }

    void OnFliedBack()
    {
        AudioManager.InvokePlay(putPieceSound);
    }

    void StartDrag()
    {
        dragging = true;
        // The held piece is raised in z and grows to 1.2 times its size over 0.1 seconds.
        lastPickedPiece.CachedTransform.SetLocalPositionZ(0.1f);
        HOTween.To(lastPickedPiece.CachedTransform, 0.1f, scaleTweenParams.Ease(EaseType.EaseInCubic)
            .NewProp("localScale", new PlugVector3(Vector3.one * 1.2f)));
    }

    void StopDrag(bool ignoreZ = false)
    {
        dragging = false;
        if (!ignoreZ)
        {
            lastPickedPiece.CachedTransform.SetLocalPositionZ(0);
        }

        // scaleTweenParams is shared, so its ease is switched on each call before the new tween is
        // made.
        HOTween.To(lastPickedPiece.CachedTransform, 0.1f, scaleTweenParams.Ease(EaseType.EaseOutCubic)
            .NewProp("localScale", new PlugVector3(Vector3.one)));
    }

    public override void OnPuzzleStateChanged(int newState, string unitName)
    {
        // Entering state 1 reveals the missing detail and commits the save.
        if (newState == 1)
        {
            ActivateMissingDetail(true, false);
            saveDataManager.CommitData();
        }
    }

    bool FindAndFallPieces()
    {
        // Rebuilds the shared fall sequence from scratch and reports whether any piece has to
        // fall.
        bool any = false;
        currentFallSequence.Clear(fallSequenceParams);
        for (int i = 0; i < puzzlePieces.Length; i++)
        {
            var piece = puzzlePieces[i];
            // Pieces already queued by FallUpperPieces are skipped so that each gets a single
            // tween.
            if (!piece.falling)
            {
                var pos = piece.CachedTransform.position;
                // -0.387 is the bottom row centre, so pieces there never fall.
                if (!pos.y.EqualsInaccurate(-0.387f))
                {
                    int emptyPlaces = LookupForEmptyPlaces(pos.x, pos.y);
                    if (emptyPlaces > 0)
                    {
                        any = true;
                        FallUpperPieces(piece, emptyPlaces);
                    }
                }
            }
        }

        if (any)
        {
            currentFallSequence.Play();
        }

        return any;
    }

    /// <summary>
    /// Counts empty cells anywhere in the column below (x, y), recursing one row lower per
    /// iteration. Example: a piece at 0.387 checks 0.129, -0.129 and -0.387; if only -0.129 is
    /// free, the result is 1.
    /// </summary>
    int LookupForEmptyPlaces(float x, float y, int iteration = 1)
    {
        int result = 0;
        bool emptySpace = true;

        var lookupY = y - 0.258f * iteration;
        // One row below the bottom row (-0.387 - 0.258 = -0.645) the recursion stops.
        if (lookupY <= -0.64f)
        {
            return 0;
        }

        for (int i = 0; i < puzzlePieces.Length; i++)
        {
            var piece = puzzlePieces[i];
            var pos = piece.CachedTransform.position;
            if (pos.x.EqualsInaccurate(x) && pos.y.EqualsInaccurate(lookupY))
            {
                emptySpace = false;
                break;
            }
        }

        // Cells are counted whether or not they are contiguous, so a gap under another piece still
        // adds to the fall height.
        iteration++;
        result += LookupForEmptyPlaces(x, y, iteration);

        if (emptySpace)
        {
            result++;
        }

        return result;
    }

    /// <summary>
    /// Queues the given piece, plus pieces above it in the same column that report no empty cell
    /// below, each to drop by fallHeight rows.
    /// </summary>
    internal void FallUpperPieces(ImagePuzzleItem abovePiece, int fallHeight)
    {
        var fallPiecePos = abovePiece.CachedTransform.position;

        System.Collections.Generic.List<Transform> toFall = new System.Collections.Generic.List<Transform>();
        toFall.Add(abovePiece.CachedTransform);

        for (int i = 0; i < puzzlePieces.Length; i++)
        {
            var piece = puzzlePieces[i];
            var pos = piece.CachedTransform.position;
            if (pos.x.EqualsInaccurate(fallPiecePos.x) && pos.y > fallPiecePos.y)
            {
                int emptyPlaces = LookupForEmptyPlaces(pos.x, pos.y);
                if (emptyPlaces == 0)
                {
                    piece.falling = true;
                    toFall.Add(piece.CachedTransform);
                }
            }
        }

        // Sorted lowest first, so lower pieces start falling before the ones stacked on them.
        toFall.Sort(ComparePieces);

        for (int i = 0; i < toFall.Count; i++)
        {
            var piece = toFall[i];
            // Snaps the current y to a row centre, then drops fallHeight rows; e.g. 0.387 with
            // fallHeight 2 gives 0.387 - 0.516 = -0.129.
            var destY = AlignToGrid(piece.position.y - 0.129f, 0.258f) + 0.129f - 0.258f * fallHeight;
            // Start times are staggered by 0.125 seconds per piece, and each tween passes its
            // transform to OnPieceFalled.
            currentFallSequence.Insert(i / 8f,
                HOTween.To(piece, 0.3f, fallTweenParams.NewProp("position", new PlugVector3Y(destY)).OnComplete(OnPieceFalled, piece)));
        }
    }

    /// <summary>
    /// Orders by world y ascending, with null transforms first.
    /// </summary>
    static int ComparePieces(Transform x, Transform y)
    {
        if (x == null)
        {
            if (y == null)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }
        else
        {
            if (y == null)
            {
                return 1;
            }
            else
            {
                return x.position.y.CompareTo(y.position.y);
            }
        }
    }

    void OnPieceFalled(TweenEvent e)
    {
        var target = (e.parms[0] as Transform);
        // Clears the falling flag so FindAndFallPieces considers the piece again.
        target.GetComponent<ImagePuzzleItem>().falling = false;
    }

    void OnAllPiecesFalled(TweenEvent e)
    {
        // Pausing rather than killing keeps the sequence for reuse and lets OnInputEvent accept
        // input again.
        currentFallSequence.Pause();
        CheckPuzzleSolved();
    }

    void CheckPuzzleSolved()
    {
        SaveGame();

        // The check needs at least four pieces and runs only while the piece at index 3 is active
        // in the hierarchy.
        if (puzzlePieces[3].gameObject.activeInHierarchy)
        {
            bool solved = true;
            for (int i = 0; i < puzzlePieces.Length; i++)
            {
                // Unity's Vector3 == compares approximately, so tiny float drift from snapping
                // does not block the win.
                if (puzzlePieces[i].CachedTransform.position != winPiecesCoords[i])
                {
                    solved = false;
                    break;
                }
            }

            if (solved)
            {
                PuzzleSolved();
            }
        }
    }

    protected void SaveGame(bool commit = false)
    {
        if (saveData != null)
        {
            // Created at the piece count on the first save.
            if (saveData.positions == null)
            {
                saveData.positions = new Vector3[puzzlePieces.Length];
            }

            for (int i = 0; i < puzzlePieces.Length; i++)
            {
                saveData.positions[i] = puzzlePieces[i].CachedTransform.position;
            }
        }

        // The commit runs even when saveData is null.
        if (commit)
        {
            saveDataManager.CommitData();
        }
    }

    float AlignToGrid(float input, float step)
    {
        // Rounds to the nearest multiple of step; e.g. 0.3 with step 0.257 gives round(1.167) *
        // 0.257 = 0.257.
        return Mathf.Round(input / step) * step;
    }

    protected override void PrepareForSkip()
    {
        for (int i = 0; i < puzzlePieces.Length; i++)
        {
            // Existing tweens are killed so they do not fight the skip tweens, and z values of 0,
            // 0.01, 0.02 and so on keep overlapping pieces off a shared depth.
            HOTween.Kill(puzzlePieces[i].transform);
            puzzlePieces[i].transform.SetLocalPositionZ(i / 100f);
        }

        var sequence = new Sequence(new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true));
        var parms = new TweenParms();
        parms.AutoKill(true);
        parms.Ease(EaseType.EaseInOutCubic);
        for (int i = 0; i < winPiecesCoords.Length; i++)
        {
            // All tweens start at time 0, moving every piece to its winning position together over
            // 2 seconds; AfterPuzzleSkipped runs when the sequence completes.
            sequence.Insert(0, HOTween.To(puzzlePieces[i].transform, 2f, parms.NewProp("position", new PlugVector3(winPiecesCoords[i]))));
        }
        sequence.Play();
    }
}
