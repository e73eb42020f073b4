/// <summary>
/// Kind of SimplePopup.
/// </summary>
public enum SimplePopupType
{
    YESNO,
}
