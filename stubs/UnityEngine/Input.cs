// Stand-in for the Unity engine: Input fed by the driver; Down/Up are true only in the frame of the change.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// What the driver set, and what was pressed since the last frame (so a press and release
		// between two frames still gives a Down and then an Up).
		internal static Vector3 mouse;
		internal static readonly HashSet<int> held = new HashSet<int>();
		internal static readonly HashSet<int> pressedSince = new HashSet<int>();
		internal static string typed = "";
		static HashSet<int> now = new HashSet<int>(), before = new HashSet<int>();
		static string frameString = "";

		// Mouse buttons are kept as negative codes next to the keys.
		static int Mouse(int button) { return -1 - button; }

		internal static void NextFrame()
		{
			HashSet<int> t = before;
			before = now;
			now = t;
			now.Clear();
			now.UnionWith(held);
			now.UnionWith(pressedSince);
			pressedSince.Clear();
			frameString = typed;
			typed = "";
		}

		internal static void ResetState()
		{
			mouse = Vector3.zero;
			held.Clear();
			pressedSince.Clear();
			now.Clear();
			before.Clear();
			typed = frameString = "";
		}

		public static Vector3 mousePosition { get { return mouse; } }
		public static string inputString { get { return frameString; } }

		public static bool GetMouseButtonDown(int button) { return now.Contains(Mouse(button)) && !before.Contains(Mouse(button)); }
		public static bool GetMouseButtonUp(int button) { return !now.Contains(Mouse(button)) && before.Contains(Mouse(button)); }

		public static bool GetKeyDown(KeyCode key) { return now.Contains((int)key) && !before.Contains((int)key); }
	}

	public enum KeyCode
	{
		M = 109
	}
}
