using UnityEngine;

/// <summary>
/// Base of the mini-games. In unit state 0 the missing detail is absent and input passes through;
/// the detail placed (state 1) makes the game playable; a win or a skip moves the unit on.
/// </summary>
public abstract class MiniGameBase : GameBase {
	public enum PuzzleState {
		missingDetail = 0,
		solved = 1,
	}

	public StringsHelper instructionString;
	public SoundID actionSound;
	public Transform missingDetail;

	protected bool missingDetailFound;
	protected Transform cachedTransform;
	bool solved;

	protected override void Awake() {
		base.Awake();
		cachedTransform = transform;
		canSkip = true;
	}

	/// <summary>
	/// The detail is active at once, since the games read its activity right away.
	/// </summary>
	protected void ActivateMissingDetail(bool found, bool instant = true) {
		missingDetailFound = found;
		if (missingDetail != null) missingDetail.gameObject.SetActive(found);
	}

	/// <summary>
	/// Runs once: later wins or a skip that ends after a win change nothing. A won game takes no
	/// more input, as one loaded solved.
	/// </summary>
	protected void PuzzleSolved() {
		if (solved) return;
		solved = true;
		missingDetailFound = false;
		canSkip = false;
		if (SkipButton.Instance != null) SkipButton.Instance.Unarm();
		PuzzleAttemptStateChange();
	}

	/// <summary>
	/// The scene stays locked while PrepareForSkip animates the solved layout; AfterPuzzleSkipped
	/// unlocks it.
	/// </summary>
	public override bool SkipPuzzle() {
		if (!canSkip) return false;
		canSkip = false;
		master.gameSceneLock.IsLocked = true;
		PrepareForSkip();
		return true;
	}

	protected abstract void PrepareForSkip();

	protected void AfterPuzzleSkipped() {
		master.gameSceneLock.IsLocked = false;
		PuzzleSolved();
	}
}
