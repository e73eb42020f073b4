/*
 * Holds a fixed position taken from the item it is built with. Assigning AttachedItem moves that
 * item there and points the item's currentSlot back to this slot.
 */
using UnityEngine;

public class EyeSpyButterflySlot
{
	EyeSpyButterflyItem attachedItem = null;
	public EyeSpyButterflyItem AttachedItem {
		set 
		{
			attachedItem = value;
			attachedItem.currentSlot = this;
			attachedItem.CachedTransform.position = slotPosition;
		}
		get
		{
			return attachedItem;
		}
	}

	readonly Vector3 slotPosition;

	public EyeSpyButterflySlot(EyeSpyButterflyItem item)
	{
		this.attachedItem = item;
		slotPosition = attachedItem.CachedTransform.position;
	}
}
