using UnityEngine;

/// <summary>
/// One line of the find list: its text, and its colour by state, the interface's reachable colour
/// for a Reachable line and its not-reachable colour otherwise.
/// </summary>
public class ISpyString
{
    private TextMesh textMesh;

    public ISpyString(TextMesh textMesh)
    {
        this.textMesh = textMesh;
    }

    public string Text
    {
        set { FontManager.Instance.RenderTextMesh(textMesh, value); }
    }

    public Interface.ISpyObjectState state
    {
        set
        {
            textMesh.color = value == Interface.ISpyObjectState.Reachable ?
                Interface.Instance.ispyReachableColor : Interface.Instance.ispyNotReahableColor;
        }
    }
}
