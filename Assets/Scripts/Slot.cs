/*
 * Holds one gear: assigning a gear snaps it to the slot's position and records the slot on the
 * gear; assigning null only clears the reference.
 */
using CodeStage.Tools.Unity;
using Holoville.HOTween;
using UnityEngine;


public class Slot : MonoBehaviourAugmented {

	Gear attachedGear;

	#region getters / setters
	public Gear AttachedGear {
		get {
			return attachedGear;
		}
		set {
			attachedGear = value;
			if( attachedGear != null ) {
				attachedGear.CachedTransform.position = CachedTransform.position;
				attachedGear.currentSlot = this;
			}
		}
	}
	#endregion


}
