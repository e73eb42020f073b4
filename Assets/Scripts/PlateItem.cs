/*
 * Pairs the transform to drag with the transform shown after a successful drop.
 */
using UnityEngine;

[System.Serializable]
public class PlateItem
{
	public Transform itemToFind;
	public Transform foundItem;
}
