/// <summary>
/// An enum whose single member, Neutral, has the value zero.
/// </summary>
public enum AngelsGameColor {
	Neutral,
}
