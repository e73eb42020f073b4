/// <summary>
/// Brush colors for the knight painting minigame, and a component that gives a paint pot its color.
/// </summary>
public enum KnightColor
{
	Full,
	Red,
	Blue,
	Pink,
	Green,
	Yellow
}

[System.Serializable]
public class KnightPaint : UnityEngine.MonoBehaviour
{
	public KnightColor color;
}
