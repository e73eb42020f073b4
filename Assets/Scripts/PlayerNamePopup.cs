/*
 * A text-entry popup for a player name. Show locks the settings node, pre-fills the OnGUI text
 * field, asks it to select all and stores the callback. Ok passes the entered text with line
 * breaks removed, while cancel and SaveAndHide pass an empty string. Each path calls the callback
 * before Hide reverses the changes Show made.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System;

public class PlayerNamePopup : ServicePopupBase 
{
	#region Public fields

	public TextMesh popupCaption;
	public TextMesh okText;
	public TextMesh cancelText;
	public OnGUITextForTextMesh playerNameTextField;
	public HLMNodeBase settingsLockNode;
	#endregion

	#region Private fields

	Action<string> callback; 
	
	#endregion

	#region Non public methods

	protected override void Awake()
	{	
		FontManager.Instance.RenderTextMesh(okText, 0, 44, 1);
		FontManager.Instance.RenderTextMesh(cancelText, 0, 60, 1);
		FontManager.Instance.RenderTextMesh(popupCaption, 0, 61, 1);

		base.Awake();
	}

	public void Show(string playerName, Action<string> cb)
	{
		settingsLockNode.LockObject(this);
		// Unity calls OnGUI only on enabled components, so the field is drawn just while the popup
		// is shown.
		playerNameTextField.enabled = true;

		fadeEffectPlane.SetActive(true);
		playerNameTextField.text = playerName;

		callback = cb;

		okText.collider.enabled = true;
		cancelText.collider.enabled = true;
		playerNameTextField.SelectAllText();

		base.Show();
	}

	public override void Hide()
	{
		settingsLockNode.UnlockObject(this);
		playerNameTextField.enabled = false;
		fadeEffectPlane.SetActive(false);

		okText.collider.enabled = false;
		cancelText.collider.enabled = false;

		base.Hide();
	}

	protected override void OnSomeTransformClicked(Transform clickedTransform, Vector3 point)
	{		
		if (clickedTransform == okText.transform)
		{
			CloseWithResult(FilterResult(playerNameTextField.text));
		}
		else if (clickedTransform == cancelText.transform)
		{
			CloseWithResult(string.Empty);
		}
	}

	/// <summary>
	/// An empty result means no name was given, and both ProfilesPopup handlers ignore it.
	/// </summary>
	void CloseWithResult(string result)
	{
		AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
		callback(result);
		Hide();
	}

	protected override void SaveAndHide()
	{
		callback(string.Empty);
		Hide();
	}
	#endregion

	#region Non native

	/// <summary>
	/// Reads the text line by line and joins the lines, which drops the newline characters. For
	/// example, "ab\ncd" becomes "abcd", and an empty source yields an empty string.
	/// </summary>
	string FilterResult(string source)
	{
		StringReader reader = new StringReader(source);
		string result = string.Empty;

		string val;
		while ((val = reader.ReadLine()) != null)
		{
			result += val;
		}
		reader.Dispose();

		return result;
	}

	#endregion
}
