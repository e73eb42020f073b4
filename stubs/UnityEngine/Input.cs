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

		public static bool GetMouseButton(int button) { return now.Contains(Mouse(button)); }
		public static bool GetMouseButtonDown(int button) { return now.Contains(Mouse(button)) && !before.Contains(Mouse(button)); }
		public static bool GetMouseButtonUp(int button) { return !now.Contains(Mouse(button)) && before.Contains(Mouse(button)); }

		public static bool GetKey(KeyCode key) { return now.Contains((int)key); }
		public static bool GetKeyDown(KeyCode key) { return now.Contains((int)key) && !before.Contains((int)key); }
		public static bool GetKeyUp(KeyCode key) { return !now.Contains((int)key) && before.Contains((int)key); }

		public static bool anyKeyDown
		{
			get
			{
				foreach (int k in now) if (!before.Contains(k)) return true;
				return false;
			}
		}

	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
