// Stand-in for the Unity engine: Screen, Application and SystemInfo, set by the driver.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Screen
	{
		internal static int w = 1024, h = 768;
		internal static bool full;
		internal static Resolution display = new Resolution { width = 1024, height = 768 };

		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool fullScreen { get { return full; } set { full = value; } }
		public static bool showCursor { get; set; } = true;

		/// <summary>
		/// Gives the window's size; when the player runs in a window, Unity gives the desktop's
		/// resolution here instead.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = w, height = h }; } }

		// Just the display's size, set by the driver.
		public static Resolution[] resolutions { get { return new[] { display }; } }

		/// <summary>
		/// Takes effect at once here, while in Unity width and height change only after the current
		/// frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
			full = fullscreen;
		}

		internal static void ResetState()
		{
			w = 1024;
			h = 768;
			display = new Resolution { width = 1024, height = 768 };
			full = false;
			showCursor = true;
		}
	}

	public static class Application
	{
		internal static string data = "", streaming = "", persistent = "";
		internal static bool quitRequested;
		internal static readonly List<string> urls = new List<string>();

		public static string dataPath { get { return data; } }
		public static string streamingAssetsPath { get { return streaming; } }
		public static string persistentDataPath { get { return persistent; } }
		public static bool isEditor { get { return false; } }

		// Recorded for the driver; the Host decides when to stop.
		public static void Quit() { quitRequested = true; }

		/// <summary>
		/// Only recorded here; Unity opens the URL.
		/// </summary>
		public static void OpenURL(string url) { urls.Add(url); }

		internal static void ResetState()
		{
			data = streaming = persistent = "";
			quitRequested = false;
			urls.Clear();
		}
	}

	public enum DeviceType
	{
		Handheld = 1,
		Desktop = 3
	}

	public static class SystemInfo
	{
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		static T Get<T>(string name, T fallback)
		{
			object v;
			return values.TryGetValue(name, out v) ? (T)v : fallback;
		}

		public static DeviceType deviceType { get { return Get("deviceType", DeviceType.Desktop); } }
		public static int graphicsMemorySize { get { return Get("graphicsMemorySize", 512); } }
		public static int graphicsShaderLevel { get { return Get("graphicsShaderLevel", 30); } }
		public static bool supportsImageEffects { get { return Get("supportsImageEffects", true); } }
		public static bool supportsRenderTextures { get { return Get("supportsRenderTextures", true); } }
	}
}
