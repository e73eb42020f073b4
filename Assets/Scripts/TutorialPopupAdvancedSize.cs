/// <summary>
/// Size class of an advanced tutorial popup, which sets its arrow offsets.
/// </summary>
public enum TutorialPopupAdvancedSize
{
	Small,
	Medium,
	Big,
}
