/// <summary>
/// An enum with no members; its values come only from casts or default.
/// </summary>
public enum ColorsRowsGameColors {
}
