/*
 * A toggle control. Checked stores the state and shows or hides enabledGraphics, while enabled
 * only switches the caption between white and grey.
 */
using UnityEngine;
using CodeStage.Tools.Extensions;

public class CheckBox : MonoBehaviour 
{
    public Transform enabledGraphics;
    public TextMesh caption;

	#region Private fields

	bool selected;
	bool activated;
	#endregion
	
	#region Properties

	public bool Checked
	{
		set
		{
			selected = value;
			enabledGraphics.gameObject.SetActive(value);
		}
		get
		{
			return selected;
		}
	}
	#endregion

	/// <summary>
	/// This hides Behaviour.enabled. Set through a CheckBox reference, it only recolours the
	/// caption and never turns the component off.
	/// </summary>
	public new bool enabled
	{
		set
		{
			activated = value;
			if (activated)
			{
				caption.color = new Color32(255, 255, 255, 255);	
			}else{
				caption.color = new Color32(170, 170, 170, 255);
			}

		}
		get
		{
			return activated;
		}

	}
}
