/*
 * A clickable portal that sends the master scene to another scene, either plainly or as a closeup.
 * Hovering starts a fade on clickEffectPlane, shows a tooltip and claims a portal or closeup
 * cursor. Clicking a disabled portal shows the unit's context message instead. The effect is a
 * state machine held in phase, advanced by DoEffect requests and by FadeCompleteCallback as each
 * fade ends.
 */
using UnityEngine;

public class Portal_Activator: GameSceneRichComponent, ICloseupEventsReceiver, ISceneActivationEventsReceiver {

	private bool autoHoverOut = false;
	public GameObject clickEffectPlane;
	[HideInInspector] public CloseupParams closeupParams;
	public HogScene scene;
	[HideInInspector] public bool portalEnabled;
	/// <summary>
	/// The setter also toggles the active-zone particle for this collider; writing the
	/// portalEnabled field directly skips that.
	/// </summary>
	public bool PortalEnabled {
		get { return portalEnabled; }
		set {
			if(value)
			{
				master.activeZoneHelper.TryEnableParticle(activeZoneCollider);
			}
			else
			{
				master.activeZoneHelper.TryDisableParticle(activeZoneCollider);
			}
			portalEnabled = value;
		}
	}
	
	public enum EffectPhase {
		Inactive, HoverIn, HoverHold, HoverOut
	}
	
	/// <summary>
	/// The HoverIn fade ends as FadeOut and moves to HoverHold, and a click that set autoHoverOut
	/// chains straight into HoverOut. Any other completion returns to Inactive.
	/// </summary>
	void FadeCompleteCallback(GameObject target, ObjectFader.Operation opType)
	{
		if(opType == ObjectFader.Operation.FadeOut)
		{
			phase = EffectPhase.HoverHold;
			if(autoHoverOut)
			{
				autoHoverOut = false;
				DoEffect(EffectPhase.HoverOut);
			}
		}
		else
		{
			phase = EffectPhase.Inactive;
		}
	}

	[HideInInspector] private Portal_Visualizer pv;
	private void GetPV()
	{
        pv= GetComponent<Portal_Visualizer>();
	}
	
	override public Collider activeZoneCollider { get { return collider; } }
	override public void OnClick()
	{
		if(!portalEnabled)
		{
			if(pv == null) GetPV();
			// Needs a Portal_Visualizer on this object whose UnitName is a registered unit;
			// otherwise the dictionary indexer throws.
			LogicalUnit lu = LogicalUnitProcessor.Instance.units[pv.UnitName];
			if(lu.CurrentState.stateType == LogicalUnit.StateType.Portal && lu.CurrentState.contextMsgId.IsValid)
			{
				InfoBar.Instance.Show(lu.CurrentState.contextMsgId, GameConfig.Instance.infoMsgSceneDelay);
			}
		}
		else
		{
			if(closeupParams != null)
			{
				// With a closeup, the effect plays in and then out by itself, and this object
				// listens for closeup events until the pop-in completes.
				autoHoverOut = true;
				DoEffect(EffectPhase.HoverIn);
				CloseupEventProcessor.Instance.AddEventsReceiver(this);
				master.GoTo(scene, closeupParams);
			}
			else
			{
				autoHoverOut = false;
				DoEffect(EffectPhase.HoverIn);
				master.GoTo(scene, null);
			}
		}
	}
	
