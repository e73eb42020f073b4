/*
 * Plain records: a cell holds a target pose, a required color and its current item; an item pairs
 * a scene transform with its color.
 */
using UnityEngine;
[System.Serializable]
public class AngelsGameCell {
	public AngelsGameCell(Vector3 p, Quaternion r, AngelsGameColor c) {
		position = p;
		rotation = r;
		color = c;
	}
	public Vector3 position;
	public Quaternion rotation;
	public AngelsGameColor color;
	public AngelsGameItem item;
}
[System.Serializable]
public class AngelsGameItem {
	public Transform itemTransform;
	public AngelsGameColor color;
}
