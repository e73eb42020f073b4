// Stand-in for the Unity engine: Mathf and Random.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = 0.0174532924f;

		public static float Abs(float f) { return Math.Abs(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }
		// The shortest signed difference from current to target in degrees, in (-180, 180].
		public static float DeltaAngle(float current, float target) { float delta = ((target - current) % 360f + 360f) % 360f; return delta > 180f ? delta - 360f : delta; }
	}

	public static class Random
	{
		static System.Random rng = new System.Random();

		internal static void ResetState() { rng = new System.Random(); }

		// The maximum is exclusive for ints; a range with max <= min gives min.
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		// Both ends are inclusive for floats.
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
	}
}