	public void DoEffect(EffectPhase request)
	{
		if(clickEffectPlane == null) return;
		
		switch(request)
		{
		case EffectPhase.HoverIn:
			// A HoverIn request while already in HoverIn is ignored, so the fade is not restarted.
			if(phase == EffectPhase.HoverOut || phase == EffectPhase.Inactive)
			{
				phase = EffectPhase.HoverIn;
				ObjectFader.Instance.Fade(clickEffectPlane, false, true,
					ObjectFader.Operation.FadeOut, GameConfig.Instance.portalHoverInEffectTime,
					new ObjectFader.FadeCompleteCallback(FadeCompleteCallback), master.SceneFadeEffectsContext);
			}
			// When the effect is already holding and a click set autoHoverOut, the completion is
			// simulated so that HoverOut starts at once.
			if(phase == EffectPhase.HoverHold && autoHoverOut)
			{
				FadeCompleteCallback(null, ObjectFader.Operation.FadeOut);
			}
			break;
		case EffectPhase.HoverOut:
			if(phase == EffectPhase.HoverIn || phase == EffectPhase.HoverHold)
			{
				phase = EffectPhase.HoverOut;
				ObjectFader.Instance.Fade(clickEffectPlane, false, true,
					ObjectFader.Operation.FadeIn, GameConfig.Instance.portalHoverOutEffectTime,
					new ObjectFader.FadeCompleteCallback(FadeCompleteCallback), master.SceneFadeEffectsContext);
			}
			break;
		// A hard reset: it stops any running fade, restores the plane's initial state and clears
		// autoHoverOut.
		case EffectPhase.Inactive:
		default:
			autoHoverOut = false;
			ObjectFader.Instance.Terminate(clickEffectPlane, false, master.SceneFadeEffectsContext);
			ObjectFader.Instance.SetInitialState(clickEffectPlane, false,
				ObjectFader.Params.DisableRenderer, false);
			phase = EffectPhase.Inactive;
			break;
		}
	}

	override public bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		if(pv == null) GetPV();
		LogicalUnit lu = LogicalUnitProcessor.Instance.units[pv.UnitName];

		NavManager.Instance.DimPortals(this);
		
		// In the state named "closed" the hover gets no tooltip, effect or cursor and returns
		// false, though portals were already dimmed.
		if(lu.CurrentState.name == "closed")
		{
			toolTipActivated = false;
			return false;
		}
		toolTipActivated = ToolTip.Instance.Show(mousePosition, lu.CurrentState.contextMsgId,
			GameConfig.Instance.ToolTipOffset, GameConfig.Instance.toolTipSceneDelay, ToolTip.ShowManner.Follow);
		DoEffect(EffectPhase.HoverIn);

		// Any operation type other than Closeup or Normal leaves the cursor unclaimed.
		switch(pv.defByStateNum[pv.Unit.currentStateNum].operation)
		{
		case Portal_Visualizer.OpType.Closeup:
			CursorManager.Instance.ClaimCursor(CursorManager.Priority.SceneElem, CursorManager.CursorType.Closeup);
			break;
		case Portal_Visualizer.OpType.Normal:
			CursorManager.Instance.ClaimCursor(CursorManager.Priority.SceneElem, CursorManager.CursorType.Portal);
			break;
		}
		return true;
	}
	
	private bool toolTipActivated;
	override public void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		if(pv == null) GetPV();

		// Hides the tooltip only if this object's own hover showed one.
		if(toolTipActivated) ToolTip.Instance.InitiateHide();
		DoEffect(EffectPhase.HoverOut);
		CursorManager.Instance.ReleaseCursor(CursorManager.Priority.SceneElem);
	}

	EffectPhase phase = EffectPhase.Inactive;

	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
	}

	public void OnSceneActivated(bool isOffscreen)
	{
		if(isOffscreen)
		{
			DoEffect(EffectPhase.Inactive);
		}
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		if(isOffscreen)
		{
			DoEffect(EffectPhase.Inactive);
			CursorManager.Instance.ReleaseCursor(CursorManager.Priority.SceneElem);
		}
	}

	public void OnCloseupTransitionBegin(bool isPopIn)
	{
		if(isPopIn)
			CursorManager.Instance.ClaimCursor(CursorManager.Priority.SceneTransition, CursorManager.CursorType.Closeup);
	}

	public void OnCloseupTransitionComplete(bool isPopIn)
	{
		if(isPopIn)
		{
			CloseupEventProcessor.Instance.RemoveEventsReceiver(this);
		}
	}
}
