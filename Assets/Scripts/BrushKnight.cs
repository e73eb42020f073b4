/*
 * Colours a bush by tinting its renderer's second material with one of the tints held by the
 * scene's EyeSpyKnight, picked by KnightColor. Awake finds that instance and then applies the
 * starting colour, and SetColor reads it, so SetColor needs Awake to have run first.
 */
using UnityEngine;

public class BrushKnight : MonoBehaviour
{
    public BoxCollider painitngCollider;
    public Renderer bushRenderer;
	
	private EyeSpyKnight gameInstance;
	
	public KnightColor currentColor = KnightColor.Green;
	
	public void SetColor(KnightColor newColor)
	{
		currentColor = newColor;
		switch(currentColor)
		{
			case KnightColor.Blue:
			bushRenderer.materials[1].color = gameInstance.tintBlue;
			break;
			case KnightColor.Green:
			bushRenderer.materials[1].color = gameInstance.tintGreen;
			break;
			case KnightColor.Pink:
			bushRenderer.materials[1].color = gameInstance.tintPink;
			break;
			case KnightColor.Red:
			bushRenderer.materials[1].color = gameInstance.tintRed;
			break;
			case KnightColor.Yellow:
			bushRenderer.materials[1].color = gameInstance.tintYellow;
			break;
			default:
			// Any unlisted colour falls back to the green tint.
			bushRenderer.materials[1].color = gameInstance.tintGreen;
			break;
		}
	}
	
    void Awake() {
        // Uses this object's own renderer when none was assigned.
        if (bushRenderer == null)
            bushRenderer = renderer;
		
		gameInstance = FindObjectOfType(typeof(EyeSpyKnight)) as EyeSpyKnight;
		SetColor(currentColor);
    }
	
	
}
