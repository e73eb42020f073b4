/*
 * A scene element that plays a sound when clicked and shows a localized message in the info bar.
 * While it is hovered, it claims the cursor at scene-element priority as cursorType, which is
 * Action by default.
 */
using UnityEngine;
using System;

public class OnClick_InfoBar: GameSceneRichComponent {

	public Collider col;

	override public Collider activeZoneCollider { get { return col; } }
	public SoundID sound;
	
	public StringID stringID;
	
	public CursorManager.CursorType cursorType = CursorManager.CursorType.Action;
	override public void OnClick()
	{
		AudioManager.Instance.Play(sound, null);
		StringsHelper sh = new StringsHelper(stringID);
		// An invalid string ID shows nothing, but the click sound has already played.
		if(sh.IsValid) InfoBar.Instance.Show(sh, GameConfig.Instance.infoMsgSceneDelay);
	}

	override public bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ClaimCursor(CursorManager.Priority.SceneElem, cursorType);
		return true;
	}

	override public void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
	{
		CursorManager.Instance.ReleaseCursor(CursorManager.Priority.SceneElem);
	}
}
