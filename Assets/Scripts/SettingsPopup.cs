/*
 * Binds two volume sliders and five check boxes to GameConfig, applying each change as it happens
 * and saving only when the popup closes. Show locks input, claims the cursor, records and disables
 * the interface states, lays out the buttons, loads the current values and enables the colliders,
 * and Hide undoes these steps. Clicks arrive through OnSomeTransformClicked and pin drags through
 * TryStartDrag and MakeDrag, both overrides of ServicePopupBase. The ifaceNoRestore flag carries
 * the return-to-menu choice from the click handler into Hide.
 */
using UnityEngine;
using Holoville.HOTween;
using CodeStage.Tools.Extensions;

/// <summary>
/// Changes take effect at once through GameConfig. They are saved on close, on return to menu or on
/// an outside click.
/// </summary>
public class SettingsPopup : ServicePopupBase
{
  public TextMesh popupCaption;

  public Slider sfxSlider;
  public Slider musicSlider;
  public CheckBox fullScreenCheck;
  public CheckBox wideScreenCheck;
  public CheckBox systemCursorCheck;
  public CheckBox tutorialCheck;
  public CheckBox advancedCheck;

  public TextMesh closeCaption;
  public TextMesh returnToMenuCaption;

  public HLMNodeBase settingsLockNode;
  /// <summary>
  /// Found by name in Awake, locked with this popup as owner in Show and unlocked with the same
  /// owner in Hide.
  /// </summary>
  private HLMNodeBase inputHelperLock;
  /// <summary>
  /// Read from the interface's current states in Show and written back into the pending states by
  /// Hide.
  /// </summary>
  private Interface.State lastState;
  private Interface.TopState lastTopState;
  public CursorManager.CursorType cursor;

  /// <summary>
  /// Set only by the Return to Menu click. Hide reads it and then clears it.
  /// </summary>
  private bool ifaceNoRestore;

  protected override void Awake ()
  {
    // These captions never change, so they are rendered once here. The close caption is rendered
    // in Show because its text depends on inGame.
    FontManager.Instance.RenderTextMesh(popupCaption, 0, TextMessageDB.IDs.SETTINGS_CAPTION, 1);
    FontManager.Instance.RenderTextMesh(sfxSlider.caption, 0, TextMessageDB.IDs.SFX_VOLUME, 0);
    FontManager.Instance.RenderTextMesh(musicSlider.caption, 0, TextMessageDB.IDs.MUSIC_VOLUME, 0);
    FontManager.Instance.RenderTextMesh(fullScreenCheck.caption, 0, TextMessageDB.IDs.FULLSCREEN, 0);
    FontManager.Instance.RenderTextMesh(wideScreenCheck.caption, 0, TextMessageDB.IDs.WIDESCREEN, 0);
    FontManager.Instance.RenderTextMesh(systemCursorCheck.caption, 0, TextMessageDB.IDs.SYSTEM_CURSOR, 0);
    FontManager.Instance.RenderTextMesh(tutorialCheck.caption, 0, TextMessageDB.IDs.TUTORIAL, 0);
    FontManager.Instance.RenderTextMesh(advancedCheck.caption, 0, TextMessageDB.IDs.ADVANCED_MODE, 0);
    FontManager.Instance.RenderTextMesh(returnToMenuCaption, 0, TextMessageDB.IDs.RETURN_TO_MENU, 1);

    // Show and Hide use this node directly, so a node named InputHelper must exist when Awake
    // runs.
    inputHelperLock = HLMNodeBase.FindNode("InputHelper");

    base.Awake ();
  }

