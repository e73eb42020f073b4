// Stand-in for the Unity engine: the driver the Host and the tests use to run frames and feed the engine (the game never calls it).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class StandInDriver
	{
		static readonly List<string> logLines = new List<string>();

		// What GL drew in the current frame: one batch per Begin/End.
		public sealed class GLBatch
		{
			public int mode;
			public string matrix;
			public readonly List<Vector3> vertices = new List<Vector3>();
			public readonly List<Color> colors = new List<Color>();
		}

		// One frame: input edges, Start, Update, invokes and coroutines, LateUpdate, OnPostRender, OnGUI, end of frame.
		public static void Frame(float deltaTime) { Engine.Frame(deltaTime); }

		public static void SetMousePosition(float x, float y) { Input.mouse = new Vector3(x, y, 0f); }

		public static void SetMouseButton(int button, bool down) { SetHeld(-1 - button, down); }

		public static void SetKey(KeyCode key, bool down) { SetHeld((int)key, down); }

		static void SetHeld(int code, bool down)
		{
			if (down) { Input.held.Add(code); Input.pressedSince.Add(code); }
			else Input.held.Remove(code);
		}

		// Characters for Input.inputString in the next frame ('\b' is backspace).
		public static void TypeText(string text) { Input.typed += text; }

		// The display's size (its one mode) and the game's screen.
		public static void SetScreen(int width, int height, bool fullScreen)
		{
			Screen.display = new Resolution { width = width, height = height };
			Screen.SetResolution(width, height, fullScreen);
		}

		public static void SetPaths(string dataPath, string streamingAssetsPath, string persistentDataPath)
		{
			Application.data = dataPath;
			Application.streaming = streamingAssetsPath;
			Application.persistent = persistentDataPath;
		}

		// A folder that Resources.Load reads (several may be added; the first that has the file wins).
		public static void AddResourcesRoot(string folder) { Resources.roots.Add(folder); }

		// Resources.Load(path) gives the prefab. The prefab and everything later parented under it are
		// assets: no messages, not found by Find. Register the root before adding scripts to the tree,
		// or build it inactive.
		public static void RegisterPrefab(string path, GameObject prefab)
		{
			Transform.MarkAsset(prefab);
			Resources.prefabs[path.Replace('\\', '/').Trim('/')] = prefab;
		}

		public static void SetSystemInfo(string name, object value) { SystemInfo.values[name] = value; }

		public static void SetLength(AnimationClip clip, float seconds) { clip.clipLength = seconds; }

		public static bool QuitRequested { get { return Application.quitRequested; } }

		public static IList<string> OpenedUrls { get { return Application.urls.AsReadOnly(); } }

		public static IList<string> LogLines { get { return logLines.AsReadOnly(); } }

		public static IList<GLBatch> GLBatches { get { return GL.batches.AsReadOnly(); } }

		internal static void Record(LogType type, string text)
		{
			logLines.Add(type == LogType.Log ? text : type + ": " + text);
		}

		// Destroys every object and clears all static state, so that tests can run one after another.
		public static void Reset()
		{
			Engine.Reset();
			Time.ResetState();
			Input.ResetState();
			Screen.ResetState();
			Application.ResetState();
			SystemInfo.values.Clear();
			Resources.ResetState();
			Shader.ResetState();
			GL.ResetState();
			GUI.ResetState();
			GUIUtility.ResetState();
			UnityEngine.Random.ResetState();
			logLines.Clear();
		}
	}
}
