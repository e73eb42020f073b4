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

	/// <summary> First run from the menu: the name popup answered, Play, the difficulty, into 01_01_00. </summary>
	public void PlayFirstRun() {
		Run(0.5f);
		Click("NameOk");
		Run(0.5f);
		Click("Play");
		Run(0.5f);
		Click("DifficultyOk");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f), "chapter 1 did not come up: " + Scene);
	}

	public static void Run(float seconds) {
		Host.Run(seconds);
	}

	/// <summary> Frames until the condition holds (true) or the time is out (false). </summary>
	public static bool RunUntil(Func<bool> done, float maxSeconds) {
		for(float t = 0f; t < maxSeconds; t += Host.FrameTime) {
			if(done())
				return true;
			Host.Run(Host.FrameTime);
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
