/*
 * Runs a gear-placing puzzle in which slot i is correct only when it holds gear i. A press picks a
 * gear other than gears[5], the fixed driver, and detaches it from its slot. A release drops the
 * gear into the first slot whose collider fits inside the gear's hole collider, unless the gear
 * would overlap something there; otherwise it flies back home. After each release CheckEngages
 * spins gears along the chain 5, 2, 4, 0, 1, 3 as far as each one sits in its own slot, and
 * CheckPuzzleSolved saves and tests all slots.
 */
using System;
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;


public class GearsGame : MiniGameBase, IInputSlave {

	public SoundID dropSound;
	public SoundID gearsSound;

	public Gear[] gears;
	public Slot[] slots;

	/// <summary>
	/// Every layer except 2 and 12.
	/// </summary>
	const int IGNORE_RAYCAST_LAYER_MASK = ~ ( ( 1 << 12 ) | ( 1 << 2 ) );

	public float dragThreshold = 0.005f; // tweak to adjust responsivness of gameplay on different hardware

	/// <summary>
	/// Gear being dragged, or null; a new press is only handled while this is null.
	/// </summary>
	Gear lastPickedItem;
	TweenParms flyBackTweenParams;

	public EaseType flyBackEaseType = EaseType.EaseInCubic;
	SaveData saveData;
	CustomDataManager<SaveData> saveDataManager;

	void OnDisable() {
		if( InputHelper.Instance != null ) {
			InputHelper.Instance.ReleaseInput( this );
		}
	}

	#region Unity lifecycle

	protected override void Awake() {
		base.Awake();

		saveDataManager = CustomDataManager<SaveData>.Create( unitName, master );

		flyBackTweenParams = new TweenParms();
		flyBackTweenParams.AutoKill( true );
		flyBackTweenParams.Ease( flyBackEaseType );
		// Default callback; the release path sets its own, passing the gear as a parameter.
		flyBackTweenParams.OnComplete( SetZeroZ );

		ActivateMissingDetail( false, true );
		// Directions alternate along the engage chain 5, 2, 4, 0, 1, 3, since meshing gears turn
		// opposite ways.
		gears[ 5 ].Init( -1 );
		gears[ 2 ].Init( 1 );
		gears[ 4 ].Init( -1 );
		gears[ 0 ].Init( 1 );
		gears[ 1 ].Init( -1 );
		gears[ 3 ].Init( 1 );
	}

	#endregion

	public override void OnPuzzleStateChanged( int newState, string unitName ) {
		if( newState == 1 ) {
			ActivateMissingDetail( true, false );
			// Once the detail is found, commit and start the driver and any correctly placed part
			// of the chain.
			saveDataManager.CommitData();
			CheckEngages();
		}
	}

	public override bool PuzzleInit( int state ) {
		saveData = saveDataManager.LoadData();
		if( saveData != null ) {
			for( int i = 0; i < slots.Length; i++ ) {
				// Re-seats saved gears; -1 marks an empty slot, and the array needs one entry per
				// slot.
				int gearIndex = saveData.attachedGearsIndexes[ i ];
				if( gearIndex > -1 ) {
					slots[ i ].AttachedGear = gears[ gearIndex ];
				}
			}
		} else {
			saveData = new SaveData();
			saveDataManager.InitNewData( saveData );
			// No save yet: record the current placement and commit.
			SaveGame( true );
		}
		if( state == 0 ) {
			ActivateMissingDetail( false, true );
		} else if( state == 1 ) {
			ActivateMissingDetail( true, true );
			CheckEngages();
		}
		if( InputHelper.Instance != null ) {
			InputHelper.Instance.GrabInput( this );
		}
		return true;
	}

	public InputHelper.ActionInfo OnInputEvent( GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos ) {
		if( !missingDetailFound ) {
			return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Skip, null, false );
		}