  public void Show(bool inGame)
  {
    settingsLockNode.IsLocked = true;
    inputHelperLock.LockObject (this);
    // Claim key 10 must match the key released in Hide.
    CursorManager.Instance.ClaimCursor (10, cursor);
    fadeEffectPlane.SetActive(true);

    // Stores the interface states before disabling them, so Hide can restore them.
    lastState = Interface.Instance.curState;
    lastTopState = Interface.Instance.curTopState;

    // The Disabled states go into the pending fields, not the current ones, so the states recorded
    // just above are those active when Show was called.
    Interface.Instance.pendState = Interface.State.Disabled;
    Interface.Instance.pendTopState = Interface.TopState.Disabled;

    // In game, Close and Return to Menu sit side by side at ±0.35. Otherwise Close is centred and
    // Return to Menu is hidden.
    if (inGame) {
      // The close caption is relabelled with SETTINGS_PLAY, since closing here resumes play.
      FontManager.Instance.RenderTextMesh(closeCaption, 0, TextMessageDB.IDs.SETTINGS_PLAY, 1);      
      UnityExtensions.SetLocalPositionX(closeCaption.transform, 0.35f);
      UnityExtensions.SetLocalPositionX(returnToMenuCaption.transform, -0.35f);
      returnToMenuCaption.gameObject.SetActive(true);
    }
    else {
      FontManager.Instance.RenderTextMesh(closeCaption, 0, TextMessageDB.IDs.CLOSE_POPUP, 1);      
      UnityExtensions.SetLocalPositionX(closeCaption.transform, 0f);
      returnToMenuCaption.gameObject.SetActive (false);
    }
    
    // Runs before the colliders are enabled, so every control shows its stored value before it can
    // be clicked.
    LoadSettings ();

    // Both the slider bars and their pins take input: a click on the bar jumps the value, and the
    // pin is dragged.
    sfxSlider.pin.collider.enabled = true;
    sfxSlider.collider.enabled = true;
    musicSlider.pin.collider.enabled = true;
    musicSlider.collider.enabled = true;
    fullScreenCheck.collider.enabled = true;
    wideScreenCheck.collider.enabled = true;
    systemCursorCheck.collider.enabled = true;
    tutorialCheck.collider.enabled = true;
    advancedCheck.collider.enabled = true;
    closeCaption.collider.enabled = true;
    returnToMenuCaption.collider.enabled = true;
    
    base.Show ();
  }

  public override void Hide()
  {
    // Colliders are turned off first, so no click reaches the controls while the popup closes.
    sfxSlider.pin.collider.enabled = false;
    sfxSlider.collider.enabled = false;
    musicSlider.pin.collider.enabled = false;
    musicSlider.collider.enabled = false;
    fullScreenCheck.collider.enabled = false;
    wideScreenCheck.collider.enabled = false;
    systemCursorCheck.collider.enabled = false;
    tutorialCheck.collider.enabled = false;
    advancedCheck.collider.enabled = false;
    closeCaption.collider.enabled = false;
    returnToMenuCaption.collider.enabled = false;

    settingsLockNode.IsLocked = false;
    inputHelperLock.UnlockObject (this);
    CursorManager.Instance.ReleaseCursor (10);

    // After a return to the main menu the saved states are not restored. The flag resets so the
    // next close restores normally.
    if(ifaceNoRestore == false)
    {
      Interface.Instance.pendState = lastState;
      Interface.Instance.pendTopState = lastTopState;
    }
    else
    {
      ifaceNoRestore = false;
    }
    
    fadeEffectPlane.SetActive(false);

    base.Hide();
  }
  
  void LoadSettings()
  {
    sfxSlider.Value = GameConfig.Instance.configParams.sfxVolume;
    musicSlider.Value = GameConfig.Instance.configParams.musicVolume;

    // These only set what the controls show. Nothing is applied to GameConfig until a control is
    // clicked or dragged.
    fullScreenCheck.Checked = GameConfig.Instance.configParams.fullScreen;

    wideScreenCheck.Checked = GameConfig.Instance.configParams.wideScreen;
    // The widescreen box is inert while fullscreen is checked. The click handler tests enabled.
    wideScreenCheck.enabled = !fullScreenCheck.Checked;

    systemCursorCheck.Checked = GameConfig.Instance.configParams.systemCursor;
    // The tutorial state is read from TutorialManager rather than configParams, while clicks write
    // it through GameConfig.SetTutorial.
    tutorialCheck.Checked = TutorialManager.Instance.tutorialEnabled;
    advancedCheck.Checked = GameConfig.Instance.configParams.advancedMode;
  }

  /// <summary>
  /// By this point every change has already been applied by the click and drag handlers, so this
  /// call only persists them.
  /// </summary>
  public void SaveSettings ()
  {
    GameConfig.Instance.SaveSettings ();
  }

  protected override bool TryStartDrag (Transform clickedTransform)
  {
    // Only slider pins drag. A click on a slider bar jumps the value instead.
    if (clickedTransform == sfxSlider.pin.transform)
      return true;
    if (clickedTransform == musicSlider.pin.transform)
      return true;

    return false;
  }

