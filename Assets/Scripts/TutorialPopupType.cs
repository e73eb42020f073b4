/// <summary>
/// Kind of tutorial popup. Only the advanced popups carry an arrow, so Arrow is another name for
/// ADVANCED.
/// </summary>
public enum TutorialPopupType
{
	SIMPLE,
	ADVANCED,
	Arrow = ADVANCED,
}
