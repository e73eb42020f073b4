/// <summary>
/// A memberless enum; any value of it is cast or default.
/// </summary>
public enum ColorsRowsGameTypes {
}
