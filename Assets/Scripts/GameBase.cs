using UnityEngine;

/// <summary>
/// Base of the puzzles (mini-games and eye-spy scenes). MiniGame_Visualizer starts a puzzle with
/// PuzzleInit and passes on its unit's state changes; Interface's skip button asks CanSkipPuzzle
/// and SkipPuzzle. A finished puzzle moves its unit to the next state and may close its closeup.
/// </summary>
public abstract class GameBase : GameSceneBaseComponent {
	// Puzzle objects sit on layer 0 in a scene and on 10 in a closeup (GameScene.Activate); a puzzle
	// raycasts its own scene's layer, so neither the frame layers 2 and 12 nor the scene under an
	// open closeup take its clicks.
	public int LAYER_MASK {
		get { return 1 << (Master.isCloseup ? 10 : 0); }
	}

	public string unitName;
	protected bool canSkip;

	protected virtual void Awake() {
		master = Master;
	}

	public abstract bool PuzzleInit(int state);

	public virtual void OnPuzzleStateChanged(int newState, string unitName) {
	}

	public virtual bool CanSkipPuzzle() {
		return canSkip;
	}

	public virtual bool SkipPuzzle() {
		return false;
	}

	/// <summary>
	/// A hidden object is neither drawn nor hit by a raycast.
	/// </summary>
	protected void ShowObject(Transform obj, bool show, bool instant) {
		if (obj.renderer != null) obj.renderer.enabled = show;
		if (obj.collider != null) obj.collider.enabled = show;
	}

	/// <summary>
	/// Asks the logic to move the unit on, as a click without an item would.
	/// </summary>
	protected void PuzzleAttemptStateChange() {
		StringsHelper failEvent;
		string context;
		LogicalUnitProcessor.Instance.ActivateUnit(unitName.ToLower(), out failEvent, -1, out context);
	}

	/// <summary>
	/// Leaves the puzzle's closeup, unless the player has already left it.
	/// </summary>
	protected void PuzzleAttemptClose() {
		if ((Interface.Instance == null || Interface.Instance.currentScene == master) && master.CheckGoBack())
			master.GoBack();
	}
}
