/*
 * Runs a sliding-block puzzle in which five blocks are dragged with the pointer and dropped either
 * onto a grid inside the game field's box collider or outside it, where they rest at 0.75 scale.
 * PuzzleInit restores block transforms from CustomDataManager save data, or lays them out in a
 * fixed arrangement for state 2, and then grabs input. OnInputEvent handles each press by
 * raycasting to pick a block. It handles each release on the dragged block by snapping the drop,
 * checking it against the field and the other blocks, and then tweening the block into place or
 * back. lastPickedBlock links the pick, the drop and the snap tween's onAlignedDrop callback,
 * which refreshes the save data and calls PuzzleSolved once every block collider lies inside the
 * field. PrepareForSkip kills running tweens and animates all blocks to the fixed layout.
 */
using System;
using UnityEngine;

public class BlocksGame : MiniGameBase, IInputSlave
{
	public Block blockBlue;

	public Block blockRed;

	public Block blockViolet;

	public Block blockYellow;

	public Block blockGreen;

	public Transform gameField;

	/// <summary>
	/// Every block's colliders together; drops are tested for overlap against this array, and the
	/// solved check needs all of them inside the field.
	/// </summary>
	public BoxCollider[] allBlocksColliders;

	public float snapToGridDuration = 0.1f;

	/// <summary>
	/// Read once in Awake, so changing it later does not affect the snap tween.
	/// </summary>
	public Holoville.HOTween.EaseType snapToGridEasing = Holoville.HOTween.EaseType.EaseInBack;

	public float dragThreshold = 0.005f;

	/// <summary>
	/// Block being dragged; cleared when a drop is rejected, when it is accepted outside the field,
	/// or in onAlignedDrop after the snap tween ends.
	/// </summary>
	private Block lastPickedBlock;

	private BoxCollider cachedGameFieldCollider;

	/// <summary>
	/// World position the block had when picked, before z was lifted; a rejected drop tweens back
	/// to it with z set to 0.
	/// </summary>
	private Vector3 originalContainerPosition;

	private SaveData saveData;

	private CustomDataManager<SaveData> saveDataManager;

	/// <summary>
	/// These parameter sets are reused for every tween; NewProp replaces the property set before
	/// each use.
	/// </summary>
	private Holoville.HOTween.TweenParms snapToGridTweenParams;

	private Holoville.HOTween.TweenParms blockMoveTweenParams;

	private Holoville.HOTween.TweenParms scaleTweenParams;

	private const float GRID_STEP = 0.12f;

	/// <summary>
	/// World positions and local scales of the five blocks; written by updateSaveData and applied
	/// in PuzzleInit.
	/// </summary>
	private class SaveData
	{
		public Vector3 posBlue;

		public Vector3 posRed;

		public Vector3 posViolet;

		public Vector3 posYellow;

		public Vector3 posGreen;

		public Vector3 scaleBlue;

		public Vector3 scaleRed;

		public Vector3 scaleViolet;

		public Vector3 scaleYellow;

		public Vector3 scaleGreen;
	}

	/// <summary>
	/// Stays -1 until PuzzleInit runs; the value 2 makes OnInputEvent skip all input.
	/// </summary>
	private int initedWithState = -1;

