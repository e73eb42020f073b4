/*
 * Shows one paint target's colour: setting CurrentColor stores the enum value at once and tweens
 * the material towards the matching tint on the ColorationGame found in Awake. targetColor is the
 * goal colour that the game compares CurrentColor against.
 */
using CodeStage.Tools.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;


public class ColorationTarget : MonoBehaviourAugmented {


	internal ColorationColor targetColor;
	ColorationGame gameInstance;
	ColorationColor currentColor = ColorationColor.White;

	#region getters / setters
	public ColorationColor CurrentColor {
		get {
			return currentColor;
		}
		// Any value other than the five colours, White included, maps to tintWhite; the stored
		// value changes before the 0.3 s tween ends, so game checks see it at once.
		set {
			currentColor = value;
			Color newColor;
			if( currentColor == ColorationColor.Blue ) {
				newColor = gameInstance.tintBlue;
			} else if( currentColor == ColorationColor.Green ) {
				newColor = gameInstance.tintGreen;
			} else if( currentColor == ColorationColor.Pink ) {
				newColor = gameInstance.tintPink;
			} else if( currentColor == ColorationColor.Red ) {
				newColor = gameInstance.tintRed;
			} else if( currentColor == ColorationColor.Yellow ) {
				newColor = gameInstance.tintYellow;
			} else {
				newColor = gameInstance.tintWhite;
			}
			HOTween.To( this.CachedRenderer.material, 0.3f, new TweenParms().AutoKill( true ).Ease( EaseType.EaseInCubic ).Prop( "color", new PlugColor( newColor ) ) );
		}
	}
	#endregion


	#region Unity lifecycle

	void Awake() {
		gameInstance = FindObjectOfType( typeof( ColorationGame ) ) as ColorationGame; // could be done with a master reference, but whatever
	}

	#endregion


	#region methods
	internal void CurrentToTarget() {
		this.CurrentColor = targetColor;
	}
	#endregion

}
