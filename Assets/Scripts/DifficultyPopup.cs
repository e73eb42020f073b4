/*
 * A popup for choosing between two options, built on ServicePopupBase. Awake renders the captions
 * and the wrapped description texts. Show locks input, resets the selection to casual and stores
 * the callback. Clicks on the two checkboxes keep exactly one of them checked. Back, ok or
 * SaveAndHide report a code through the callback, and then Hide undoes what Show set: 0 for back
 * or close, 1 for casual and 2 for advanced.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;

public class DifficultyPopup : ServicePopupBase
{
	#region Public fields

	public TextMesh popupCaption;
	public CheckBox casual;
	public CheckBox advanced;
	public Renderer bgPlane;
	public TextMesh casualText1;
	public TextMesh casualText2;
	public TextMesh casualText3;
	public TextMesh advancedText1;
	public TextMesh advancedText2;
	public TextMesh advancedText3;
	public TextMesh backText;
    public TextMesh okText;
	public HLMNodeBase settingsLockNode;
	private HLMNodeBase inputHelperLock;
	#endregion
	
	#region Private fields

	Action<int> callback;

	#endregion

	#region Non public methods

	public float boundsMult = 0.8f;
	protected override void Awake()
	{
        FontManager.Instance.RenderTextMesh(popupCaption, 0, 70, 1);
		FontManager.Instance.RenderTextMesh(casual.caption, 0, 71, 1);
		FontManager.Instance.RenderTextMesh(advanced.caption, 0, 72, 1);

		// The wrap width for each description column is half the background width scaled by
		// boundsMult. For example, a 4-unit plane with 0.8 gives 1.6.
		float width = bgPlane.bounds.size.x * boundsMult / 2.0f;

		FontManager.Instance.RenderTextMeshWithSize(casualText1, 0, 80, width);
		FontManager.Instance.RenderTextMeshWithSize(casualText2, 0, 81, width);
		FontManager.Instance.RenderTextMeshWithSize(casualText3, 0, 82, width);			
		FontManager.Instance.RenderTextMeshWithSize(advancedText1, 0, 83, width);
		FontManager.Instance.RenderTextMeshWithSize(advancedText2, 0, 84, width);
		FontManager.Instance.RenderTextMeshWithSize(advancedText3, 0, 85, width);

		FontManager.Instance.RenderTextMesh(backText, 0, 75, 1);		
        FontManager.Instance.RenderTextMesh(okText, 0, 44, 1);		
		base.Awake();
	}

	/// <summary>
	/// Call Show before any click is handled or SaveAndHide runs, because both invoke callback
	/// directly. The InputHelper node is optional, and Hide releases its lock only if it was found.
	/// </summary>
	public void Show(Action<int> cb)
	{
		inputHelperLock = HLMNodeBase.FindNode("InputHelper");
		if (inputHelperLock != null)
		{
			inputHelperLock.LockObject(this);
		}

		settingsLockNode.IsLocked = true;
		fadeEffectPlane.SetActive(true);

		// Colliders are on only while the popup is visible, so clicks reach the controls just
		// then; Hide turns them off again.
		casual.collider.enabled = true;
		advanced.collider.enabled = true;
		backText.collider.enabled = true;
		okText.collider.enabled = true;

		// Each opening starts from casual, whatever was chosen before.
		casual.Checked = true;
		advanced.Checked = false;

		callback = cb;
		base.Show();
	}

	public override void Hide()
	{
		casual.collider.enabled = false;
		advanced.collider.enabled = false;
		backText.collider.enabled = false;
		okText.collider.enabled = false;

		settingsLockNode.IsLocked = false;

		if (inputHelperLock != null)
		{
			inputHelperLock.UnlockObject(this);
		}

		fadeEffectPlane.SetActive(false);		
		base.Hide();
	}

	protected override void OnSomeTransformClicked(Transform clickedTransform, Vector3 point)
	{		
		if (clickedTransform == casual.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
			casual.Checked = true;
			advanced.Checked = false;
		} else if (clickedTransform == advanced.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
			casual.Checked = false;
			advanced.Checked = true;
		} else if (clickedTransform == backText.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
            // The callback runs before Hide, while the locks and the fade plane are still active.
            callback(0);
			Hide();
        }
		else if (clickedTransform == okText.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
			// If neither box were checked, no callback would fire but the popup would still hide.
			// Show and the click handlers always leave one box checked.
			if (casual.Checked)
			{
                callback(1);
			}
			else if (advanced.Checked)
            {
            	callback(2);            
            }

			Hide();
		}
	}

	/// <summary>
	/// Reports 0, the same result as back.
	/// </summary>
	protected override void SaveAndHide()
	{
		callback(0);
		Hide();
	}

	#endregion
}
