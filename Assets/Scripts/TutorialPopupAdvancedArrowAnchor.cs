/// <summary>
/// Corner of an advanced tutorial popup that carries the arrow; None lets the popup choose.
/// </summary>
public enum TutorialPopupAdvancedArrowAnchor
{
	None,
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
}
