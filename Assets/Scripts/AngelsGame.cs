/*
 * Runs a sliding puzzle in which pieces sit in a row of seven cells and, when clicked, either step
 * into the next cell or hop over one occupied cell into an empty one. Awake records each cell's
 * pose and required color from the item layout authored in the scene. PuzzleInit then restores the
 * saved occupancy or builds the starting layout. A click goes through OnInputEvent to moveItem,
 * whose tween locks the scene; when the tween completes, CheckPuzzleSolved unlocks the scene,
 * saves and tests for a win. Occupancy is stored as one item index per cell, with -1 for an empty
 * cell.
 */
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;
public class AngelsGame : MiniGameBase, IInputSlave {
	public AngelsGameItem[] items;
	/// <summary>
	/// One entry per slot: cell i takes its pose and target color from items[i] as placed in the
	/// scene, and its item field tracks the current occupant.
	/// </summary>
	AngelsGameCell[] cells;
	SaveData saveData;
	/// <summary>
	/// Reused for every move tween, so each completed move calls CheckPuzzleSolved.
	/// </summary>
	TweenParms moveTweenParams;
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
		// Fixed at seven slots, so items may hold at most seven entries or this loop runs past the
		// end of cells.
		cells = new AngelsGameCell[7];
		for (var i = 0; i < items.Length; i++) {
			var g = items[i];
			var cell = new AngelsGameCell(g.itemTransform.localPosition, g.itemTransform.localRotation, g.color);
			cells[i] = cell;
			if (g.color == AngelsGameColor.Neutral) {
				// Neutral items keep their place in the arrays, but their renderer is switched
				// off.
				g.itemTransform.renderer.enabled = false;
			}
		}
		moveTweenParams = new TweenParms();
		moveTweenParams.OnComplete(CheckPuzzleSolved);
		moveTweenParams.AutoKill(true);
	}
	public override bool PuzzleInit(int state) {
		saveData = saveDataManager.LoadData();
		if (saveData != null) {
			// Saved indexes map each cell to an item, with -1 marking an empty cell. Placement is
			// instant, so no tween or solve check runs here.
			for (var i = 0; i < saveData.cellsItemsIndexes.Length; i++) {
				var itemIndex = saveData.cellsItemsIndexes[i];
				if (itemIndex != -1) {
					cells[i].item = items[itemIndex];
				} else {
					cells[i].item = null;
				}
				updateItemInCell(cells[i], true);
			}
		} else {
			// game initialization
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);
			resetCells();
			// resetCells only fills saveData in memory, so the fresh layout is persisted here.
			saveDataManager.CommitData();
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
		// Clicks are ignored until the missing detail has been found.
		if (!missingDetailFound) {
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
		}
		RaycastHit hit;
		if (obj == null && Physics.Raycast(ray, out hit, float.PositiveInfinity, LAYER_MASK)) {
			var hitTransform = hit.transform;
			// The Replay object restores the starting layout, and this path returns Skip.
			if (hitTransform.name == "Replay") {
				AudioManager.InvokePlay(actionSound);
				resetCells();
			} else if (hitTransform != null && hitTransform.parent == cachedTransform) {
				// The sound and the Hit result follow even when moveItem finds no legal target.
				moveItem(hitTransform);
				// handle the hit
				AudioManager.InvokePlay(actionSound);
				return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
			}
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
	}
	void updateItemInCell(AngelsGameCell cell, bool instant = false) {
		if (cell.item != null) {
			if (instant) {
				cell.item.itemTransform.localPosition = cell.position;
				cell.item.itemTransform.localRotation = cell.rotation;
			} else {
				// The scene stays locked until the tween's OnComplete, CheckPuzzleSolved, releases
				// it; instant placement neither locks nor triggers the check.
				master.gameSceneLock.IsLocked = true;
				HOTween.To(cell.item.itemTransform, 0.2f, moveTweenParams
				           .NewProp("localRotation", new PlugQuaternion(cell.rotation))
				           .Prop("localPosition", new PlugVector3(cell.position)));
			}
		}
	}
	void resetCells() {
		// Starting layout: items 4, 5 and 6 in cells 0–2, cell 3 empty, and items 0, 1 and 2 in
		// cells 4–6. items[3] is not placed.
		cells[0].item = items[4];
		cells[1].item = items[5];
		cells[2].item = items[6];
		cells[3].item = null;
		cells[4].item = items[0];
		cells[5].item = items[1];
		cells[6].item = items[2];
		for (var i = 0; i < cells.Length; i++) {
			var cell = cells[i];
			updateItemInCell(cell, true);
		}
		// Records the layout in memory only; callers commit when they need it persisted.
		SaveGame(false);
	}
	void moveItem(Transform hitObject) {

		var item = getItem(hitObject);
		var cell = getCell(item);
		var itemIndex = System.Array.IndexOf(items, item);
		var cellIndex = System.Array.IndexOf(cells, cell);
		
		AngelsGameCell targetCell = null;
		// Items above index 3 move toward higher cells, items below 3 move toward lower cells, and
		// item 3 has no rule. From the start layout, clicking item 5 in cell 1 finds cell 2 taken
		// by item 6, so it tries cell 3, which is empty, and hops there.
		if (itemIndex > 3) {
			if (cellIndex < cells.Length - 1) {
				targetCell = cells[cellIndex+1];
				if (targetCell.item != null) {
					if (cellIndex < cells.Length - 2) {
						targetCell = cells[cellIndex + 2];
					}
				}
			}
		} else if (itemIndex < 3) {
			if (cellIndex > 0) {
				targetCell = cells[cellIndex-1];
				if (targetCell.item != null) {
					if (cellIndex > 1) {
						targetCell = cells[cellIndex - 2];
					}
				}
			}
		}
		// A move happens only when the chosen target is empty; otherwise nothing changes and no
		// tween starts.
		if (targetCell != null && targetCell.item == null) {
			targetCell.item = item;
			cell.item = null;
			updateItemInCell(targetCell);
		}
	}
	void CheckPuzzleSolved(TweenEvent e) {
		master.gameSceneLock.IsLocked = false;
		SaveGame(false);
		bool allSteppedOn = true;
		for (var i = 0; i < cells.Length; i++) {
			var cell = cells[i];
			// Empty cells are skipped, so only occupied cells must match their required color.
			if (cell.item != null) {
				if (cell.item.color != cell.color) {
					allSteppedOn = false;
					break;
				}
			}
		}
		if (allSteppedOn) {
			PuzzleSolved();
		}
	}
	AngelsGameItem getItem(Transform tr) {
		AngelsGameItem item = null;
		for (var i = 0; i < items.Length; i++) {
			if (items[i].itemTransform == tr) {
				item = items[i];
			}
		}
		return item;
	}
	AngelsGameCell getCell(AngelsGameItem item) {
		AngelsGameCell cell = null;
		for (var i = 0; i < cells.Length; i++) {
			if (cells[i].item == item) {
				cell = cells[i];
			}
		}
		return cell;
	}
	public override void OnPuzzleStateChanged(int newState, string unitName) {
		if (newState == 1) {
            ActivateMissingDetail(true, false);
			saveDataManager.CommitData();
		}
	}
	/// <summary>
	/// Writes each cell's item index, or -1 when the cell is empty, into saveData; passing commit
	/// also persists it.
	/// </summary>
	protected void SaveGame(bool commit = false) {
		if (saveData != null) {
			if (saveData.cellsItemsIndexes == null) {
				saveData.cellsItemsIndexes = new int[items.Length];
			}
			for (var i = 0; i < items.Length; i++) {
				var item = cells[i].item;
				if (item != null) {
					var itemIndex = System.Array.IndexOf(items, item);
					if (item != null) {
						saveData.cellsItemsIndexes[i] = itemIndex;
					} else {
						saveData.cellsItemsIndexes[i] = -1;
					}
				} else {
					saveData.cellsItemsIndexes[i] = -1;
				}
			}
		}
		if (commit) {
			saveDataManager.CommitData();
		}
	}
	protected override void PrepareForSkip() {
		for (var i = 0; i < items.Length; i++) {
			HOTween.Kill(items[i].itemTransform);
			// Item i gets a local Y of -0.1 - i/100, for example -0.12 for item 2, before the
			// sequence runs.
			items[i].itemTransform.SetLocalPositionY(-0.1f - (i / 100f));
		}
		var skipS = new Sequence(
			new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true)
		);
		var skipDuration = 2.0f;
		var tweenTypeParams = new TweenParms();
		tweenTypeParams.AutoKill(true).Ease(EaseType.EaseInOutCubic);
		for (var i = 0; i < cells.Length; i++) {
			var cell = cells[i];
			// Each cell gets back the item authored in it. All tweens are inserted at time 0, so
			// they run together for two seconds before AfterPuzzleSkipped fires.
			cell.item = items[i];
			skipS.Insert(
				0,
				HOTween.To(
				cell.item.itemTransform,
				skipDuration,
				tweenTypeParams.NewProp(
				"localRotation",
				new PlugQuaternion(cell.rotation))
			           .Prop("localPosition",
			           new PlugVector3(cell.position)))
			);
		}
		skipS.Play();
	}
}
