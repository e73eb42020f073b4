/// <summary>
/// An enum whose single member, white, has the value zero.
/// </summary>
public enum ColorCirclesGameColor {
	white,
}
