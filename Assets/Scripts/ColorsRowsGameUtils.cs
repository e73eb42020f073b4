/*
 * Holds the swap puzzle's cell and item records; a cell owns its target position, color and type,
 * and places whatever item it is given.
 */
using UnityEngine;
public class ColorsRowsGameCell {
	public Vector2 position;
	public ColorsRowsGameColors color;
	public ColorsRowsGameTypes type;
	ColorsRowsGameItem _item;
	public ColorsRowsGameCell(Vector2 p, ColorsRowsGameColors c, ColorsRowsGameTypes t) {
		position = p;
		color = c;
		type = t;
	}
	public ColorsRowsGameItem item {
		get {
			return _item;
		}
		// Setting an item snaps it to this cell, and the Vector2 becomes a Vector3 with z set to
		// 0. Setting null clears the cell without moving anything.
		set {
			_item = value;
			if (_item != null) {
				_item.itemTransform.localPosition = position;
			}
		}
	}
}
[System.Serializable]
public class ColorsRowsGameItem {
	public Transform itemTransform;
	public ColorsRowsGameColors color;
	public ColorsRowsGameTypes type;
}
