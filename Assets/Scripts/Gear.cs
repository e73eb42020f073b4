/*
 * Spins a gear's rotating part with a looping relative tween that the first StartRotation creates
 * and later calls pause or resume; the rotating flag makes repeated calls do nothing.
 */
using CodeStage.Tools.Extensions;
using CodeStage.Tools.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using UnityEngine;


public class Gear : MonoBehaviourAugmented {

	public Transform rotatingPart;
	public SphereCollider holeCollider;
	public float rotationSpeedMult = 2;

	internal Vector3 originalPos;
	internal Slot currentSlot;
	internal Tweener rotationTween;
	internal TweenParms rotationParams;
	internal bool rotating;

	internal void Init( int rotationDirection ) {
		this.rotating = false;
		this.originalPos = CachedTransform.localPosition;
		// 10/radius degrees per loop over 10/rotationSpeedMult seconds gives
		// rotationSpeedMult/radius degrees per second; with radius 2 and mult 2 that is 5° per 5
		// s, and the rim speed is the same for every gear.
		float k = 10 / ( ( SphereCollider ) CachedCollider ).radius;
		rotationParams = new TweenParms();
		// Kept alive so StopRotation can pause the same tween and StartRotation can resume it.
		rotationParams.AutoKill( false );
		rotationParams.Ease( EaseType.Linear );
		rotationParams.Loops( -1, LoopType.Incremental );
		rotationParams.Prop( "localRotation", new PlugQuaternion( new Vector3( 0, 0, k * rotationDirection ) ), true );
	}

	internal void StartRotation() {
		if( rotating ) {
			return;
		}
		if( rotationTween == null ) {
			rotationTween = HOTween.To( rotatingPart, 10 / rotationSpeedMult, rotationParams );
		} else {
			rotationTween.Play();
		}
		rotating = true;
	}

	internal void StopRotation() {
		if( !rotating ) {
			return;
		}
		if( rotationTween != null ) {
			rotationTween.Pause();
		}
		rotating = false;
	}

}