	protected override void Awake()
	{
		base.Awake();
		saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);
		cachedGameFieldCollider = gameField.collider as BoxCollider;
		snapToGridTweenParams = new Holoville.HOTween.TweenParms();
		snapToGridTweenParams.AutoKill(true);
		snapToGridTweenParams.Ease(snapToGridEasing);
		// onAlignedDrop runs only when the snap animation has finished, not at the moment of
		// release.
		snapToGridTweenParams.OnComplete(onAlignedDrop);
		scaleTweenParams = new Holoville.HOTween.TweenParms();
		scaleTweenParams.AutoKill(true);
		blockMoveTweenParams = new Holoville.HOTween.TweenParms();
		blockMoveTweenParams.AutoKill(true);
		blockMoveTweenParams.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
	}

	public override bool PuzzleInit(int state)
	{
		initedWithState = state;
		if (state != 2)
		{
			// For any state but 2, saved transforms are applied if present; otherwise a new record
			// is built from the blocks' current transforms and committed at once, so the scene
			// layout becomes the first saved state.
			saveData = saveDataManager.LoadData();
			if (saveData != null)
			{
				blockBlue.CachedTransform.position = saveData.posBlue;
				blockRed.CachedTransform.position = saveData.posRed;
				blockViolet.CachedTransform.position = saveData.posViolet;
				blockYellow.CachedTransform.position = saveData.posYellow;
				blockGreen.CachedTransform.position = saveData.posGreen;
				blockBlue.CachedTransform.localScale = saveData.scaleBlue;
				blockRed.CachedTransform.localScale = saveData.scaleRed;
				blockViolet.CachedTransform.localScale = saveData.scaleViolet;
				blockYellow.CachedTransform.localScale = saveData.scaleYellow;
				blockGreen.CachedTransform.localScale = saveData.scaleGreen;
			}
			else
			{
				saveData = new SaveData();
				saveDataManager.InitNewData(saveData);
				updateSaveData();
				saveDataManager.CommitData();
			}
			// States other than 0, 1 and 2 load transforms but leave ActivateMissingDetail
			// uncalled.
			if (state == 0)
			{
				ActivateMissingDetail(false, true);
			}
			else if (state == 1)
			{
				ActivateMissingDetail(true, true);
			}
		}
		else
		{
			// State 2 places the blocks at full scale and at the same local positions that
			// PrepareForSkip animates to; nothing is loaded or saved, so saveData stays null.
			ActivateMissingDetail(true, true);
			blockBlue.transform.localScale = new Vector3(1f, 1f, 1f);
			blockGreen.transform.localScale = new Vector3(1f, 1f, 1f);
			blockRed.transform.localScale = new Vector3(1f, 1f, 1f);
			blockViolet.transform.localScale = new Vector3(1f, 1f, 1f);
			blockYellow.transform.localScale = new Vector3(1f, 1f, 1f);
			blockBlue.transform.localPosition = new Vector3(-0.04403947f, 0.09078977f, 0.8f);
			blockGreen.transform.localPosition = new Vector3(0.07596053f, 0.09078977f, 0.6f);
			blockRed.transform.localPosition = new Vector3(-0.1640395f, -0.02921024f, 0.5f);
			blockViolet.transform.localPosition = new Vector3(0.07596053f, -0.1492102f, 0.4f);
			blockYellow.transform.localPosition = new Vector3(-0.1640395f, 0.09078977f, 0.3f);
		}
		// Input is grabbed in every state; OnInputEvent itself ignores it in state 2.
		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.GrabInput(this, null);
		}
		return true;
	}

	private void initBlockScale(Block block)
	{
		initBlockScale(block, true);
	}

	private void initBlockScale(Block block, bool instant)
	{
		if (boundsContains(cachedGameFieldCollider.bounds, block.colliders))
		{
			if (instant)
			{
				block.CachedTransform.localScale = new Vector3(1f, 1f, 1f);
			}
		}
		else if (instant)
		{
			block.CachedTransform.localScale = new Vector3(0.75f, 0.75f, 1f);
		}
	}

	private void OnDisable()
	{
		if (InputHelper.Instance != null)
		{
			InputHelper.Instance.ReleaseInput(this);
		}
	}

	public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
	{
		// obj is null on a fresh press and is the dragged object on release: a press that hits a
		// block returns Drag, a release on lastPickedBlock returns Hit, and anything else returns
		// Skip.
		if (!missingDetailFound || initedWithState == 2)
		{
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
		}
		if (obj == null)
		{
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, LAYER_MASK))
			{
				Transform hitTransform = hitInfo.transform;
				// The field's own collider and objects outside this puzzle's hierarchy are
				// ignored.
				if (hitTransform != null && hitTransform != gameField && hitTransform.IsChildOf(cachedTransform))
				{
					lastPickedBlock = getBlockByCollider(hitTransform.collider as BoxCollider);
					if (lastPickedBlock != null)
					{
						AudioManager.InvokePlay(actionSound, null);
						originalContainerPosition = lastPickedBlock.CachedTransform.position;
						// z is raised to 0.01 while dragging; every settle path later writes z
						// back to 0.
						lastPickedBlock.CachedTransform.position = new Vector3(originalContainerPosition.x, originalContainerPosition.y, 0.01f);
						Holoville.HOTween.HOTween.To(lastPickedBlock.CachedTransform, 0.1f, scaleTweenParams.Ease(Holoville.HOTween.EaseType.EaseInCubic).NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(1f, 1f, 1f))));
						// Example: a block at (0.30, 0.10) with the pointer's world point at
						// (0.25, 0.12) gives an offset of (0.05, -0.02), and the negated values go
						// to InputHelper with the Drag action.
						Vector3 offset = lastPickedBlock.CachedTransform.position - master.cam.ScreenToWorldPoint(mousePosition);
						return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, lastPickedBlock.gameObject, true, 0f - offset.x, 0f - offset.y, 0f);
					}
				}
			}
		}
		else if (lastPickedBlock != null && obj == lastPickedBlock.gameObject)
		{
			Vector3 dropPosition = lastPickedBlock.CachedTransform.position;
			Vector3 position = dropPosition;
			// Snap to the GRID_STEP grid. Example: x = 0.29 gives 0.29 / 0.12 ≈ 2.42, which rounds
			// to 2, so x becomes 0.24.
			position.x = Mathf.Round(position.x / GRID_STEP) * GRID_STEP;
			position.y = Mathf.Round(position.y / GRID_STEP) * GRID_STEP;
			bool dropAccepted = false;
			bool snappedInField = false;
			// The block sits at the snapped position only so its collider bounds can be tested
			// there; each branch below puts it back at dropPosition, so any tween starts from the
			// release point.
			lastPickedBlock.CachedTransform.position = position;
			if (boundsContains(cachedGameFieldCollider.bounds, lastPickedBlock.colliders))
			{
				// boundsIntersects skips a collider paired with itself, so the block is tested
				// only against the other blocks.
				if (!boundsIntersects(lastPickedBlock.colliders, allBlocksColliders))
				{
					dropAccepted = true;
					snappedInField = true;
					lastPickedBlock.CachedTransform.position = dropPosition;
					// lastPickedBlock stays set through this tween because onAlignedDrop needs it.
					Holoville.HOTween.HOTween.To(lastPickedBlock.CachedTransform, snapToGridDuration, snapToGridTweenParams.NewProp("position", new Holoville.HOTween.Plugins.Core.PlugVector3(position)));
				}
				else
				{
					lastPickedBlock.CachedTransform.position = dropPosition;
				}
			}
			else
			{
				// Outside the field, the drop is tested at the 0.75 scale the block will settle
				// at. It must lie within the image bounds and touch neither the field nor another
				// block. The scale then returns to 1 so the shrink tween below animates from full
				// size.
				lastPickedBlock.CachedTransform.position = dropPosition;
				lastPickedBlock.CachedTransform.localScale = new Vector3(0.75f, 0.75f, 1f);
				if (fitsInScreen(lastPickedBlock.colliders) && !boundsIntersects(cachedGameFieldCollider.bounds, lastPickedBlock.colliders) && !boundsIntersects(lastPickedBlock.colliders, allBlocksColliders))
				{
					dropAccepted = true;
				}
				lastPickedBlock.CachedTransform.localScale = new Vector3(1f, 1f, 1f);
			}
			if (!dropAccepted)
			{
				blockMoveTweenParams.NewProp("position", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(originalContainerPosition.x, originalContainerPosition.y, 0f)));
				// The block is placed at its original spot for a moment to test whether it was
				// picked from inside the field; if not, the return tween also shrinks it to 0.75.
				// It is then put back at dropPosition so the 0.2 s tween starts where it was
				// released.
				lastPickedBlock.CachedTransform.position = originalContainerPosition;
				lastPickedBlock.CachedTransform.position = new Vector3(lastPickedBlock.CachedTransform.position.x, lastPickedBlock.CachedTransform.position.y, 0f);
				if (!boundsContains(cachedGameFieldCollider.bounds, lastPickedBlock.colliders))
				{
					blockMoveTweenParams.Prop("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(0.75f, 0.75f, 1f)));
				}
				lastPickedBlock.CachedTransform.position = dropPosition;
				Holoville.HOTween.HOTween.To(lastPickedBlock.CachedTransform, 0.2f, blockMoveTweenParams);
				lastPickedBlock = null;
				AudioManager.InvokePlay(actionSound, null);
			}
			else if (!snappedInField)
			{
				// Accepted outside the field: z goes back to 0 and the block shrinks to 0.75 where
				// it was released, with no grid snap.
				lastPickedBlock.CachedTransform.position = dropPosition;
				lastPickedBlock.CachedTransform.position = new Vector3(lastPickedBlock.CachedTransform.position.x, lastPickedBlock.CachedTransform.position.y, 0f);
				Holoville.HOTween.HOTween.To(lastPickedBlock.CachedTransform, 0.1f, scaleTweenParams.Ease(Holoville.HOTween.EaseType.EaseOutCubic).NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(0.75f, 0.75f, 1f))));
				lastPickedBlock = null;
			}
			if (dropAccepted)
			{
				AudioManager.InvokePlay(actionSound, null);
			}
			// Hit is returned for every release on the dragged block, whether the drop was
			// accepted or not.
			return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null, false);
		}
		return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null, false);
	}

	public override void OnPuzzleStateChanged(int newState, string unitName)
	{
		// Only newState 1 is handled; the commit writes out the in-memory record that
		// updateSaveData keeps current.
		if (newState == 1)
		{
			ActivateMissingDetail(true, false);
			saveDataManager.CommitData();
		}
	}

	private void CheckPuzzleSolved()
	{
		// The save record is refreshed after every in-field drop, but the solve happens only when
		// every collider in allBlocksColliders lies fully inside the field.
		updateSaveData();
		if (boundsContains(cachedGameFieldCollider.bounds, allBlocksColliders))
		{
			PuzzleSolved();
		}
	}

	private void onAlignedDrop(Holoville.HOTween.TweenEvent p_callbackData)
	{
		// z drops from 0.01 to 0 before the solved check, and lastPickedBlock is cleared only
		// afterwards.
		lastPickedBlock.CachedTransform.position = new Vector3(lastPickedBlock.CachedTransform.position.x, lastPickedBlock.CachedTransform.position.y, 0f);
		CheckPuzzleSolved();
		lastPickedBlock = null;
	}

	private void updateSaveData()
	{
		// saveData is null after a state 2 init, so nothing is recorded then.
		if (saveData != null)
		{
			saveData.posBlue = blockBlue.CachedTransform.position;
			saveData.posRed = blockRed.CachedTransform.position;
			saveData.posViolet = blockViolet.CachedTransform.position;
			saveData.posYellow = blockYellow.CachedTransform.position;
			saveData.posGreen = blockGreen.CachedTransform.position;
			saveData.scaleBlue = blockBlue.CachedTransform.localScale;
			saveData.scaleRed = blockRed.CachedTransform.localScale;
			saveData.scaleViolet = blockViolet.CachedTransform.localScale;
			saveData.scaleYellow = blockYellow.CachedTransform.localScale;
			saveData.scaleGreen = blockGreen.CachedTransform.localScale;
		}
	}

	private bool boundsContains(Bounds container, Bounds content)
	{
		return container.Contains(content.min) && container.Contains(content.max);
	}

	/// <summary>
	/// A collider counts as inside only when both its min and max corners are in the container,
	/// which for axis-aligned boxes means the whole box. The test is in 3D, so z extents count. An
	/// empty array yields true.
	/// </summary>
	private bool boundsContains(Bounds container, BoxCollider[] content)
	{
		bool result = true;
		for (int i = 0; i < content.Length; i++)
		{
			BoxCollider boxCollider = content[i];
			Vector3 min = boxCollider.bounds.min;
			Vector3 max = boxCollider.bounds.max;
			if (!container.Contains(min) || !container.Contains(max))
			{
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// True as soon as any collider's box overlaps the container; an empty array yields false.
	/// </summary>
	private bool boundsIntersects(Bounds container, BoxCollider[] content)
	{
		bool result = false;
		for (int i = 0; i < content.Length; i++)
		{
			Bounds bounds = content[i].bounds;
			if (container.Intersects(bounds))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Compares every pair across the two arrays except a collider with itself, and returns true if
	/// any pair overlaps.
	/// </summary>
	private bool boundsIntersects(BoxCollider[] containers, BoxCollider[] contents)
	{
		bool result = false;
		for (int i = 0; i < containers.Length; i++)
		{
			Bounds containerBounds = containers[i].bounds;
			for (int j = 0; j < contents.Length; j++)
			{
				Bounds contentBounds = contents[j].bounds;
				if (containers[i] != contents[j] && containerBounds.Intersects(contentBounds))
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Compares only the x and y of each collider's world bounds with the Rect from
	/// master.GetImageBounds; z is ignored, and an empty array yields true.
	/// </summary>
	private bool fitsInScreen(BoxCollider[] content)
	{
		bool result = true;
		Rect imageBounds = master.GetImageBounds();
		for (int i = 0; i < content.Length; i++)
		{
			BoxCollider boxCollider = content[i];
			Bounds bounds = boxCollider.bounds;
			if (bounds.max.x > imageBounds.xMax || bounds.min.x < imageBounds.x || bounds.min.y < imageBounds.y || bounds.max.y > imageBounds.yMax)
			{
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Searches each block's collider array in the order blue, green, red, violet, yellow. A later
	/// match overwrites an earlier one, and the result is null when no block holds the collider.
	/// </summary>
	private Block getBlockByCollider(BoxCollider collider)
	{
		Block result = null;
		if (Array.IndexOf(blockBlue.colliders, collider) != -1)
		{
			result = blockBlue;
		}
		if (Array.IndexOf(blockGreen.colliders, collider) != -1)
		{
			result = blockGreen;
		}
		if (Array.IndexOf(blockRed.colliders, collider) != -1)
		{
			result = blockRed;
		}
		if (Array.IndexOf(blockViolet.colliders, collider) != -1)
		{
			result = blockViolet;
		}
		if (Array.IndexOf(blockYellow.colliders, collider) != -1)
		{
			result = blockYellow;
		}
		return result;
	}

	protected override void PrepareForSkip()
	{
		// Running tweens on the blocks are killed first so they cannot move the blocks against the
		// skip animation.
		Holoville.HOTween.HOTween.Kill(blockBlue.transform);
		Holoville.HOTween.HOTween.Kill(blockGreen.transform);
		Holoville.HOTween.HOTween.Kill(blockRed.transform);
		Holoville.HOTween.HOTween.Kill(blockViolet.transform);
		Holoville.HOTween.HOTween.Kill(blockYellow.transform);
		Holoville.HOTween.Sequence sequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().OnComplete(AfterPuzzleSkipped).AutoKill(true));
		Holoville.HOTween.TweenParms tweenParms = new Holoville.HOTween.TweenParms();
		tweenParms.AutoKill(true);
		tweenParms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		// All tweens start at time 0: scales reach 1 in 1 s and positions reach the fixed layout
		// in 2 s, after which AfterPuzzleSkipped runs.
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockBlue.transform, 1f, tweenParms.NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(1f, 1f, 1f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockBlue.transform, 2f, tweenParms.NewProp("localPosition", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(-0.04403947f, 0.09078977f, 0.8f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockGreen.transform, 1f, tweenParms.NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(1f, 1f, 1f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockGreen.transform, 2f, tweenParms.NewProp("localPosition", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(0.07596053f, 0.09078977f, 0.6f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockRed.transform, 1f, tweenParms.NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(1f, 1f, 1f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockRed.transform, 2f, tweenParms.NewProp("localPosition", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(-0.1640395f, -0.02921024f, 0.5f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockViolet.transform, 1f, tweenParms.NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(1f, 1f, 1f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockViolet.transform, 2f, tweenParms.NewProp("localPosition", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(0.07596053f, -0.1492102f, 0.4f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockYellow.transform, 1f, tweenParms.NewProp("localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(1f, 1f, 1f)))));
		sequence.Insert(0f, Holoville.HOTween.HOTween.To(blockYellow.transform, 2f, tweenParms.NewProp("localPosition", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(-0.1640395f, 0.09078977f, 0.3f)))));
		sequence.Play();
	}
}
