using UnityEngine;

/// <summary> The screen the game draws on, set by GameConfig at start and on a screen setting change. </summary>
public static class ScreenConfig {
	public static float screenAspect = 4f / 3f;
	public static Resolution currentResolution;
}
