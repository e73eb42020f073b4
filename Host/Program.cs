using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: does Unity's part and no more. It points the stand-in at the data folders, sets the
/// screen, registers the scene prefabs, creates the first scene's object (GameConfig, the game's
/// own bootstrap), then runs frames and turns standard input into mouse and key input:
/// click &lt;name&gt; | click &lt;x&gt; &lt;y&gt; | drag &lt;from&gt; &lt;to&gt; | key &lt;KeyCode&gt; | type &lt;text&gt; | wait &lt;seconds&gt; | quit.
/// It prints the log and what the game does not log itself: the global data, the current scene,
/// the launcher's entry point, the units' state changes, the popups shown and the messages.
/// </summary>
public static class Host {
	public const float FrameTime = 1f / 30f;

	static string shown;
	static Dictionary<string, string> states = new Dictionary<string, string>();

	public static int Main(string[] args) {
		Start(FindRoot(), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
			Environment.SpecialFolderOption.DoNotVerify), GameDataGlobals.saveFolderName));
		string line;
		while((line = Console.ReadLine()) != null && Command(line.Trim()) && !StandInDriver.QuitRequested) {
		}
		if(!StandInDriver.QuitRequested)
			Run(3f);
		return 0;
	}

	/// <summary> The folder that holds Assets, above the executable or the working directory. </summary>
	public static string FindRoot() {
		foreach(string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
			for(DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
				if(Directory.Exists(Path.Combine(d.FullName, "Assets", "StreamingAssets")))
					return d.FullName;
			}
		}
		throw new DirectoryNotFoundException("Assets not found above " + AppContext.BaseDirectory);
	}

	/// <summary> Paths, screen, prefabs, and the first scene's object: GameConfig does the rest. </summary>
	public static void Start(string root, string persistentPath) {
		string data = Path.Combine(root, "Assets");
		StandInDriver.SetPaths(data, Path.Combine(data, "StreamingAssets"), persistentPath);
		StandInDriver.AddResourcesRoot(Path.Combine(data, "Resources"));
		StandInDriver.SetScreen(1024, 768, true);
		Prefabs.RegisterAll();
		shown = null;
		states.Clear();
		new GameObject("GameConfig").AddComponent<GameConfig>();

		ChapterConfig cfg = GameConfig.Instance.globalChapterConfig;
		Console.WriteLine("global XML loaded: {0} units, startup {1}, loader {2}, preload [{3}]", LogicalUnitProcessor.Instance.units.Count,
			cfg.startupScene, cfg.loaderScene, string.Join(", ", Array.ConvertAll(cfg.preloadList ?? new HogScene[0], s => s.ToString())));
	}

	/// <summary> Runs frames of dt for the given time, printing what changed; none once the game has asked to quit. </summary>
	public static void Run(float seconds, float dt = FrameTime) {
		for(float t = 0f; t < seconds - 0.001f && !StandInDriver.QuitRequested; t += dt) {
			StandInDriver.Frame(dt);
			Observe();
		}
	}

	static void Observe() {
		if(LogicalUnitProcessor.Instance != null) {
			foreach(LogicalUnit unit in LogicalUnitProcessor.Instance.units.Values) {
				string was;
				if(states.TryGetValue(unit.name, out was) && was != unit.CurrentState.name)
					Console.WriteLine("unit {0}: {1} -> {2}", unit.name, was, unit.CurrentState.name);
				states[unit.name] = unit.CurrentState.name;
			}
		}
		List<string> now = new List<string>();
		GameScene scene = Interface.Instance != null ? Interface.Instance.currentScene : null;
		if(scene != null) {
			now.Add("current scene: " + Name(scene));
			if(scene.chapter == 0 && scene.scene == 0)
				now.Add("launcher active, entry_point = " + LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name);
		}
		foreach(MonoBehaviour holder in new MonoBehaviour[] { ServicePopups.Instance, TutorialPopups.Instance }) {
			if(holder == null)
				continue;
			foreach(GameObject popup in UnitVisualizer.GetTopChildren(holder.transform)) {
				Transform fade = popup.transform.Find(popup.name + "Fade");
				if(popup.activeSelf && (fade == null || fade.gameObject.activeSelf))
					now.Add("popup: " + popup.name);
			}
		}
		if(InfoBar.Instance != null && InfoBar.Instance.messageText.gameObject.activeSelf)
			now.Add("info bar: " + InfoBar.Instance.messageText.text);
		foreach(InfoPopUp p in new InfoPopUp[] { InfoPopUp.Instance, PopUp.Instance }) {
			if(p != null && p.panel.gameObject.activeSelf)
				now.Add(p.name + ": " + p.messageText.text);
		}
		string s = string.Join("\n", now);
		if(s == shown)
			return;
		string[] before = (shown ?? "").Split('\n');
		foreach(string line in before) {
			if(line.StartsWith("popup: ") && !now.Contains(line))
				Console.WriteLine("popup closed: " + line.Substring(7));
		}
		foreach(string line in now) {
			if(Array.IndexOf(before, line) < 0)
				Console.WriteLine(line);
		}
		shown = s;
	}

	static string Name(GameScene s) {
		return string.Format("{0:00}_{1:00}_{2:00}", s.chapter, s.scene, s.suffix) + (s.isCloseup ? " (closeup)" : "");
	}

	static bool Command(string line) {
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if(w.Length == 0)
			return true;
		float x, y;
		KeyCode key;
		if(w[0] == "quit")
			return false;
		if(w[0] == "wait" && w.Length == 2 && Number(w[1], out x))
			Run(x);
		else if(w[0] == "click" && w.Length == 3 && Number(w[1], out x) && Number(w[2], out y))
			Click(new Vector3(x, y, 0f));
		else if(w[0] == "click" && w.Length == 2) {
			if(!Click(w[1]))
				Console.WriteLine("nothing to click named " + w[1]);
		} else if(w[0] == "drag" && w.Length == 3) {
			if(!Drag(w[1], w[2]))
				Console.WriteLine("cannot drag " + w[1] + " to " + w[2]);
		} else if(w[0] == "key" && w.Length == 2 && Enum.TryParse(w[1], true, out key)) {
			StandInDriver.SetKey(key, true);
			Run(FrameTime);
			StandInDriver.SetKey(key, false);
			Run(FrameTime);
		} else if(w[0] == "type" && w.Length > 1) {
			StandInDriver.TypeText(line.Substring(line.IndexOf(' ') + 1));
			Run(FrameTime);
		} else
			Console.WriteLine("commands: click <name> | click <x> <y> | drag <from> <to> | key <KeyCode> | type <text> | wait <seconds> | quit");
		return true;
	}

	static bool Number(string s, out float value) {
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// The screen point of an active object by name. An object with an enabled collider is taken
	/// through the enabled camera whose ray at the collider's centre hits that collider first (closeup,
	/// scene, then interface camera); one without a collider (HUD buttons, inventory items) is seen
	/// by the interface camera.
	/// </summary>
	public static bool ScreenPointOf(string name, out Vector3 point) {
		point = Vector3.zero;
		GameObject bare = null;
		foreach(Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			if(t.name != name)
				continue;
			Collider col = t.collider;
			if(col == null) {
				bare = t.gameObject;
				continue;
			}
			if(!col.enabled)
				continue;
			foreach(MonoBehaviour owner in new MonoBehaviour[] { CloseupCamera.Instance, SceneCamera.Instance, InterfaceCamera.Instance }) {
				if(owner == null || !owner.camera.enabled)
					continue;
				Camera cam = owner.camera;
				point = cam.WorldToScreenPoint(col.bounds.center);
				RaycastHit hit;
				if(point.z > 0f && cam.pixelRect.Contains(point) && Physics.Raycast(cam.ScreenPointToRay(point), out hit, Mathf.Infinity, ~0)
					&& hit.collider == col)
					return true;
			}
		}
		if(bare == null || InterfaceCamera.Instance == null)
			return false;
		point = InterfaceCamera.Instance.Cam.WorldToScreenPoint(bare.transform.position);
		return true;
	}

	public static bool Click(string name) {
		Vector3 p;
		if(!ScreenPointOf(name, out p))
			return false;
		Click(p);
		return true;
	}

	/// <summary> A press and a release at a screen point, and the two frames that see them. </summary>
	public static void Click(Vector3 point) {
		StandInDriver.SetMousePosition(point.x, point.y);
		Run(FrameTime);
		StandInDriver.SetMouseButton(0, true);
		StandInDriver.SetMouseButton(0, false);
		Run(2 * FrameTime);
	}

	/// <summary> Press on one object, move to the other over a few frames, release there. </summary>
	public static bool Drag(string from, string to) {
		Vector3 a, b;
		if(!ScreenPointOf(from, out a) || !ScreenPointOf(to, out b))
			return false;
		Drag(a, b);
		return true;
	}

	/// <summary> Press at one screen point, move to the other over ten frames, release there. </summary>
	public static void Drag(Vector3 a, Vector3 b) {
		StandInDriver.SetMousePosition(a.x, a.y);
		Run(FrameTime);
		StandInDriver.SetMouseButton(0, true);
		Run(2 * FrameTime);
		for(int i = 1; i <= 10; i++) {
			Vector3 p = Vector3.Lerp(a, b, i / 10f);
			StandInDriver.SetMousePosition(p.x, p.y);
			Run(FrameTime);
		}
		StandInDriver.SetMouseButton(0, false);
		Run(2 * FrameTime);
	}
}
