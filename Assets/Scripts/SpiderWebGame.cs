/*
 * Runs a web-untangling puzzle: nodes under the container are dragged across the game field. The
 * puzzle is solved once SpiderWebGameLines reports no crossing strand while the missing detail is
 * active. A first input event on a node picks it up and starts a drag, and the next event on that
 * same node drops it, either accepting the spot or tweening it back. Node positions are copied
 * into saveData after each accepted drop and committed at creation and on state change. Update and
 * the fly-back and skip tweens keep the lines redrawn while nodes move.
 */
using CodeStage.Tools.Extensions;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class SpiderWebGame : MiniGameBase, IInputSlave
{
	public Collider gameFieldCollider;
	public Transform container;
	public SpiderWebGameLines linesManager;
	public Transform[] nodes;
	public float dragThreshold = 0.005f;

	public float selectionScale = 1.1f;
	public EaseType flyBackEaseType = EaseType.EaseInCubic;

	/// <summary>
	/// The node currently being dragged, or null; a new node is only picked while this is null.
	/// </summary>
	internal Transform lastPickedNode;
	/// <summary>
	/// World position at pickup, the fly-back target when a drop is refused.
	/// </summary>
	internal Vector3 lastPickedNodePos;
	internal Vector3 lastMousePosition;
	internal bool dragging;

	private SaveData saveData;
	private CustomDataManager<SaveData> saveDataManager;

	internal TweenParms scaleTweenParams;
	internal TweenParms flyBackTweenParams;

	public Animation missingDetailActivation;

	protected override void Awake()
	{
		base.Awake();

		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

		scaleTweenParams = new TweenParms();
		scaleTweenParams.AutoKill(true);

		flyBackTweenParams = new TweenParms();
		flyBackTweenParams.AutoKill(true);
		flyBackTweenParams.Ease(flyBackEaseType);
		// Every fly-back frame redraws the lines so strands follow the returning node.
		flyBackTweenParams.OnUpdate(linesManager.Redraw);
	}

	public override bool PuzzleInit(int state)
	{
		saveData = saveDataManager.LoadData();
		if (saveData != null)
		{
			for (int i = 0; i < nodes.Length; i++)
			{
				// The saved array must hold at least as many entries as nodes.
				nodes[i].position = saveData.positions[i];
			}
		}
		else
		{
			saveData = new SaveData();
			saveDataManager.InitNewData(saveData);
			// A first run stores the authored node positions and commits them at once.
			SaveGame(commit: true);
		}

		// States other than 0 and 1 change nothing here.
		if (state == 0)
		{
			ActivateMissingDetail(false, true);
		}
		else if (state == 1)
		{
			ActivateMissingDetail(true, true);
		}

		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.GrabInput(this);
		}

		return true;
	}

	private void OnDisable()
	{
		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.ReleaseInput(this);
		}
	}


	private void Update()
	{
		if (dragging && lastPickedNode != null)
		{
			// While a node is dragged its strands are redrawn each frame, which also refreshes the
			// intersected flags CheckPuzzleSolved reads.
			linesManager.Redraw();
		}
	}


	public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
	{
		if (!missingDetailFound)
		{
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
		}

		if (obj == null)
		{
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, float.PositiveInfinity, LAYER_MASK))
			{
				Transform hitObj = hit.transform;
				// Hits on the field's own collider are ignored; only direct children of container
				// count as nodes.
				if (hitObj != null && hitObj.collider != gameFieldCollider)
				{
					if (hitObj.parent == container)
					{
						// interacting with net node
						if (lastPickedNode == null)
						{
							Transform node = hitObj;
							// A node still flying back or scaling cannot be picked until its tween
							// ends.
							if (!HOTween.IsTweening(node))
							{
								lastPickedNode = node;
								lastPickedNodePos = lastPickedNode.position;
								Vector3 mousePosOldRaw = mousePosition;
								// Offset from the cursor's world point to the node, negated and
								// passed with the Drag action; e.g. a node at x 1.0 with the
								// cursor at 0.8 gives 0.2, passed as -0.2.
								Vector3 delta = lastPickedNode.position - master.cam.ScreenToWorldPoint(mousePosOldRaw);
								AudioManager.InvokePlay(actionSound);
								StartDrag();
								return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, lastPickedNode.gameObject, true, -delta.x, -delta.y);
							}
						}
					}
				}
			}
		}
		else if (lastPickedNode != null && obj == lastPickedNode.gameObject)
		{
			// stopping drag
			if (IsDropAllowed(lastPickedNode))
			{
				// An accepted drop saves positions and checks for a solution; lastPickedNode is
				// cleared afterwards in both branches.
				AudioManager.InvokePlay(actionSound);
				StopDrag();
				CheckPuzzleSolved();
				lastPickedNode = null;
			}
			else
			{
				// StopDrag runs before the fly-back tween so the node scales back while it returns
				// to lastPickedNodePos.
				StopDrag();
				// fly back
				HOTween.To(lastPickedNode, .1f, flyBackTweenParams.NewProp("position", new PlugVector3(lastPickedNodePos)));
				lastPickedNode = null;
			}
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
	}

	private void StartDrag()
	{
		// Picking enlarges the node to selectionScale over 0.1 s; StopDrag later sets a fixed 1.7
		// scale, not the scale the node had before.
		dragging = true;
		float duration = .1f;
		// scaling
		HOTween.To(lastPickedNode, duration, scaleTweenParams.Ease(EaseType.EaseInCubic).NewProp("localScale", new PlugVector3(new Vector3(selectionScale, selectionScale, selectionScale))));
	}

	private void StopDrag()
	{
		dragging = false;
		float duration = .1f;
		// unscaling
		HOTween.To(lastPickedNode, duration, scaleTweenParams.Ease(EaseType.EaseOutCubic).NewProp("localScale", new PlugVector3(new Vector3(1.7f, 1.7f, 1.7f))));
	}

	public override void OnPuzzleStateChanged(int newState, string unitName)
	{
		// Finding the detail redraws the lines and plays the optional activation animation before
		// committing.
		if (newState == 1)
		{
			ActivateMissingDetail(true, false);
			linesManager.Redraw();

			if (missingDetailActivation != null)
			{
				missingDetailActivation.Play();
			}

			saveDataManager.CommitData();
		}
	}

	private void CheckPuzzleSolved()
	{
		// Positions are updated in memory only; commits happen at creation and on state change.
		SaveGame();

		// Nothing can be solved until the missing detail is active; one strand flagged by the last
		// Redraw keeps the puzzle unsolved.
		if (missingDetail.gameObject.activeInHierarchy)
		{
			bool ok = true;
			for (int i = 0; i < linesManager.lines.Length; i++)
			{
				if (linesManager.lines[i].intersected)
				{
					ok = false;
					break;
				}
			}
			if (ok)
			{
				PuzzleSolved();
			}
		}
	}

	protected void SaveGame(bool commit = false)
	{
		// A null saveData skips the copy, but commit is still honoured.
		if (saveData != null)
		{
			if (saveData.positions == null)
			{
				saveData.positions = new Vector3[nodes.Length];
			}
			for (int i = 0; i < nodes.Length; i++)
			{
				saveData.positions[i] = nodes[i].position;
			}
		}
		if (commit)
		{
			saveDataManager.CommitData();
		}
	}

	protected override void PrepareForSkip()
	{
		for (int i = 0; i < nodes.Length; i++)
		{
			HOTween.Kill(nodes[i]);
		}

		Sequence seq = new Sequence(new SequenceParms().OnUpdate(linesManager.Redraw).OnComplete(AfterPuzzleSkipped).AutoKill(true));
		TweenParms parms = new TweenParms();
		parms.AutoKill(true);
		parms.Ease(EaseType.EaseInOutCubic);
		// The seven nodes tween together over 2 s to fixed local positions whose z values step by
		// 0.01, redrawing the lines each frame; nodes needs at least seven entries.
		seq.Insert(0, HOTween.To(nodes[0], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(-0.3027907f, -0.2730628f, 0)))));
		seq.Insert(0, HOTween.To(nodes[1], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(-0.5049301f, -0.4686095f, 0.01f)))));
		seq.Insert(0, HOTween.To(nodes[2], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(-0.5093809f, 0.1051312f, 0.02f)))));
		seq.Insert(0, HOTween.To(nodes[3], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(0.4743371f, -0.49005f, 0.03f)))));
		seq.Insert(0, HOTween.To(nodes[4], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(0.4726267f, 0.0979114f, 0.04f)))));
		seq.Insert(0, HOTween.To(nodes[5], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(-0.05111219f, -0.1770274f, 0.05f)))));
		seq.Insert(0, HOTween.To(nodes[6], 2, parms.NewProp("localPosition", new PlugVector3(new Vector3(0.1727227f, -0.09059045f, 0.06f)))));
		seq.Play();
	}
	
	
	internal bool IsDropAllowed(Transform node)
	{
		// A drop is allowed only when the node collider's bounds lie within the game field
		// collider's bounds.
		return gameFieldCollider.bounds.Contains(node.collider.bounds);
	}

	private class SaveData
	{
		public Vector3[] positions;
	}
}
