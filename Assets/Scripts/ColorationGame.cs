/*
 * Runs a colour-matching puzzle: paint targets get a shuffled set of distinct colours, show them
 * as a blinking preview, then clear to white, and the player drags crystals onto them to repaint
 * each one. OnInputEvent handles both the press, which picks a crystal and starts a drag, and the
 * release, which paints a white target under the crystal or flies the crystal back.
 * CheckPuzzleSolved then decides between success and a red blink that ends in Reset with new
 * colours. The preview and the red blink are chains of Invoke calls that share currentBlinksCount
 * and lock the scene while they run. Only the goal colours and the newGame flag are saved, so a
 * reload starts with every target white and every crystal visible.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using CodeStage.Tools.Extensions;
using UnityEngine;


public class ColorationGame : MiniGameBase, IInputSlave {

	public Transform crystalsContainer;
	public Transform paintContainer;
	public ColorationTarget[] paintTargets;
	public ColorationCrystal[] crystals;

	/// <summary>
	/// Local position of the crystal at pick-up; a successful drop puts the crystal back here, and
	/// a miss tweens it back here.
	/// </summary>
	Vector3 originalCrystalPos;
	/// <summary>
	/// Crystal being dragged, or null; a new pick is only accepted while this is null.
	/// </summary>
	ColorationCrystal lastPickedCrystal;
	/// <summary>
	/// True from ShowTargets until HideTargets; input is skipped meanwhile so the preview can't be
	/// painted over.
	/// </summary>
	bool showingTarget;
	bool newGame;
	TweenParms flyBackTweenParams;
	TweenParms scaleTweenParams;


	/// <summary>
	/// ColorationTarget.CurrentColor reads these tints to turn each ColorationColor into a material
	/// colour.
	/// </summary>
	public Color tintRed = new Color( 252.0f / 255.0f, 91.0f / 255.0f, 91.0f / 255.0f, 1 );
	public Color tintBlue = new Color( 0.298f, 0.647f, 1, 1 );
	public Color tintPink = new Color( 254.0f / 255.0f, 69.0f / 255.0f, 204.0f / 255.0f, 1 );
	public Color tintGreen = new Color( 0.0f / 255.0f, 254.0f / 255.0f, 84.0f / 255.0f, 1 );
	public Color tintYellow = new Color( 254.0f / 255.0f, 219.0f / 255.0f, 4.0f / 255.0f, 1 );
	internal Color tintWhite = new Color( 1, 1, 1, 1 );

	public float dragThreshold = 0.005f; // tweak to adjust responsivness of gameplay on different hardware
	public float previewDuration = 3.0f;
	public EaseType flyBackEaseType = EaseType.EaseInCubic;
	/// <summary>
	/// Both the red-blink chain and the preview-blink chain use this counter; each chain resets it
	/// on start and ends after its fourth hide.
	/// </summary>
	uint currentBlinksCount;
	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;

	/// <summary>
	/// Hands input back so InputHelper stops routing events to a disabled game.
	/// </summary>
	void OnDisable() {
		if( InputHelper.Instance != null ) {
			InputHelper.Instance.ReleaseInput( this );
		}
	}
	#region Unity lifecycle

	protected override void Awake() {
		base.Awake();

		// Save data is keyed by unitName; the manager must exist before PuzzleInit loads from it.
		saveDataManager = CustomDataManager<SaveData>.Create( unitName, master );

		flyBackTweenParams = new TweenParms();
		flyBackTweenParams.AutoKill( true );
		// The ease is read only here, so changing flyBackEaseType after Awake does not change the
		// fly-back.
		flyBackTweenParams.Ease( flyBackEaseType );
		scaleTweenParams = new TweenParms();
		// StartDrag and StopDrag reuse these params, and each sets its own ease and property
		// before tweening.
		scaleTweenParams.AutoKill( true );

	}

	void Start() {
		// Starts with every target white.
		HideTargets();
	}

	#endregion


	public override bool PuzzleInit( int state ) {
		// A saved game resumes with every crystal shown and every target white, because placed
		// crystals aren't saved; the saved array needs one entry per target.
		saveData = saveDataManager.LoadData();
		if( saveData != null ) {
			for( int i = 0; i < crystals.Length; i++ ) {
				crystals[ i ].Visible = true;
			}
			for( int i = 0; i < paintTargets.Length; i++ ) {
				paintTargets[ i ].targetColor = saveData.paintTargetColors[ i ];
				paintTargets[ i ].CurrentColor = ColorationColor.White;
			}
			newGame = saveData.newGame;
		} else {
			// set a new game
			newGame = true;
			// No save yet: deal colours without a preview and commit at once so the shuffle
			// survives a reload; state 1 below plays the preview.
			saveData = new SaveData();
			saveDataManager.InitNewData( saveData );
			Reset( false );
			saveDataManager.CommitData();
		}
		// State 0 keeps the first crystal hidden until the missing detail is found; state 1 shows
		// it and plays the colour preview.
		if( state == 0 ) {
			// missing part not found yet
			ActivateMissingDetail( false, true );
			crystals[ 0 ].Visible = false;
		} else if( state == 1 ) {
			ActivateMissingDetail( true, true );
			crystals[ 0 ].Visible = true;
			ShowTargets();
		}
		if( InputHelper.Instance != null ) {
			// Input is grabbed in every state, but OnInputEvent skips all events until
			// missingDetailFound is set.
			InputHelper.Instance.GrabInput( this );
		}
		return true;
	}

	/// <summary>
	/// Called with obj null on a press and with the dragged object on release; the returned action
	/// tells InputHelper to drag, report a hit or skip.
	/// </summary>
	public InputHelper.ActionInfo OnInputEvent( GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos ) {
		if( !missingDetailFound || showingTarget ) {
			return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Skip, null, false );
		}


		if( obj == null ) {
			RaycastHit hit;
			// Press: only a child of crystalsContainer that isn't mid-tween can be picked, so a
			// crystal still flying back can't be grabbed.
			if( Physics.Raycast( ray, out hit, float.PositiveInfinity, LAYER_MASK ) ) {
				Transform hitedTransform = hit.transform;
				if( hitedTransform != null &&
				    hitedTransform.parent == crystalsContainer &&
				    lastPickedCrystal == null ) {
					ColorationCrystal possibleCrystal = hitedTransform.GetComponent<ColorationCrystal>();
					if( !HOTween.IsTweening( hitedTransform ) && possibleCrystal != null ) {

						lastPickedCrystal = possibleCrystal;
						originalCrystalPos = lastPickedCrystal.CachedTransform.localPosition;
						this.StartDrag();

						// for repsonsivness...
						Vector3 currentPos = mousePosition;
						// Negated offset between the crystal and the pointer's world point, so the
						// drag keeps the crystal where it was grabbed instead of snapping its
						// centre to the pointer.
						Vector3 convertedObjPos = lastPickedCrystal.CachedTransform.position - master.cam.ScreenToWorldPoint( currentPos );
						return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Drag, lastPickedCrystal.gameObject, true, -convertedObjPos.x, -convertedObjPos.y, 0 );
					}
				}
			}
		} else if( lastPickedCrystal != null && obj == lastPickedCrystal.gameObject ) {

			// if we released cristal on a target, set it's color, otherwise move crystal back

			StopDrag();
			// Release: the cast starts at the centre of the crystal's box collider and points
			// along Vector3.back, so it finds what lies under the crystal, not under the pointer.
			BoxCollider boxColl = ( BoxCollider ) lastPickedCrystal.CachedCollider;
			Ray ray2 = new Ray( boxColl.bounds.center, Vector3.back ); // cast from the middle of the crystal's collider
			RaycastHit hit;
			ColorationTarget hitedFillable = null;
			if( Physics.Raycast( ray2, out hit, float.PositiveInfinity, LAYER_MASK ) ) {
				Transform hitedTransform = hit.transform;
				for( int i = 0; i < paintTargets.Length; i++ ) {
					ColorationTarget cachedFillable = paintTargets[ i ];
					// Only a target that is still white can be painted, so a drop onto a coloured
					// one counts as a miss.
					if( cachedFillable.CurrentColor == ColorationColor.White && // target is not colored
					    hitedTransform == cachedFillable.CachedTransform ) {
						hitedFillable = cachedFillable;
					}
				}
			}
			if( hitedFillable != null ) { // target hit?
				hitedFillable.CurrentColor = lastPickedCrystal.color;

				// The crystal returns to its home position but is hidden, so each crystal is used
				// once until PuzzleInit or Reset shows it again.
				lastPickedCrystal.CachedTransform.localPosition = originalCrystalPos;
				lastPickedCrystal.Visible = false;
				lastPickedCrystal = null;
				newGame = false;
				AudioManager.InvokePlay( this.actionSound );
				// Runs after every successful drop and checks all targets, not just this one.
				CheckPuzzleSolved();

			} else {
				// move back
				HOTween.To( lastPickedCrystal.CachedTransform, 0.1f,
				            flyBackTweenParams.NewProp( "localPosition", new PlugVector3( originalCrystalPos ) ) );
				lastPickedCrystal = null;
			}

			return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Hit, null, false );
		}

		return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Skip, null, false );
	}


	void StartDrag() {
		lastPickedCrystal.CachedTransform.SetLocalPositionZ( 0.01f );
		// Lifts the crystal to z 0.01 and grows it to 1.2 over 0.1 s; NewProp replaces the
		// property left on the shared params by the previous call.
		HOTween.To( lastPickedCrystal.CachedTransform, 0.1f, scaleTweenParams.Ease( EaseType.EaseInCubic ).NewProp( "localScale", new PlugVector3( new Vector3( 1.2f, 1.2f, 1.2f ) ) ) );
	}

	/// <summary>
	/// Undoes StartDrag by setting z back to 0 and scale back to 1.
	/// </summary>
	void StopDrag() {
		lastPickedCrystal.CachedTransform.SetLocalPositionZ( 0 );
		HOTween.To( lastPickedCrystal.CachedTransform, 0.1f, scaleTweenParams.Ease( EaseType.EaseOutCubic ).NewProp( "localScale", new PlugVector3( new Vector3( 1, 1, 1 ) ) ) );
	}

	/// <summary>
	/// When the missing detail is found during play, show the first crystal, commit, and play the
	/// colour preview.
	/// </summary>
	public override void OnPuzzleStateChanged( int newState, string unitName ) {
		if( newState == 1 ) {
			ActivateMissingDetail( true, false );
			crystals[ 0 ].Visible = true;
			saveDataManager.CommitData();
			ShowTargets();
		}
	}

	#region methods
	/// <summary>
	/// Parameterless overload so that Invoke("Reset") at the end of the red blink can reach it; it
	/// plays the preview after dealing colours.
	/// </summary>
	void Reset() {
		Reset( true );
	}

	/// <summary>
	/// Deals the five colours at random with no repeats, so every target gets a distinct colour;
	/// the list holds five, so at most five targets can be filled.
	/// </summary>
	void Reset( bool showTargets ) {
		// Releases the lock set by BlinkRed.
		master.gameSceneLock.IsLocked = false;
		List<ColorationColor> values = new List<ColorationColor>( new ColorationColor[] { ColorationColor.Blue, ColorationColor.Green, ColorationColor.Pink, ColorationColor.Red, ColorationColor.Yellow } );
		values.Shuffle();
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].targetColor = values.RemoveLastAndReturn();
		}

		// Crystal 0 is the missing detail and is shown only once found; every other crystal is
		// shown.
		for( int i = 0; i < crystals.Length; i++ ) {
			if( i != 0 ) {
				crystals[ i ].Visible = true;
			} else {
				ActivateMissingDetail( missingDetailFound, true );
				crystals[ i ].Visible = missingDetailFound;
			}
		}
		// Saved without commit.
		SaveGame();
		if( showTargets ) {
			ShowTargets();
		}
	}

	/// <summary>
	/// Locks the scene, then 0.5 s later starts: hide (count 1), show red, hide (2), show, hide
	/// (3), show, hide (4), and Reset 0.7 s after that, so red shows three times.
	/// </summary>
	void BlinkRed() {
		master.gameSceneLock.IsLocked = true;
		currentBlinksCount = 0;
		Invoke( "BlinkRedHide", 0.5f );
	}

	void BlinkRedHide() {
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentColor = ColorationColor.White;
		}
		currentBlinksCount++;
		if( currentBlinksCount > 3 ) {
			currentBlinksCount = 0;
			Invoke( "Reset", 0.7f );
		} else {
			Invoke( "BlinkRedShow", 0.3f );
		}
	}

	void BlinkRedShow() {
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentColor = ColorationColor.Red;
		}
		Invoke( "BlinkRedHide", 0.3f );
	}

	/// <summary>
	/// Same hide/show cycle using the goal colours; it ends in HideTargets instead of Reset.
	/// </summary>
	void BlinkTarget() {
		currentBlinksCount = 0;
		Invoke( "BlinkTargetHide", 0.5f );
	}

	void BlinkTargetHide() {
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentColor = ColorationColor.White;
		}
		currentBlinksCount++;
		if( currentBlinksCount > 3 ) {
			currentBlinksCount = 0;
			this.HideTargets();
		} else {
			Invoke( "BlinkTargetShow", 0.3f );
		}
	}

	void BlinkTargetShow() {
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentColor = paintTargets[ i ].targetColor;
		}
		Invoke( "BlinkTargetHide", 0.3f );
	}

	/// <summary>
	/// Preview timeline: colours at 0 s, blinking from 1.5 s, HideTargets at 3.8 s (1.5 + 0.5 + 3 ×
	/// 0.6).
	/// </summary>
	void ShowTargets() {
		// Paired with DecrLockCounter in HideTargets.
		master.gameSceneLock.IncrLockCounter();
		showingTarget = true;
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentToTarget();
		}
		Invoke( "BlinkTarget", 1.5f );
	}

	void HideTargets() {
		master.gameSceneLock.DecrLockCounter();
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentColor = ColorationColor.White;
		}
		showingTarget = false;
		this.SaveGame();
	}

	/// <summary>
	/// Saves first, then compares: all matching solves the puzzle; all filled but some wrong starts
	/// the red blink; otherwise nothing happens.
	/// </summary>
	void CheckPuzzleSolved() {
		this.SaveGame();
		bool allCorrect = true;
		bool allFilled = true;

		for( int i = 0; i < paintTargets.Length; i++ ) {
			ColorationTarget fillableValue = paintTargets[ i ];
			if( fillableValue.targetColor != fillableValue.CurrentColor ) {
				allCorrect = false;
			}
			if( fillableValue.CurrentColor == ColorationColor.White ) {
				allFilled = false;
			}
		}
		if( allCorrect ) {
			PuzzleSolved();
		} else if( allFilled ) {
			BlinkRed();
		}
	}


	/// <summary>
	/// Stores each target's goal colour, not its current colour, plus newGame; the array is sized
	/// on the first save.
	/// </summary>
	protected void SaveGame( bool commit = false ) {
		if( saveData != null ) {
			if( saveData.paintTargetColors == null ) {
				saveData.paintTargetColors = new ColorationColor[ paintTargets.Length ];
			}
			for( int i = 0; i < paintTargets.Length; i++ ) {
				ColorationTarget paintRing = paintTargets[ i ];
				saveData.paintTargetColors[ i ] = paintRing.targetColor;
			}
			saveData.newGame = newGame;
			if( commit ) {
				saveDataManager.CommitData();
			}
		}
	}

	/// <summary>
	/// Paints every target its goal colour, then hands over to AfterPuzzleSkipped after 0.3 s.
	/// </summary>
	protected override void PrepareForSkip() {
		for( int i = 0; i < paintTargets.Length; i++ ) {
			paintTargets[ i ].CurrentColor = paintTargets[ i ].targetColor;
		}

		Invoke( "AfterPuzzleSkipped", 0.3f );
	}
	#endregion

	/// <summary>
	/// One goal colour per paint target, in paintTargets order.
	/// </summary>
	class SaveData { // data we are going to save
		public bool newGame;
		public ColorationColor[] paintTargetColors;
	}
}