  protected override void MakeDrag (Transform draggedTransform, Vector3 originalPos, Vector3 offset)
  {
    // Only horizontal travel counts: the pin's x at drag start plus the mouse's x movement.
    float moveOffs = offset.x;
    // For example, if the pin started at local x 0.2 and the mouse has moved 0.1 to the right,
    // finalPos is 0.3, which RecalcValue turns into a value.
    float finalPos = draggedTransform.parent.InverseTransformPoint (originalPos).x + moveOffs;

    if (draggedTransform == sfxSlider.pin) {
      sfxSlider.RecalcValue (finalPos);
      // ApplyVolume takes the music volume first, then sfx.
      GameConfig.Instance.ApplyVolume (musicSlider.Value, sfxSlider.Value);
    }
    else if (draggedTransform == musicSlider.pin) {
      musicSlider.RecalcValue (finalPos);
      // Both values are passed every time, so the volume that did not change is applied again as
      // it is.
      GameConfig.Instance.ApplyVolume (musicSlider.Value, sfxSlider.Value);
    }
  }

  protected override void OnSomeTransformClicked (Transform clickedTransform, Vector3 point)
  {
    // The first branch whose transform matches wins, and a click on any other transform does
    // nothing.
    if (clickedTransform == sfxSlider.transform) {
      // Converts the hit point into the slider's local space before recalculating.
      Vector3 localPoint = clickedTransform.worldToLocalMatrix.MultiplyPoint (point);
      sfxSlider.RecalcValue (localPoint.x);
      GameConfig.Instance.ApplyVolume (musicSlider.Value, sfxSlider.Value);
    }
    else if (clickedTransform == musicSlider.transform) {
      Vector3 localPoint = clickedTransform.worldToLocalMatrix.MultiplyPoint (point);
      musicSlider.RecalcValue (localPoint.x);
      GameConfig.Instance.ApplyVolume (musicSlider.Value, sfxSlider.Value);
    }
    else if (clickedTransform == fullScreenCheck.transform) {
      fullScreenCheck.Checked = !fullScreenCheck.Checked;
      // Checking fullscreen disables the widescreen box but keeps its Checked value, so unchecking
      // fullscreen makes the old choice active again.
      wideScreenCheck.enabled = !fullScreenCheck.Checked;
      GameConfig.Instance.SetFullScreen (fullScreenCheck.Checked);
    }
    else if (clickedTransform == wideScreenCheck.transform && wideScreenCheck.enabled) {
      wideScreenCheck.Checked = !wideScreenCheck.Checked;
      GameConfig.Instance.SetWideScreen (wideScreenCheck.Checked);
    }
    else if (clickedTransform == systemCursorCheck.transform) {
      systemCursorCheck.Checked = !systemCursorCheck.Checked;
      GameConfig.Instance.ChangeCursor (systemCursorCheck.Checked);
    }
    else if (clickedTransform == tutorialCheck.transform) {
      tutorialCheck.Checked = !tutorialCheck.Checked;
      GameConfig.Instance.SetTutorial (tutorialCheck.Checked);
    }
    else if (clickedTransform == advancedCheck.transform) {
      advancedCheck.Checked = !advancedCheck.Checked;
      GameConfig.Instance.SetAdvancedMode (advancedCheck.Checked);
    }
    else if (clickedTransform == closeCaption.transform) {
      // Saves before Hide, so the settings are written even though the popup's own state is torn
      // down next.
      AudioManager.InvokePlay (SoundID.Create (SoundType.MENU_CLICK));
      SaveSettings ();
      Hide ();
    }
    else if (clickedTransform == returnToMenuCaption.transform) {
      AudioManager.InvokePlay (SoundID.Create (SoundType.MENU_CLICK));
      SaveSettings ();
      // The main menu is requested before Hide runs, and the flag below keeps Hide from writing
      // back the interface states that Show recorded.
      GameConfig.Instance.ReturnToMainMenu ();
      // Set before Hide, which reads and clears it.
      ifaceNoRestore = true;
      Hide ();
    }
  }

  /// <summary>
  /// Runs the same save and hide as Close, but without the click sound. The interface states are
  /// restored, because the flag is clear on this path.
  /// </summary>
  protected override void SaveAndHide()
  {                   
    SaveSettings ();
    Hide ();
  }
}
