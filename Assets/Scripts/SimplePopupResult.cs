/// <summary>
/// Answer of a SimplePopup.
/// </summary>
public enum SimplePopupResult
{
    YES,
    NO,
}