		if( obj == null && lastPickedItem == null ) { // begin drag
			RaycastHit hit;
			if( Physics.Raycast( ray, out hit, float.PositiveInfinity, LAYER_MASK ) ) {
				Transform hitedTransform = hit.transform;
				if( hitedTransform != null ) {
					Gear hitedItem = hitedTransform.GetComponent<Gear>();
					// gears[5] can't be picked, and a gear still flying back is ignored.
					if( hitedItem != null && hitedItem != gears[ 5 ]&& !HOTween.IsTweening( hitedTransform ) ) {
						lastPickedItem = hitedItem;
						if( lastPickedItem.currentSlot != null ) {
							// Lifting a gear frees its slot at once, and the CheckEngages call
							// below stops that gear and everything after it in the chain.
							lastPickedItem.currentSlot.AttachedGear = null;
							lastPickedItem.currentSlot = null;
						}
						AudioManager.InvokePlay( this.actionSound ); // lame click. this could be done with an animation of a localScale, but whatever, it's futile
						this.StartDrag();
						this.CheckEngages();

						// for repsonsivness...
						Vector3 currentPos = mousePosition;
						// The negated offset from the pointer's world point keeps the gear where
						// it was grabbed during the drag.
						Vector3 convertedObjPos = lastPickedItem.CachedTransform.position - master.cam.ScreenToWorldPoint( currentPos );
						return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Drag, lastPickedItem.gameObject, true, -convertedObjPos.x, -convertedObjPos.y, 0 );
					}
				}
			}
		} else if( lastPickedItem != null && obj == lastPickedItem.gameObject ) { // raycast into slots

			SphereCollider itemCollider = ( SphereCollider ) lastPickedItem.CachedCollider;
			SphereCollider holeCollider = lastPickedItem.holeCollider;
			Bounds itemBounds = holeCollider.bounds;
			Slot foundSlot = null;
			for( int i = 0; i < slots.Length; i++ ) {
				Slot slot = slots[ i ];
				// A slot is found when its collider bounds lie wholly inside the gear's hole
				// bounds; the first such slot in slots order wins.
				if( itemBounds.Contains( slot.CachedCollider.bounds ) ) {
					foundSlot = slot;
					break;
				}
			}
			bool overlapsAnotherItem = false;
			if( foundSlot != null ) { // check for overlaps
				// Tests at the slot position with the slot, hole and gear colliders turned off, so
				// CheckSphere only finds other objects; everything is restored before going on.
				Vector3 oldPos = lastPickedItem.CachedTransform.position;
				lastPickedItem.CachedTransform.position = foundSlot.CachedTransform.position;
				foundSlot.CachedCollider.enabled = false;
				holeCollider.enabled = false;
				itemCollider.enabled = false;

				if( Physics.CheckSphere( lastPickedItem.CachedTransform.position, itemCollider.radius, IGNORE_RAYCAST_LAYER_MASK ) ) {
					overlapsAnotherItem = true;
				}

				foundSlot.CachedCollider.enabled = true;
				holeCollider.enabled = true;
				itemCollider.enabled = true;
				lastPickedItem.CachedTransform.position = oldPos;
			}

			// Success: the Slot setter snaps the gear into place. Failure: the gear tweens to
			// originalPos, and z is zeroed only on landing, by SetZeroZ.
			if( foundSlot != null && !overlapsAnotherItem ) { // success drop
				foundSlot.AttachedGear = lastPickedItem;
				this.StopDrag();
				AudioManager.InvokePlay( this.dropSound );
			} else {
				this.StopDrag( false );
				HOTween.To( lastPickedItem.CachedTransform, 0.1f,
				            flyBackTweenParams.NewProp( "localPosition", new PlugVector3( lastPickedItem.originalPos ) ).OnComplete( SetZeroZ, lastPickedItem ) );
			}

			// Runs on both outcomes, because the pick has already emptied a slot.
			this.CheckPuzzleSolved();
			lastPickedItem = null;

			return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Hit, null, false );
		}

		return InputHelper.ActionInfo.Construct( InputHelper.ActionType.Skip, null, false );
	}

	void StartDrag() {
		lastPickedItem.CachedTransform.SetLocalPositionZ( 0.07f );
	}

	void StopDrag( bool setZeroZ = true ) {
		if( setZeroZ ) {
			lastPickedItem.CachedTransform.SetLocalPositionZ( 0.0f );
		}
	}

	/// <summary>
	/// Takes the gear from the callback parameters and plays the drop sound when the fly-back
	/// lands.
	/// </summary>
	void SetZeroZ( TweenEvent e ) {
		Gear gear = e.parms[ 0 ] as Gear;
		if( gear != null ) {
			gear.CachedTransform.SetLocalPositionZ( 0.0f );
		}
		AudioManager.InvokePlay( this.dropSound );
	}

	/// <summary>
	/// A gear turns only if it and every gear before it in the chain sit in their own slots; the
	/// first break stops that gear and all after it. Example: gears 2 and 4 placed, gear 0 missing,
	/// so 5, 2 and 4 spin while 0, 1 and 3 stop.
	/// </summary>
	void CheckEngages() {
		gears[ 5 ].StartRotation();
		if( slots[ 2 ].AttachedGear == gears[ 2 ] ) {
			gears[ 2 ].StartRotation();
			if( slots[ 4 ].AttachedGear == gears[ 4 ] ) {
				gears[ 4 ].StartRotation();
				if( slots[ 0 ].AttachedGear == gears[ 0 ] ) {
					gears[ 0 ].StartRotation();
					if( slots[ 1 ].AttachedGear == gears[ 1 ] ) {
						gears[ 1 ].StartRotation();
						if( slots[ 3 ].AttachedGear == gears[ 3 ] ) {
							gears[ 3 ].StartRotation();
						} else {
							gears[ 3 ].StopRotation();
						}
					} else {
						gears[ 1 ].StopRotation();
						gears[ 3 ].StopRotation();
					}

				} else {
					gears[ 0 ].StopRotation();
					gears[ 1 ].StopRotation();
					gears[ 3 ].StopRotation();
				}

			} else {
				gears[ 4 ].StopRotation();
				gears[ 0 ].StopRotation();
				gears[ 1 ].StopRotation();
				gears[ 3 ].StopRotation();
			}

		} else {
			gears[ 2 ].StopRotation();
			gears[ 4 ].StopRotation();
			gears[ 0 ].StopRotation();
			gears[ 1 ].StopRotation();
			gears[ 3 ].StopRotation();
		}
	}



	/// <summary>
	/// Updates rotation, saves without commit, then solves only if every slot i holds gears[i].
	/// </summary>
	void CheckPuzzleSolved() {
		CheckEngages();
		this.SaveGame();
		bool allCorrect = true;
		for( int i = 0; i < slots.Length; i++ ) {
			if( slots[ i ].AttachedGear != gears[ i ] ) {
				allCorrect = false;
				break;
			}
		}
		if( allCorrect ) {
			PuzzleSolved();
		}
	}


	/// <summary>
	/// For each slot, stores the attached gear's index in gears; an empty slot matches no gear and
	/// stores -1.
	/// </summary>
	protected void SaveGame( bool commit = false ) {
		if( saveData != null ) {
			if( saveData.attachedGearsIndexes == null ) {
				saveData.attachedGearsIndexes = new int[ slots.Length ];
			}
			for( int i = 0; i < slots.Length; i++ ) {
				Slot itemSlot = slots[ i ];
				saveData.attachedGearsIndexes[ i ] = System.Array.IndexOf( gears, itemSlot.AttachedGear );
			}
			if( commit ) {
				saveDataManager.CommitData();
			}
		}
	}

	/// <summary>
	/// Skip animation: every move is inserted at time 0, so gears 0 to Length-2 glide to slot i
	/// together over 2 s; then all gears spin for 1.5 s and stop before AfterPuzzleSkipped runs.
	/// </summary>
	protected override void PrepareForSkip() {
		for( int i = 0; i < gears.Length; i++ ) {
			gears[ i ].StopRotation();
		}
		TweenParms movement = new TweenParms();
		movement.AutoKill( true );
		movement.Ease( EaseType.EaseInOutCubic );
		Sequence positionSequence = new Sequence( new SequenceParms().OnComplete( AfterPuzzleSkipped ).AutoKill( true ) );
		for( int i = 0; i < gears.Length - 1; i++ ) {
			positionSequence.Insert( 0, HOTween.To( gears[ i ].transform, 2, movement.NewProp( "position", new PlugVector3( slots[ i ].transform.position ) ) ) );
		}
		positionSequence.AppendCallback( startAllGears );
		positionSequence.AppendInterval( 1.5f );
		positionSequence.AppendCallback( stopAllGears );
		positionSequence.Play();
	}

	void startAllGears() {
		for( int i = 0; i < gears.Length; i++ ) {
			gears[ i ].StartRotation();
		}
	}

	void stopAllGears() {
		for( int i = 0; i < gears.Length; i++ ) {
			gears[ i ].StopRotation();
		}
	}

	/// <summary>
	/// Indexed by slot.
	/// </summary>
	class SaveData { // data we are going to save
		public int[] attachedGearsIndexes;
	}

}
