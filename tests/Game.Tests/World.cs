using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test support: a test class derives from World and gets a fresh engine and game per test, with
/// its own settings and saves folder (XDG_CONFIG_HOME); Boot does what the Host does and runs to
/// the main menu. Run, RunUntil and Click drive frames and input the way the Host does.
/// </summary>
public abstract class World : IDisposable {
	public readonly string ConfigHome;
	readonly string oldConfigHome;

	protected World() {
		Reset();
		ConfigHome = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(ConfigHome);
		oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
	}

	public void Dispose() {
		Reset();
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
		Directory.Delete(ConfigHome, true);
	}

	/// <summary> The folder the game writes params.conf and the saves to. </summary>
	public string SaveFolder {
		get { return Path.Combine(ConfigHome, GameDataGlobals.saveFolderName); }
	}

	/// <summary> The engine's reset, and the game's statics that outlive its objects. </summary>
	public static void Reset() {
		StandInDriver.Reset();
		HLMNodeBase.rootNode = null;
		((IDictionary)Static(typeof(HLMPort), "ports")).Clear();
		((Queue<Action>)Static(typeof(UnitVisualizer), "execQueue")).Clear();
		typeof(UnitVisualizer).GetField("queueRunning", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		TextMessageDB.strings = new string[0][];
		Interface.ApplySnapshot(null);
		ScreenConfig.screenAspect = 4f / 3f;
		LogicalUnitProcessor.Instance = null;
		AssetLoader.Instance = null;
		SceneEventProcessor.Instance = null;
		CloseupEventProcessor.Instance = null;
		NavManager.Instance = null;
		CursorManager.Instance = null;
		FontManager.Instance = null;
		PlayerSettings.Instance = null;
	}

	static object Static(Type type, string field) {
		return type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	/// <summary> The Host's start (paths, screen, prefabs, GameConfig), then frames until the menu is on screen. </summary>
	public void Boot() {
		Host.Start(Host.FindRoot(), Path.Combine(ConfigHome, "persistent"));
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f), "the main menu did not come up: " + Scene);
	}

	/// <summary>
	/// First run from the menu: the name popup answered, Play, the difficulty, then frames of dt
	/// into 01_01_00 (watch runs each frame).
	/// </summary>
	public void PlayFirstRun(float dt = Host.FrameTime, Action watch = null) {
		Run(0.5f);
		Click("NameOk");
		Run(0.5f);
		Click("Play");
		Run(0.5f);
		Click("DifficultyOk");
		Assert.True(RunUntil(() => {
			if(watch != null)
				watch();
			return Arrived("01_01_00");
		}, 30f, dt), "chapter 1 did not come up: " + Scene);
	}

	/// <summary>
	/// A copy of the game's StreamingAssets in the test's folder, changed by edit (given the
	/// copy's path), that the game reads from now on.
	/// </summary>
	public void Streaming(Action<string> edit) {
		string from = Path.Combine(Host.FindRoot(), "Assets", "StreamingAssets"), sa = Path.Combine(ConfigHome, "StreamingAssets");
		foreach(string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(sa, Path.GetRelativePath(from, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		if(edit != null)
			edit(sa);
		StandInDriver.SetPaths(Application.dataPath, sa, Application.persistentDataPath);
	}

	/// <summary> Units read into the logic as the game reads a chapter; scenes is what units_collection holds. </summary>
	public static void LoadUnits(string scenes) {
		LogicalUnitProcessor lup = LogicalUnitProcessor.Instance;
		string a = null, b = null, c = null;
		Assert.True(GameDataManager.LoadChapter("<root><units_collection>" + scenes + "</units_collection></root>",
			new StAsTextItem(GameDataGlobals.ChapterXsdUrl, "").Text, new ChapterConfig(), lup.units,
			lup.standaloneUnitChanges, lup.chainedUnitChanges, ref a, ref b, ref c));
	}

	/// <summary> The game's MiniGame_Visualizer on the puzzle's unit: a plain def per state, the skip armed in state skip. </summary>
	public static void Visualize(GameBase game, int states, int skip) {
		MiniGame_Visualizer v = game.gameObject.AddComponent<MiniGame_Visualizer>();
		v.unitName = game.unitName;
		v.miniGame = game;
		v.defByStateNum = v.handledStates = new MiniGame_Visualizer.StateChangeDef[states];
		for(int i = 0; i < states; i++) {
			v.defByStateNum[i] = new MiniGame_Visualizer.StateChangeDef();
			v.defByStateNum[i].activateSkip = i == skip;
		}
		v.stateChangeMap = new FromStateMapElement[0];
	}

	/// <summary> From the current scene into the closeup, as a closeup portal goes, until it has arrived (watch runs each frame). </summary>
	public static void OpenCloseup(string scene, Action watch = null) {
		Assert.True(Interface.Instance.currentScene.GoTo(HogScene.Parse(scene), new CloseupParams()));
		Assert.True(RunUntil(() => {
			if(watch != null)
				watch();
			return Arrived(scene);
		}, 10f), "not in " + scene + ": " + Scene);
	}

	/// <summary> Frames of dt for the time given. </summary>
	public static void Run(float seconds, float dt = Host.FrameTime) {
		Host.Run(seconds, dt);
	}

	/// <summary> Frames of dt until the condition holds (true) or the time is out (false). </summary>
	public static bool RunUntil(Func<bool> done, float maxSeconds, float dt = Host.FrameTime) {
		for(float t = 0f; t < maxSeconds; t += dt) {
			if(done())
				return true;
			Host.Run(dt, dt);
		}
		return done();
	}

	/// <summary> A click on the active object of that name, found and aimed at as the Host does. </summary>
	public static void Click(string name) {
		Assert.True(Host.Click(name), "nothing to click named " + name);
	}

	/// <summary> The current scene as "CC_SS_XX", or null. </summary>
	public static string Scene {
		get {
			GameScene s = Interface.Instance != null ? Interface.Instance.currentScene : null;
			return s == null ? null : string.Format("{0:00}_{1:00}_{2:00}", s.chapter, s.scene, s.suffix);
		}
	}

	/// <summary> The scene is current and its transition has ended: its lock is on the port and open. </summary>
	public static bool Arrived(string scene) {
		return Scene == scene && !HLMNodeBase.FindNode("GameScene").IsLocked;
	}

	public static LogicalUnit Unit(string name) {
		return LogicalUnitProcessor.Instance.units[name];
	}

	/// <summary> Exceptions that scripts threw (the engine logs them and goes on). </summary>
	public static string[] Exceptions {
		get { return StandInDriver.LogLines.Where(l => l.Contains("Exception: ")).ToArray(); }
	}
}
