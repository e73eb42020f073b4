/*
 * Runs a puzzle of rotating circles that carry colored diamonds in four slots. Clicking a circle
 * turns it 90 degrees and calls SwapDiamonds, which re-links diamonds with the neighbouring
 * circles. Awake reads the diamonds from each circle's children, records their start positions and
 * assigns their slots. PuzzleInit either restores saved rotations and slot links or deals a
 * shuffled layout. When the rotation tween completes, CheckPuzzleSolved unlocks the scene, saves
 * and tests whether every diamond matches the color of its parent circle.
 */
using System.Globalization;
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;
public class ColorCirclesGame : MiniGameBase, IInputSlave {
	public ColorCircle[] circles;
	private ColorCirclesDiamond[] diamonds;
	/// <summary>
	/// World positions of the diamonds as authored, index-aligned with diamonds; PrepareForSkip
	/// tweens each diamond back to its entry.
	/// </summary>
	private Vector3[] skipDiamondsPos;
	public float rotationDuration = 0.3f;
	public EaseType rotationEaseType = EaseType.EaseInOutCubic;
	private TweenParms rotationTweenParams;
	public float scaleMultiplier = 0.4f;
	public EaseType scaleEaseType = EaseType.EaseInOutCubic;
	private TweenParms scaleTweenParams;
	private SaveData saveData;
	private CustomDataManager<SaveData> saveDataManager;
	private class SaveData {
		public Quaternion[] rotations;
		public int[] diamondsPlacementCircle;
		public int[] diamondsPlacementIndex;
	}
	private void OnDisable() {
		if (InputHelper.Instance != null) {
			InputHelper.Instance.ReleaseInput(this);
		}
	}
	protected override void Awake() {
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
		rotationTweenParams = new TweenParms();
		rotationTweenParams.AutoKill(true);
		rotationTweenParams.Ease(rotationEaseType);
		scaleTweenParams = new TweenParms();
		scaleTweenParams.AutoKill(true);
		scaleTweenParams.Ease(scaleEaseType);
		InitializeDiamonds();
	}
	private void InitializeDiamonds() {
		var newDiamonds = new System.Collections.Generic.List<ColorCirclesDiamond>();
		var newSkipDiamondsPos = new System.Collections.Generic.List<Vector3>();
		for (var i = 0; i < circles.Length; i++) {
			var ciircle = circles[i];
			// Every child transform of a circle is treated as a diamond of that circle's color.
			int ciircleChildren = ciircle.transform.childCount;
			for (var c = 0; c < ciircleChildren; c++) {
				var childTr = ciircle.transform.GetChild(c);
				var diamond = new ColorCirclesDiamond();
				diamond.color = ciircle.color;
				diamond.parentCircle = ciircle;
				diamond.transform = childTr;
				newDiamonds.Add(diamond);
				newSkipDiamondsPos.Add(diamond.transform.position);

				var diaPos = childTr.transform.localPosition;
				// The slot is chosen from the local position formatted to three decimals in the
				// invariant culture, so small float noise still matches. x 0.157 gives slot 0, x
				// -0.157 slot 2, y 0.157 slot 1 and y -0.157 slot 3. A child at none of these
				// positions is recorded but not attached.
				var x = diaPos.x.ToString("0.000", CultureInfo.InvariantCulture);
				var y = diaPos.y.ToString("0.000", CultureInfo.InvariantCulture);
				if (x == "0.157") {
					ciircle.AttachDiamond(diamond, 0, false);
				} else if (x == "-0.157") {
					ciircle.AttachDiamond(diamond, 2, false);
				} else if (y == "0.157") {
					ciircle.AttachDiamond(diamond, 1, false);
				} else if (y == "-0.157") {
					ciircle.AttachDiamond(diamond, 3, false);
				}
			}
		}
		// The four slot offsets are read once from the diamonds of circles[0] and stored in shared
		// static fields, so circles[0] needs a diamond in every slot at this point.
		ColorCircle.attachmentPlace0 = circles[0].attachedDiamond0.transform.localPosition;
		ColorCircle.attachmentPlace1 = circles[0].attachedDiamond1.transform.localPosition;
		ColorCircle.attachmentPlace2 = circles[0].attachedDiamond2.transform.localPosition;
		ColorCircle.attachmentPlace3 = circles[0].attachedDiamond3.transform.localPosition;
		diamonds = newDiamonds.ToArray();
		skipDiamondsPos = newSkipDiamondsPos.ToArray();
	}
	public override bool PuzzleInit(int state) {
		saveData = saveDataManager.LoadData();
		if (saveData != null) {
			for (var i = 0; i < circles.Length; i++) {
				circles[i].transform.rotation = saveData.rotations[i];
				// The logical rotation is the saved Z angle rounded to whole degrees; for example,
				// 89.9996 becomes 90.
				circles[i].rotation = Mathf.RoundToInt(circles[i].transform.rotation.eulerAngles.z);
				// Links are cleared first, so each diamond is reattached, by diamond index, only
				// to its saved circle and slot.
				circles[i].ClearAttachedDiamondsLinks();
			}
			for (var i = 0; i < saveData.diamondsPlacementCircle.Length; i++) {
				var diamond = diamonds[i];
				var circleIndex = saveData.diamondsPlacementCircle[i];
				var indexIndex = saveData.diamondsPlacementIndex[i];
				var circle = circles[circleIndex];
				circle.AttachDiamond(diamond, indexIndex, true);
			}
		} else {
			// game initialization
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);
			var ds = new System.Collections.Generic.List<ColorCirclesDiamond>(diamonds);
			// New game: the diamonds are shuffled, each white circle takes one and places it in a
			// fixed slot chosen by its index 5 to 8, and every other circle takes four.
			ds.Shuffle();
			for (var i = 0; i < circles.Length; i++) {
				var circle = circles[i];
				if (circle.color == ColorCirclesGameColor.white) {
					var w = ds.RemoveLastAndReturn();
					if (i == 5) {
						circle.AttachDiamond(w, 1, true);
					} else if (i == 6) {
						circle.AttachDiamond(w, 0, true);
					} else if (i == 7) {
						circle.AttachDiamond(w, 2, true);
					} else if (i == 8) {
						circle.AttachDiamond(w, 3, true);
					}
				} else {
					var colorCircleDiamonds = ds.RemoveLastItemsAndReturn(4);
					circle.AttachDiamonds(colorCircleDiamonds, true);
				}
			}
			// Commits the dealt layout immediately.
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
			// Clicks are ignored while the clicked circle is still tweening, so one circle cannot
			// take overlapping turns.
			if (hitTransform != null && hitTransform.parent == cachedTransform && !HOTween.IsTweening(hitTransform)) {
				// handle the hit
				var rot = hitTransform.rotation.eulerAngles;
				// The target adds 90 degrees about Z; for example, a circle at 270 aims for 360,
				// and its logical rotation becomes 360.
				rot.z += 90;
				var startRotation = hitTransform.rotation;
				startRotation.eulerAngles = rot;
				var scale = hitTransform.localScale;
				scale.x += scaleMultiplier;
				scale.y += scaleMultiplier;
				// The circle is moved 0.2 along its local Z for the duration of the turn;
				// CheckPuzzleSolved moves it back.
				hitTransform.Translate(0, 0, 0.2f);
				master.gameSceneLock.IsLocked = true;
				AudioManager.InvokePlay(actionSound);
				HOTween.To(hitTransform, rotationDuration, rotationTweenParams.NewProp("rotation", new PlugQuaternion(startRotation))
				       .OnComplete(CheckPuzzleSolved, hitTransform));
				// Half the rotation time with two yoyo loops grows the circle by scaleMultiplier
				// and shrinks it back within the same total time as the turn.
				HOTween.To(hitTransform, rotationDuration / 2, scaleTweenParams.NewProp("localScale", new PlugVector3(scale))
				       .Loops(2, LoopType.Yoyo));
				var hitCircle = GetCircleByTransform(hitTransform);
				// Diamond links change now, before the animation ends, so the completion callback
				// already sees the new layout.
				SwapDiamonds(hitCircle);
				hitCircle.rotation = Mathf.RoundToInt(rot.z);
				return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
			}
	    }
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
	}
	public override void OnPuzzleStateChanged(int newState, string unitName) {
		if (newState == 1) {
			ActivateMissingDetail(true, false);
			saveDataManager.CommitData();
		}
	}
	private void SwapDiamonds(ColorCircle hittedCircle) {
		ColorCircle c;
		// Each present neighbour is handled in slot order 0 to 3, pairing neighbourN with slot N.
		if (hittedCircle.neighbor0 != null) {
			c = GetCircleByTransform(hittedCircle.neighbor0);
			hittedCircle.AttachDiamondFromNeighbor(c, 0);
		}
		if (hittedCircle.neighbor1 != null) {
			c = GetCircleByTransform(hittedCircle.neighbor1);
			hittedCircle.AttachDiamondFromNeighbor(c, 1);
		}
		if (hittedCircle.neighbor2 != null) {
			c = GetCircleByTransform(hittedCircle.neighbor2);
			hittedCircle.AttachDiamondFromNeighbor(c, 2);
		}
		if (hittedCircle.neighbor3 != null) {
			c = GetCircleByTransform(hittedCircle.neighbor3);
			hittedCircle.AttachDiamondFromNeighbor(c, 3);
		}
	}
	private ColorCircle GetCircleByTransform(Transform circleTransform) {
		ColorCircle circle = null;
		for (var i = 0; i < circles.Length; i++) {
			var c = circles[i];
			if (c.transform == circleTransform) {
				circle = c;
				break;
			}
		}
		// Returns null when no circle owns the transform.
		return circle;
	}
	private void CheckPuzzleSolved(TweenEvent e) {
		master.gameSceneLock.IsLocked = false;
		// The clicked transform arrives as the first callback parameter, passed from OnInputEvent.
		var t = e.parms[0] as Transform;
		if (t != null) {
			t.Translate(0, 0, -0.2f);
		}
		// This extra pass over circles 0 to 4 runs only when HOTween reports no tweens left.
		if (HOTween.totTweens == 0) {
			// fixing incorrect anim
			SwapDiamonds(circles[0]);
			SwapDiamonds(circles[1]);
			SwapDiamonds(circles[2]);
			SwapDiamonds(circles[3]);
			SwapDiamonds(circles[4]);
		}
		// Saves in memory without committing.
		SaveGame();
		// The win test runs only while circles[3] is visible; it then requires every diamond's
		// color to equal its parent circle's color.
		if (circles[3].visible) {
			var allSteppedOn = true;
			for (var i = 0; i < diamonds.Length; i++) {
				var diamond = diamonds[i];
				if (diamond.color != diamond.parentCircle.color) {
					allSteppedOn = false;
					break;
				}
			}
			if (allSteppedOn) {
				PuzzleSolved();
			}
		}
	}
	protected void SaveGame(bool commit = false) {
		if (saveData != null) {
			if (saveData.rotations == null) {
				saveData.rotations = new Quaternion[circles.Length];
			}
			for (var i = 0; i < circles.Length; i++) {
				saveData.rotations[i] = circles[i].transform.rotation;
			}
			if (saveData.diamondsPlacementCircle == null) {
				saveData.diamondsPlacementCircle = new int[diamonds.Length];
				saveData.diamondsPlacementIndex = new int[diamonds.Length];
			}
			for (var i = 0; i < diamonds.Length; i++) {
				var diamond = diamonds[i];
				var parentIndex = System.Array.IndexOf(circles, diamond.parentCircle);
				// A diamond not found in any slot of its parent is saved as slot 0.
				var diamondParentIndex = 0;
				if (diamond.parentCircle.attachedDiamond0 == diamond) {
					diamondParentIndex = 0;
				}
				else if (diamond.parentCircle.attachedDiamond1 == diamond) {
					diamondParentIndex = 1;
				}
				else if (diamond.parentCircle.attachedDiamond2 == diamond) {
					diamondParentIndex = 2;
				}
				else if (diamond.parentCircle.attachedDiamond3 == diamond) {
					diamondParentIndex = 3;
				}
				saveData.diamondsPlacementCircle[i] = parentIndex;
				saveData.diamondsPlacementIndex[i] = diamondParentIndex;
			}
		}
		if (commit) {
			saveDataManager.CommitData();
		}
	}
	/// <summary>
	/// Rounds to the nearest multiple of step; for example, 93 with step 90 gives 90.
	/// </summary>
	float AlignToGrid(float input, float step) {
		return Mathf.Round(input / step) * step;
	}
	protected override void PrepareForSkip() {
		// stop all tweens
		for (var i = 0; i < circles.Length; i++) {
			HOTween.Kill(circles[i].transform);
		}
		var skipS = new Sequence(
			new SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true)
		);
		var skipDuration = 2.0f;
		var tweenTypeParams = new TweenParms();
		tweenTypeParams.AutoKill(true).Ease(EaseType.EaseInOutCubic);
		// All diamonds tween in parallel back to their authored world positions, the layout they
		// were read from; then AfterPuzzleSkipped runs.
		for (var i = 0; i < skipDiamondsPos.Length; i++) {
			skipS.Insert(0, HOTween.To(diamonds[i].transform, skipDuration, tweenTypeParams
			                           .NewProp("position", new PlugVector3(skipDiamondsPos[i]))));
		}
		skipS.Play();
	}
}
