/// <summary>
/// Six colors numbered from zero, White first and Yellow last.
/// </summary>
public enum ColorationColor {
	White,
	Blue,
	Green,
	Pink,
	Red,
	Yellow,
}
