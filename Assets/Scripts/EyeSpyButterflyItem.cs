/*
 * Puzzle piece; currentSlot is kept current by EyeSpyButterflySlot.AttachedItem.
 */
using UnityEngine;
using CodeStage.Tools.Unity;

public class EyeSpyButterflyItem: MonoBehaviourAugmented
{
	public EyeSpyButterflySlot currentSlot;
}
