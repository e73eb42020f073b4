/*
 * Runs a swap puzzle over twelve cells: the player picks one item, which is scaled up, then picks
 * another, and the two trade cells. Awake takes each cell's position, target color and target type
 * from the item authored at that index. PuzzleInit restores the saved cell-to-item indexes or
 * scatters the items at random. Every swap saves in memory right away and tests whether every cell
 * holds an item matching both its color and its type.
 */
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;
public class ColorsRowsGame : MiniGameBase, IInputSlave {
	public ColorsRowsGameItem[] items;
	ColorsRowsGameCell[] cells;
	/// <summary>
	/// The transform picked first; null when no pick is pending.
	/// </summary>
	Transform lastPicked;
	SaveData saveData;
	public float selectionScale = 1.1f;
	Vector3 selectedScale;
	Vector3 unselectedScale = Vector3.one;
	class SaveData {
		public int[] cellsItemsIndexes;
	}
	CustomDataManager<SaveData> saveDataManager;
	void OnDisable() {
		if (InputHelper.Instance != null) {
			InputHelper.Instance.ReleaseInput(this);
		}
	}
	protected override void Awake() {
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
		selectedScale = new Vector3(selectionScale, selectionScale, 1.0f);
		cells = new ColorsRowsGameCell[12];
		for (var i = 0; i < items.Length; i++) {
			var g = items[i];
			g.itemTransform.localScale = unselectedScale;
			var cell = new ColorsRowsGameCell(g.itemTransform.localPosition, g.color, g.type);
			cells[i] = cell;
		}
	}
	public override bool PuzzleInit(int state) {
		saveData = saveDataManager.LoadData();
		if (saveData != null) {
			for (var i = 0; i < saveData.cellsItemsIndexes.Length; i++) {
				// Assigning through the cell's item setter also moves the item onto that cell.
				cells[i].item = items[saveData.cellsItemsIndexes[i]];
				cells[i].item.itemTransform.localScale = unselectedScale;
			}
		} else {
			// game initialization
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);
			for (var i = 0; i < cells.Length; i++) {
				var cell = cells[i];
				cell.item = null;
			}
			for (var i = 0; i < items.Length; i++) {
				var item = items[i];
				item.itemTransform.localScale = unselectedScale;
				ColorsRowsGameCell c;
				// Random cells are drawn until an empty one comes up, so items must not outnumber
				// cells or this loop never ends.
				do {
					c = cells[Random.Range(0, cells.Length)];
				} while(c.item != null);
				c.item = item;
			}
			SaveGame(true);
		}
		if (state == 0) {
			ActivateMissingDetail(false);
		} else if (state == 1) {
			ActivateMissingDetail(true);
		}
		if (InputHelper.Instance != null) {
			InputHelper.Instance.GrabInput(this);
		}
		return true;
	}
	public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos) {
		if (!missingDetailFound) {
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
		}
		RaycastHit hit;
		if (obj == null && Physics.Raycast(ray, out hit, float.PositiveInfinity, LAYER_MASK)) {
			var hitTransform = hit.transform;
			if (hitTransform != null && hitTransform.parent == cachedTransform) {
				// A first click selects and enlarges an item. A second click on another item swaps
				// the two, while clicking the same item again deselects it. Both clicks return
				// Hit.
				if (lastPicked == null) {
					lastPicked = hitTransform;
					var item = getItem(lastPicked);
					item.itemTransform.localScale = selectedScale;
				} else {
					if (hitTransform != lastPicked) {
						AudioManager.InvokePlay(actionSound);
						switchItems(lastPicked, hitTransform);
					} else {
						lastPicked.localScale = unselectedScale;
					}
					lastPicked = null;
				}
				return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
			}
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
	}
	void switchItems(Transform transform1, Transform transform2) {
		var item1 = getItem(transform1);
		var item2 = getItem(transform2);
		item1.itemTransform.localScale = unselectedScale;
		item2.itemTransform.localScale = unselectedScale;
		var cell1 = getCell(item1);
		var cell2 = getCell(item2);
		// The cell setters move each item to its new cell instantly.
		cell1.item = item2;
		cell2.item = item1;
		// Called directly after each swap rather than from a tween, so the event is null.
		CheckPuzzleSolved(null);
	}
	ColorsRowsGameItem getItem(Transform tr) {
		ColorsRowsGameItem item = null;
		for(var i = 0; i < items.Length; i++) {
			if (items[i].itemTransform == tr) {
				item = items[i];
			}
		}
		// Returns null when no item owns the transform.
		return item;
	}
	ColorsRowsGameCell getCell(ColorsRowsGameItem item) {
		ColorsRowsGameCell cell = null;
		for(var i = 0; i < cells.Length; i++) {
			if (cells[i].item == item) {
				cell = cells[i];
			}
		}
		return cell;
	}
	void CheckPuzzleSolved(TweenEvent e) {
		SaveGame();
		bool allSteppedOn = true;
		for (var i = 0; i < cells.Length; i++) {
			var cell = cells[i];
			// Every cell must hold an item here; a cell counts as correct only when both its color
			// and its type match.
			if (cell.item.color != cell.color) {
				allSteppedOn = false;
				break;
			}
			if (cell.item.type != cell.type) {
				allSteppedOn = false;
				break;
			}
		}
		if (allSteppedOn) {
			PuzzleSolved();
		}
	}
	public override void OnPuzzleStateChanged(int newState, string unitName) {
		if (newState == 1) {
			ActivateMissingDetail(true, false);
			saveDataManager.CommitData();
		}
	}
	protected void SaveGame(bool commit = false) {
		if (saveData != null) {
			if (saveData.cellsItemsIndexes == null) {
				saveData.cellsItemsIndexes = new int[items.Length];
			}
			for (var i = 0; i < cells.Length; i++) {
				// Stores, for each cell, the index of its item in items.
				saveData.cellsItemsIndexes[i] = System.Array.IndexOf(items, cells[i].item);
			}
		}
		if (commit) {
			saveDataManager.CommitData();
		}
	}
	protected override void PrepareForSkip() {
		for (var i = 0; i < items.Length; i++) {
			HOTween.Kill(items[i].itemTransform);
		}
		var skipS = new Sequence(
			new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true)
		);
		var skipDuration = 2.0f;
		var tweenTypeParams = new TweenParms();
		tweenTypeParams.AutoKill(true).Ease(EaseType.EaseInOutCubic);
		// Each item is tweened back to the position of the cell it was authored in, all starting
		// together; then AfterPuzzleSkipped runs.
		for (var i = 0; i < cells.Length; i++) {
			var cell = cells[i];
			skipS.Insert(
				0,
				HOTween.To(
				items[i].itemTransform,
				skipDuration,
				tweenTypeParams.NewProp(
				"localPosition",
				new PlugVector3(cell.position)))
			);
		}
		skipS.Play();
	}
}
