/*
 * Replaces a TextMesh with an IMGUI text field drawn over the same screen area. Start copies the
 * mesh's font, size, style and colour into a GUIStyle and hides the mesh. Each OnGUI projects the
 * mesh collider's bounds through the interface camera to place the field and draws it. While
 * attempts remain, OnGUI also focuses the field and selects all its text.
 */
using UnityEngine;

public class OnGUITextForTextMesh : MonoBehaviour 
{
	#region Public fields

	public TextMesh targetText;
	public TextAnchor guiTextAlignment = TextAnchor.MiddleCenter;

	public float widthIncrement = 600;
	public float heightIncrement = 20;
	public int fontSizeOffset = -5;
	
	#endregion
            
	#region Private fields

	Rect textPos;
	GUIStyle fontStyle = null;
	/// <summary>
	/// Attempts are used up one per OnGUI call, and SelectAllText resets them to three.
	/// </summary>
	int selectionAttempts = 3;

	#endregion

	public string text = string.Empty;

	public void SelectAllText()
	{
		selectionAttempts = 3;
	}

	#region Unity API
	
	void Start()
	{
		fontStyle = new GUIStyle();
		fontStyle.fontSize = targetText.fontSize + fontSizeOffset;
		fontStyle.font = targetText.font;
		fontStyle.fontStyle = targetText.fontStyle;
		fontStyle.normal.textColor = targetText.color;
		fontStyle.alignment = guiTextAlignment;
		fontStyle.clipping = TextClipping.Overflow;

		if (targetText.gameObject.activeInHierarchy)
		{
			targetText.gameObject.SetActive(false);
		}
	}	

	void OnGUI()
	{
		Vector3 lt = InterfaceCamera.Instance.Cam.WorldToScreenPoint(targetText.collider.bounds.min);
		Vector3 rb = InterfaceCamera.Instance.Cam.WorldToScreenPoint(targetText.collider.bounds.max);
		
		// The field is widened by widthIncrement, half on each side. For example, a 100-pixel mesh
		// with 600 gives a 700-pixel field that starts 300 pixels to its left.
		textPos.x = lt.x - widthIncrement/2.0f;
		// GUI Y runs down from the top, so the top edge is the screen height minus the projected
		// max Y.
		textPos.y = -rb.y + Screen.height;
		textPos.width = rb.x - lt.x + widthIncrement;
		textPos.height = rb.y - lt.y + heightIncrement;

		GUI.SetNextControlName("TextField1");
		// Input is capped at 30 characters.
		text = GUI.TextField(textPos, text, 30, fontStyle);

		if(selectionAttempts > 0)
		{ 
			selectionAttempts -=1;
			GUI.FocusControl("TextField1");
			TextEditor textEditor = (TextEditor) GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
			if(textEditor != null)
			{				
				textEditor.SelectAll();
			}	
		}
	}

	#endregion
}
