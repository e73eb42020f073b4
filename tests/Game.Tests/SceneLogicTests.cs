/*
 * Runs the game from its start on a streaming copy of chapter 1 extended by SceneLogicScenes,
 * walks into the test scenes, and checks what the scene, visualizer, activator and hotspot scripts
 * do there. The checks read unit states, renderer and collider flags, and the scene lock counter.
 * Most tests begin with StartChapter, which edits the copy and registers the scenes before the
 * first run. EnterHall keeps the hall's GameScene in the hall field for later lock and identity
 * checks. A few tests build their own scenes or call the chapter loader directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of the scene, visualizer and activator scripts, run from the game's start: chapter 1
/// is read with the test scenes' units added (SceneLogicScenes), started through the menu, and the
/// test scenes are reached as the game reaches any scene.
/// </summary>
public class SceneLogicTests : World {
	/// <summary>
	/// Set only by EnterHall once the hall is on screen; it stays null in tests that never enter
	/// the hall.
	/// </summary>
	GameScene hall;

	/// <summary> Boots, starts chapter 1 with the test units (01_01_00 on screen) and the test scenes registered. </summary>
	void StartChapter(params string[] files) {
		// The streaming copy is edited and the test scenes are registered before PlayFirstRun, so
		// the run starts on chapter 1 with the added units and can reach the test scenes.
		Boot();
		ReadStreaming(files);
		SceneLogicScenes.Register();
		PlayFirstRun();
	}

	void ReadStreaming(params string[] files) {
		// The files alternate path and text. AddTo reads them two at a time, so an odd count
		// throws IndexOutOfRangeException at the last path.
		Streaming(sa => SceneLogicScenes.AddTo(sa, files));
	}

	/// <summary> From the current scene to the hall, as a portal goes, until it is on screen. </summary>
	void EnterHall() {
		Interface.Instance.currentScene.GoTo(HogScene.Parse("01_03_00"));
		// The test fails if the hall is not on screen within 10 s.
		Assert.True(RunUntil(() => Arrived("01_03_00"), 10f));
		// Taken after arrival, so later checks hold the hall's current GameScene. The portal test
		// expects this same object back on a second visit.
		hall = Interface.Instance.currentScene;
	}

	static GameObject Find(string name) {
		// Searches every GameScene, inactive children included, and returns the first transform
		// with exactly that name. First throws when no scene holds the name; when two scenes share
		// a name, whichever is found first wins.
		return UnityEngine.Object.FindObjectsOfType<GameScene>().SelectMany(g => g.GetComponentsInChildren<Transform>(true))
			.First(t => t.name == name).gameObject;
	}

	/// <summary> Frames until the scene is on screen; false if its lock was taken again on the way (a change replayed). </summary>
	static bool ArrivesWithoutReplay(string scene) {
		bool replay = false;
		Assert.True(RunUntil(() => {
			// The |= keeps the flag once it is set. One frame with this scene current and a
			// nonzero LockCounter is enough to return false, even if the lock is gone by arrival.
			replay |= Scene == scene && Interface.Instance.currentScene.gameSceneLock.LockCounter > 0;
			return Arrived(scene);
		}, 10f));
		return !replay;
	}

	[Fact]
	public void SceneComesUpInItsUnitsStatesAndUnlocksWhenShown() {
		StartChapter();
		StringsHelper msg;
		string missing;
		// The candle is moved on from outside the hall, before its scene is shown, so the hall
		// must come up in the state this leaves; the candle's renderer is expected on below.
		Assert.True(LogicalUnitProcessor.Instance.ActivateUnit("candle", out msg, -1, out missing));
		Interface.Instance.currentScene.GoTo(HogScene.Parse("01_03_00"));
		// The wait stops once the hall is current, not arrived, so the next checks run while its
		// transition is still going.
		Assert.True(RunUntil(() => Scene == "01_03_00", 10f));

		// Activated and set, still locked while the transition runs; the bell rings on arrival.
		Assert.True(Interface.Instance.currentScene.gameSceneLock.IsLocked);
		// The bell's Unit_Activator acts on arrival; until then the unit keeps its silent state.
		Assert.Equal("silent", Unit("bell").CurrentState.name);
		Assert.True(Find("candle").renderer.enabled);
		// The note starts hidden: its first state's change is a Noop, ObjHide_InitialStateHandler
		// sits on it, and its text child is expected inactive too.
		Assert.False(Find("note").renderer.enabled);
		Assert.False(Find("note_text").activeSelf);
		Assert.True(Find("coin_shadow").renderer.enabled);
		Assert.True(RunUntil(() => Arrived("01_03_00"), 10f));
		Assert.Equal("rung", Unit("bell").CurrentState.name);
		// Spot creates the hotspot colliders disabled, and they are expected on only after
		// arrival.
		Assert.True(Find("candle").collider.enabled);
		Assert.True(Find("box").collider.enabled);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void LogicChangesPlayOnTheSceneAndChangesMadeAwayCatchUpWithoutReplay() {
		StartChapter();
		EnterHall();
		Click("candle");
		Assert.Equal("lit", Unit("candle").CurrentState.name);
		float alpha = Find("candle").renderer.material.color.a;
		// Read right after the click, the candle's SmoothShow is mid-fade, with alpha above 0 and
		// below full. The hall's lock counter stays at 1 until the fade ends.
		Assert.InRange(alpha, 0.01f, 0.5f);
		Assert.Equal(1, hall.gameSceneLock.LockCounter);
		Assert.True(RunUntil(() => hall.gameSceneLock.LockCounter == 0, 1f));
		Assert.Equal(1f, Find("candle").renderer.material.color.a);

		// The attic's lever shows the hall's note; back in the hall it is shown at activation.
		Click("trapdoor");
		Assert.True(RunUntil(() => Arrived("01_04_00"), 10f));
		Click("lever");
		// The lever in the attic drives the hall's note unit, whose Show has instantState set and
		// a 1 s delay. The checks below expect the note drawn as soon as the hall is current, with
		// no change replayed on arrival.
		Assert.Equal("shown", Unit("note").CurrentState.name);
		Click("ladder");
		Assert.True(RunUntil(() => Scene == "01_03_00", 10f));
		Assert.True(Find("note").renderer.enabled);
		Assert.True(Find("note_text").activeSelf);
		Assert.True(ArrivesWithoutReplay("01_03_00"));
		Assert.Empty(Exceptions);
	}

	/// <summary> The level of the scene fade (1 black), which nothing draws here. </summary>
	static float FadeLevel() {
		UltimateFadeEffect fade = InterfaceBack.Instance.GetComponent<UltimateFadeEffect>();
		object effect = typeof(UltimateFadeEffect).GetField("mode1PostEffect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fade);
		return (float)typeof(ImageFade).GetField("level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(effect);
	}

	[Fact]
	public void PortalsShowTheirMessageWhenClosedAndTravelBehindTheFadeWhenOpen() {
		StartChapter();
		// With no message delay, the locked door's text is up within the 0.1 s run below, and the
		// scene stays 01_01_00.
		GameConfig.Instance.infoMsgSceneDelay = 0f;
		Click("door");
		Run(0.1f);
		Assert.Equal("The door is locked.", InfoBar.Instance.messageText.text);
		Assert.Equal("01_01_00", Scene);

		EnterHall();
		Click("trapdoor");
		// The fade passes half-black while the hall is still current, so the switch to the attic
		// happens behind it. The level is back to 0 on arrival.
		Assert.True(RunUntil(() => FadeLevel() > 0.5f, 1f));
		Assert.Equal("01_03_00", Scene);
		Assert.True(RunUntil(() => Arrived("01_04_00"), 10f));
		Assert.Equal(0f, FadeLevel());
		Click("ladder");
		Assert.True(RunUntil(() => Arrived("01_03_00"), 10f));
		Assert.Same(hall, Interface.Instance.currentScene);

		// The hover effect on the second visit, in the scene's new fade context.
		Vector3 p;
		// ScreenPointOf gives the trapdoor's screen position. The pointer rests there half a
		// second so the glow can reach full alpha.
		Assert.True(Host.ScreenPointOf("trapdoor", out p));
		StandInDriver.SetMousePosition(p.x, p.y);
		Run(0.5f);
		Assert.True(Find("trapdoorGlow").renderer.enabled);
		Assert.Equal(1f, Find("trapdoorGlow").renderer.material.color.a);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void CloseupKeepsItsHostUpToDateAndClosesItselfWhenItsCoinIsTaken() {
		StartChapter();
		EnterHall();
		Click("cabinet");
		Assert.True(RunUntil(() => Scene == "01_03_01", 2f));
		GameScene closeup = Interface.Instance.currentScene;
		Assert.True(closeup.isCloseup);
		// The test waits for the closeup to unlock before clicking. The hall keeps running under
		// the open closeup.
		Assert.True(RunUntil(() => !closeup.gameSceneLock.IsLocked, 2f));
		Assert.True(hall.isRunning);

		// Taken in the closeup: the hall's view of the coin goes too, while the closeup is open.
		Click("coin");
		Assert.Equal("taken", Unit("coin").CurrentState.name);
		// coin_shadow in the hall is bound to the same coin unit. Its Hide has a 1 s delay and
		// must finish while the closeup is still current.
		Assert.True(RunUntil(() => !Find("coin_shadow").renderer.enabled, 1f));
		Assert.Equal("01_03_01", Scene);

		// The coin's GoBack_Visualizer closes the closeup; the hall does not play the change again.
		Assert.True(ArrivesWithoutReplay("01_03_00"));
		Assert.False(closeup.isRunning);
		Assert.False(Find("coin_shadow").renderer.enabled);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void GoBackHotspotsCloseTheCloseupAndLeaveTheScene() {
		StartChapter();
		EnterHall();
		Click("cabinet");
		Assert.True(RunUntil(() => Scene == "01_03_01" && !Interface.Instance.currentScene.gameSceneLock.IsLocked, 2f));
		Click("lid");
		Assert.True(RunUntil(() => Arrived("01_03_00"), 2f));
		// way_out carries OnClick_GoBack. Register sets the hall's prevScene to 1, and the way out
		// is expected to land on 01_01_00.
		Click("way_out");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SceneLockIgnoresClicksWhileAChangeRunsAndReleasesAfter() {
		StartChapter();
		EnterHall();
		Click("candle");
		// The candle's fade holds the GameScene node's lock, so the following box click is dropped
		// and the box stays closed.
		Assert.True(HLMNodeBase.FindNode("GameScene").IsLocked);
		Click("box");
		Assert.Equal("closed", Unit("box").CurrentState.name);
		Assert.True(RunUntil(() => !HLMNodeBase.FindNode("GameScene").IsLocked, 1f));
		// Two delayed changes of one unit in a row: the second's lock is released too.
		Click("shutter");
		// The shutter's falling state has a chained auto next state, so one click leaves the unit
		// at down at once. Its two 1 s changes still play in turn, hence the 2 s wait.
		Assert.Equal("down", Unit("shutter").CurrentState.name);
		Assert.True(RunUntil(() => !HLMNodeBase.FindNode("GameScene").IsLocked, 2f));
		Click("box");
		Assert.Equal("open", Unit("box").CurrentState.name);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void ClipAndParticleEffectPlayForTheirTransitionsUnderTheLock() {
		StartChapter();
		EnterHall();
		Click("box");
		Assert.True(Find("box").animation.IsPlaying("box_open"));
		Assert.Equal(1, hall.gameSceneLock.LockCounter);
		// The box_open clip and its toStateTime are both 1 s, and 1.2 s leaves a margin for the
		// release.
		Assert.True(RunUntil(() => hall.gameSceneLock.LockCounter == 0, 1.2f));
		Assert.False(Find("box").animation.IsPlaying("box_open"));

		Click("fire");
		Assert.Equal("burning", Unit("fire").CurrentState.name);
		Assert.True(Find("flames").GetComponent<ParticleSystem>().isPlaying);
		Assert.Equal(1, hall.gameSceneLock.LockCounter);
		// particleTime is 0.8 s, so the lock is still held at 0.5 s and must drop within the next
		// 0.5 s.
		Run(0.5f);
		Assert.Equal(1, hall.gameSceneLock.LockCounter);
		Assert.True(RunUntil(() => hall.gameSceneLock.LockCounter == 0, 0.5f));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void HotspotsAnimateAndInform() {
		StartChapter();
		EnterHall();
		Click("clock");
		Assert.True(Find("clock").animation.IsPlaying("tick"));
		Assert.True(hall.gameSceneLock.IsLocked);
		// The tick clip is 0.6 s long and holds the hall's lock while it plays.
		Assert.True(RunUntil(() => !hall.gameSceneLock.IsLocked, 1f));
		Assert.False(Find("clock").animation.IsPlaying("tick"));

		GameConfig.Instance.infoMsgSceneDelay = 0f;
		Click("painting");
		Run(0.1f);
		Assert.True(InfoBar.Instance.messageText.gameObject.activeSelf);
		// The painting's stringID is 1_2, so the expected text is that string of chapter 1.
		Assert.Equal("A lamp.", InfoBar.Instance.messageText.text);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void AdvertisementSceneDisablesTheInterfaceAndQuitsOnClick() {
		Boot();
		GameScene ad = Prefabs.Scene("01_05_00");
		GameObject banner = Prefabs.Child(ad.gameObject, "banner");
		// Built here rather than through SceneLogicScenes, since this test boots without the test
		// units.
		banner.AddComponent<Advertisement_Activator>().col = Prefabs.Box(banner, 0.3f, 0.2f, false);
		Prefabs.Seal(ad);
		PlayFirstRun();
		Interface.Instance.currentScene.GoTo(HogScene.Parse("01_05_00"));
		Assert.True(RunUntil(() => Arrived("01_05_00"), 10f));
		Run(0.1f);
		Assert.Equal(Interface.State.Disabled, Interface.Instance.curState);
		Assert.Equal(Interface.TopState.Disabled, Interface.Instance.curTopState);
		// Single throws unless exactly one save file matches *_1. Deleting it lets the check after
		// the click show that the quit writes it again.
		File.Delete(Directory.GetFiles(SaveFolder, "*_1").Single());

		Click("banner");
		Assert.True(StandInDriver.QuitRequested);
		Assert.Single(Directory.GetFiles(SaveFolder, "*_1"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void NextChapterEntryStartsTheNextChapter() {
		StartChapter("Xml/chapter2", "<root><chapter_config><startup_scene name=\"02_01_00\"/></chapter_config><units_collection>"
			+ "<scene name=\"02_01_00\"><unit name=\"vase\"><state type=\"regular\" name=\"whole\"/></unit></scene></units_collection></root>",
			"Xml/strings/en/chapter2-strings", "<root><string id=\"2_1\">A vase.</string></root>",
			"Xml/sounds/chapter2-sounds", "<root><sound id=\"2_1\">crash</sound></root>");
		Prefabs.Seal(Prefabs.Scene("02_01_00"));

		// As the end of chapter video does: entry point "next_chapter", then the launcher.
		Unit("entry_point").currentStateNum = 1;
		Interface.Instance.currentScene.GoTo(new HogScene(0, 0, 0));
		// The 30 s limit covers the launcher and the reading of chapter 2. After arrival, chapter
		// 1's lamp unit must be gone from the processor.
		Assert.True(RunUntil(() => Arrived("02_01_00"), 30f));
		Assert.Equal("chapter2", Unit("user_progress").CurrentState.name);
		Assert.Equal("whole", Unit("vase").CurrentState.name);
		Assert.False(LogicalUnitProcessor.Instance.units.ContainsKey("lamp"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void LoaderShowsTheSplashPicturesInTurnBeforeTheMenu() {
		Host.Start(Host.FindRoot(), Path.Combine(ConfigHome, "persistent"));
		// The splash configs and their pictures are written into the streaming copy, with every
		// picture file left empty.
		ReadStreaming("splash1.cfg", "Logo\n", "splash2.cfg", "studio\n", "Splash/en/logo.png", "", "Splash/studio.png", "");
		Assert.True(RunUntil(() => Arrived("00_02_00"), 10f));
		Assert.True(RunUntil(() => GameObject.Find("Void2") != null, 2f));
		Renderer[] planes = { GameObject.Find("Void0").renderer, GameObject.Find("Void1").renderer, GameObject.Find("Void2").renderer };
		Assert.Null(planes[0].material.mainTexture);
		Assert.NotNull(planes[2].material.mainTexture);

		// Each plane but the last fades away in turn; then the loader goes on to the menu.
		Assert.True(RunUntil(() => !planes[0].enabled, 1f));
		Assert.True(planes[1].enabled);
		Assert.True(RunUntil(() => !planes[1].enabled, 2f));
		Assert.Equal("00_02_00", Scene);
		Assert.True(RunUntil(() => Arrived("00_01_00"), 3f));
		Assert.True(planes[2].enabled);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void EndOfTheGameReturnsToTheMenuWithTheLastChapterLoaded() {
		Boot();
		GameScene end = Prefabs.Scene("00_03_00");
		Prefabs.Add<EndGameLauncher>(end.gameObject, "EndGame");
		Prefabs.Seal(end);
		PlayFirstRun();
		Click("lamp");
		// The lamp is clicked in 01_01_00 and play moves on to 01_02_00 before the end scene. The
		// reloaded chapter must therefore start at 01_02_00 with the lamp still on.
		Interface.Instance.currentScene.GoTo(new HogScene(1, 2, 0));
		Assert.True(RunUntil(() => Arrived("01_02_00"), 10f));
		LogicalUnit lamp = Unit("lamp");
		Interface.Instance.currentScene.GoTo(new HogScene(0, 3, 0));
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
		Assert.Equal(new HogScene(1, 2, 0), GameConfig.Instance.currentChapterConfig.startupScene);
		// The lamp's unit object is built anew on the way back to the menu, yet its state is kept.
		Assert.NotSame(lamp, Unit("lamp"));
		Assert.Equal("on", Unit("lamp").CurrentState.name);

		// Later menu entries still go through the loader.
		GameConfig.Instance.ReturnToMainMenu();
		Assert.True(RunUntil(() => Scene == "00_02_00", 10f));
		Assert.True(RunUntil(() => Arrived("00_01_00"), 10f));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SceneDressingFitsTheCameraAndScrollsItsSmoke() {
		StartChapter();
		// A scene camera letterboxed to 16:9 on the 4:3 screen.
		SceneCamera.Instance.Cam.rect = new Rect(0f, 0.125f, 1f, 0.75f);
		EnterHall();
		// Unity's == on vectors compares within a small tolerance, so rounding in 4f / 3f does not
		// fail the check.
		Assert.True(new Vector3(4f / 3f, 1f, 1f) == Find("backdrop").transform.localScale);
		Vector2 offset = Find("smoke").renderer.material.GetTextureOffset("_MainTex");
		Run(1f);
		// Smoke_Animator's speed is 0.1 per second in x, so one second moves the offset by 0.1.
		Assert.True(offset + new Vector2(0.1f, 0f) == Find("smoke").renderer.material.GetTextureOffset("_MainTex"));

		Click("way_out");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f));
		Assert.Equal(Vector3.one, Find("backdrop").transform.localScale);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void TweenerRunsABlockingTweenBeforeTheNextOfItsContext() {
		Boot();
		string log = "";
		float last = -1f;
		object context = SimpleTweener.Instance.CreateContext();
		// Tween 1 goes from 0 to 2 over 0.5 s and records each value in last. Tween 2 goes from 0
		// to 1 over 0.5 s in the same context.
		SimpleTweener.Instance.Tween(1, 0f, 2f, 0.5f, false, false, id => log += id, (id, v) => { last = v; return false; }, false, false, context);
		SimpleTweener.Instance.Tween(2, 0f, 1f, 0.5f, true, false, id => log += id, null, false, false, context);
		Run(0.3f);
		// At 0.3 s tween 1 is near 1.2, while tween 2 has not started and still has its full 0.5 s
		// left.
		Assert.InRange(last, 0.8f, 1.4f);
		Assert.Equal(0.5f, SimpleTweener.Instance.TweenTimeLeft(2, context));
		Assert.True(RunUntil(() => log == "1", 0.3f));
		Assert.Equal(2f, last);
		// Tween 2 runs only after tween 1 ends, so the log reads 12, not 21.
		Assert.True(RunUntil(() => log == "12", 0.6f));

		SimpleTweener.Instance.Tween(3, 0f, 1f, 0.5f, false, false, id => log += id, null, false, false, context);
		// Destroying the context before tween 3 ends drops that tween, so its callback never adds
		// 3.
		SimpleTweener.Instance.DestroyContext(context);
		Run(1f);
		Assert.Equal("12", log);
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// Puzzle state with a count and a Vector3 array, both checked after reading back.
	/// </summary>
	class PuzzleData {
		public int moves;
		public Vector3[] pieces;
	}

	[Fact]
	public void SavesAndAPuzzlesDataAreWrittenAndReadBack() {
		Boot();
		ConfigParams settings = GameConfig.Instance.configParams;

		// A puzzle keeps its data in its unit; leaving the scene commits it, the arrival saves it.
		PlayFirstRun();
		// The data is created as Lamp here and read back as lamp below, and the test expects both
		// names to reach the same data.
		CustomDataManager<PuzzleData> data = CustomDataManager<PuzzleData>.Create("Lamp", Interface.Instance.currentScene);
		data.InitNewData(new PuzzleData { moves = 3, pieces = new[] { new Vector3(1f, 2f, 3f) } });
		Interface.Instance.currentScene.GoTo(new HogScene(1, 2, 0));
		Assert.True(RunUntil(() => Arrived("01_02_00"), 10f));
		Click("way_back");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f));
		KeyValuePair<string, Guid> profile = settings.profiles[settings.currentProfile];
		// Save slots 1 to 3 are expected to hold lastScene 1, 2 and 1, matching the order of the
		// scenes visited: 01_01_00, 01_02_00 and 01_01_00.
		Assert.Equal(1, GameDataManager.LoadSave(profile, 1).lastScene);
		Assert.Equal(2, GameDataManager.LoadSave(profile, 2).lastScene);
		Assert.Equal(1, GameDataManager.LoadSave(profile, 3).lastScene);

		GameConfig.Instance.ReturnToMainMenu();
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
		Run(0.5f);
		Click("Play");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f));
		PuzzleData loaded = CustomDataManager<PuzzleData>.Create("lamp", Interface.Instance.currentScene).LoadData();
		Assert.Equal(3, loaded.moves);
		Assert.Equal(new Vector3(1f, 2f, 3f), loaded.pieces[0]);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void ChapterXmlKeepsCounterRequirementsAndRegistersAutoStatesOnce() {
		Dictionary<string, LogicalUnit> units = new Dictionary<string, LogicalUnit>();
		Dictionary<LogicalUnit, int> standalone = new Dictionary<LogicalUnit, int>();
		Dictionary<LogicalUnit, int> chained = new Dictionary<LogicalUnit, int>();
		string iface = null, inventory = null, trigger = null;
		string xsd = File.ReadAllText(Path.Combine(Host.FindRoot(), "Assets", "StreamingAssets", "Xml", "chapter.xsd"));
		// The XML text is loaded straight through LoadChapter against the game's chapter.xsd,
		// without running the game.
		Assert.True(GameDataManager.LoadChapter("<root><units_collection><unit name=\"Chest\" counter=\"2\">"
			+ "<state type=\"regular\" name=\"shut\" on_counter=\"2\"><context_message id=\"1_1\"/></state>"
			+ "<state type=\"regular\" name=\"ajar\"><auto_this_state type=\"standalone\"/></state>"
			+ "<state type=\"regular\" name=\"open\"/><state type=\"regular\" name=\"broken\"/></unit></units_collection></root>",
			xsd, new ChapterConfig(), units, standalone, chained, ref iface, ref inventory, ref trigger));
		// counter 2 with on_counter 2 becomes the required symbol chest_counter.2. The unit name
		// is lowercased, as in the dictionary key.
		Assert.Equal(new[] { "chest_counter.2" }, units["chest"].states[0].requiredSymbols);
		// Ajar, at index 1, is the only standalone auto state and is registered once.
		Assert.Equal(1, standalone[units["chest"]]);
		// Open comes right after the auto state but has no auto change of its own.
		Assert.Equal(LogicalUnit.AutoChangeType.Disabled, units["chest"].states[2].autoChangeNext);
	}
}
