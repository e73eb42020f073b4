/*
 * Builds tutorial pages into scene 01_01_00 before it is sealed and played, then checks which
 * popup shows, which clicks reach the scene, and how far the unit tutorial has moved. Start chains
 * BootTutorial, which edits a streaming copy of chapter 1 and its strings and waits for the menu,
 * with PlayIn, which adds the pages and makes the first run. Page gives each page the symbol
 * tutorial.stepN and makes it activate tutorial, so finishing one page puts the next page's symbol
 * in place. Step and Shown read the results.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tutorial jobs: pages built into 01_01_00, each activating the test unit "tutorial" (step0 to
/// step5) that the next page's symbol waits for; messages of 15, 66 and 110 characters (1_10 to
/// 1_12) pick the small, medium and big popup.
/// </summary>
public class TutorialTests : World {
	[Fact]
	public void ISpyPageShowsItsTextUntilAClickThenLetsTheNextClickThrough() {
		// Message 1_12 is the 110-character one, so the big popup is expected. The first click
		// only closes it, leaving the lamp off and the tutorial at step0.
		Start(s => Page<TutorialPage_ISpy>(s, 0, 12));
		Assert.Equal("TutorialBig", Shown);
		Assert.True(new Vector3(0f, -0.85f, 0f) == TutorialPopups.Instance.tutorialPopupAdvancedBig.transform.localPosition);
		Click("lamp");
		Run(0.5f);
		Assert.Equal("", Shown);
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Assert.Equal("step0", Step);
		Click("lamp");
		Assert.Equal("on", Unit("lamp").CurrentState.name);
		Assert.Equal("step1", Step);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SingleClickPageLetsOnlyAClickOnItsTargetThrough() {
		Start(s => LampPage(s, 0));
		Assert.Equal("TutorialSmall", Shown);
		// The lamp target at (-0.4, 0.2) lies up left, so the small popup's top-left arrow is
		// expected on.
		Assert.True(TutorialPopups.Instance.tutorialPopupAdvancedSmall.arrowTopLeft.activeSelf);
		Assert.Equal(CursorManager.CursorType.Simple, CursorManager.Instance.Current);
		// A click off the page's target is blocked, so the key stays on the floor.
		Click("key");
		Assert.Equal("on_floor", Unit("key").CurrentState.name);
		Assert.Equal("step0", Step);
		Click("lamp");
		Run(0.5f);
		Assert.Equal("on", Unit("lamp").CurrentState.name);
		Assert.Equal("step1", Step);
		Assert.Equal("", Shown);
		// The Simple cursor set by LampPage lasts only while the page is up.
		Assert.Equal(CursorManager.CursorType.Normal, CursorManager.Instance.Current);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SingleClickDelayPageHoldsClicksAndShowsAfterItsDelay() {
		Start(s => LampPage(s, 0, 1.5f));
		Assert.Equal("", Shown);
		// Before the 1.5 s delay ends, clicks are held as well, so the lamp stays off.
		Click("lamp");
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Run(1.5f);
		Assert.Equal("TutorialSmall", Shown);
		Click("lamp");
		Assert.Equal("on", Unit("lamp").CurrentState.name);
		Assert.Equal("step1", Step);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void InterfaceButtonPageLetsOnlyItsButtonThrough() {
		Start(s => {
			TutorialPage_InterfaceButton page = Page<TutorialPage_InterfaceButton>(s, 0, 11);
			page.buttonID = 6;
			page.lockInventory = true;
		});
		Assert.Equal("TutorialMedium", Shown);
		Assert.True(TutorialPopups.Instance.tutorialPopupAdvancedMedium.arrowBottomRight.activeSelf);
		// lockInventory holds one inventory panel lock until the button is pressed.
		Assert.Equal(1, Interface.Instance.InvPanelLocksNum);
		Click("lamp");
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Click("ShowHideButton");
		Assert.Equal(Interface.State.Regular, Interface.Instance.curState);
		Assert.Equal("step1", Step);
		Assert.Equal(0, Interface.Instance.InvPanelLocksNum);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void InventoryObjectPageLetsOnlyItsSlotThrough() {
		BootTutorial();
		PlayIn(s => {
			TutorialPage_InventoryObject page = Page<TutorialPage_InventoryObject>(s, 0, 11);
			page.symbols = new[] { "key.in_inventory" };
			page.unitName = "key";
			// The lamp never comes into the bar: its page only moves the tutorial on.
			Page<TutorialPage_InventoryObject>(s, 1, 11).unitName = "lamp";
		});
		Click("key");
		// The pointer rests at the bottom centre so the inventory bar opens, and the key's slot is
		// clicked there once the panel is up.
		StandInDriver.SetMousePosition(512f, 10f);
		Assert.True(RunUntil(() => PopUp.Instance.panel.gameObject.activeSelf, 5f), "the key did not reach the inventory");
		Run(0.5f);
		Host.Click(new Vector3(512f, 10f, 0f));
		Assert.True(RunUntil(() => Shown == "TutorialMedium", 5f), "no page: " + Shown);
		Assert.Equal(1, Interface.Instance.InvPanelLocksNum);
		Run(0.5f);
		Click("lamp");
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Click("key");
		// After the key's page, the lamp page at step1 must move the tutorial to step2 even though
		// its item is never in the bar.
		Assert.True(RunUntil(() => Step == "step2", 1f), "the page of an item not in the bar held the tutorial at " + Step);
		Assert.Equal(0, Interface.Instance.InvPanelLocksNum);
		Assert.Equal(0, Interface.Instance.FindSlot("key"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void QuestionPageNoTurnsTheTutorialOffAndTheNextPageOnlyActivates() {
		Start(s => {
			Page<TutorialPage_Question>(s, 0, 11);
			LampPage(s, 1);
		});
		Assert.Equal(StringsHelper.Create(1, 11).GetString(), ServicePopups.Instance.simplePopup.messageText.text);
		// The question page uses the service popup with message 1_11 and locks the PopUp node.
		Assert.True(HLMNodeBase.FindNode("PopUp").IsLocked);
		Click("No");
		Run(0.5f);
		Assert.False(TutorialManager.Instance.tutorialEnabled);
		// With the tutorial off, the step1 page does not show but still activates the unit, so the
		// step reaches step2.
		Assert.Equal("step2", Step);
		Assert.Equal("", Shown);
		Click("lamp");
		Assert.Equal("on", Unit("lamp").CurrentState.name);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void DisableBoxTurnsTheTutorialOffAndTheNextPageOnlyActivates() {
		Start(s => {
			LampPage(s, 0);
			LampPage(s, 1);
		});
		Click("TutorialSmallDisable");
		Run(0.5f);
		Assert.False(TutorialManager.Instance.tutorialEnabled);
		Assert.Equal("step2", Step);
		Assert.Equal("", Shown);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SettingsTutorialBoxTurnsTheTutorialOff() {
		Start(s => Page<TutorialPage_ISpy>(s, 0, 12).symbols = new[] { "lamp.on" });
		// The pointer is moved near the top and given half a second before the menu button is
		// clicked.
		StandInDriver.SetMousePosition(512f, 760f);
		Run(0.5f);
		Click("MenuButton");
		Run(0.5f);
		Click("TutorialCheck");
		Click("SettingsClose");
		Run(0.5f);
		Assert.False(TutorialManager.Instance.tutorialEnabled);
		Click("lamp");
		Run(0.5f);
		// The page waits for lamp.on. With the tutorial off, the lamp click still moves the step
		// to step1, and no popup shows.
		Assert.Equal("step1", Step);
		Assert.Equal("", Shown);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void FinishedPageIsNotShownAgainAfterSaveAndContinue() {
		// The lamp is clicked twice: the first click closes the page, the second goes through.
		Start(s => Page<TutorialPage_ISpy>(s, 0, 12).symbols = new[] { "chapter_start.started" });
		Click("lamp");
		Click("lamp");
		Assert.Equal("step1", Step);
		StandInDriver.SetMousePosition(512f, 760f);
		Run(0.5f);
		Click("MenuButton");
		Run(0.5f);
		Click("ReturnToMenu");
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
		Run(0.5f);
		Click("Play");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f));
		Run(1f);
		// After returning to the menu and playing on, the finished page stays hidden and the step
		// is kept.
		Assert.Equal("", Shown);
		Assert.Equal("step1", Step);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void TesterShowsItsTestPopup() {
		Start(s => Prefabs.Add<TutorialTester>(s, "TutorialTester"));
		Assert.Equal("", Shown);
		Run(2.5f);
		Assert.Equal("TutorialSmall", Shown);
		// Line breaks in the shown text are turned into spaces before it is compared with string
		// 6_7.
		Assert.Equal(StringsHelper.Create(6, 7).GetString(), TutorialPopups.Instance.tutorialPopupAdvancedSmall.messageText.text.Replace("\n", " "));
		Assert.True(TutorialPopups.Instance.tutorialPopupAdvancedSmall.arrowBottomLeft.activeSelf);
		Assert.Empty(Exceptions);
	}

	static string Step {
		get { return Unit("tutorial").CurrentState.name; }
	}

	/// <summary> The names of the tutorial popups on screen. </summary>
	static string Shown {
		// Empty when no popup is up.
		get { return string.Join(" ", TutorialPopups.Instance.GetComponentsInChildren<TutorialPopupSimple>().Select(p => p.name)); }
	}

	/// <summary> The start with the test data, 01_01_00 with the pages, and half a second in it. </summary>
	void Start(Action<GameObject> pages) {
		BootTutorial();
		PlayIn(pages);
		// Half a second lets the first page come up before the test clicks.
		Run(0.5f);
	}

	/// <summary> The Host's start on a copy of the game's data with the test unit and messages, then the menu. </summary>
	void BootTutorial() {
		Host.Start(Host.FindRoot(), Path.Combine(ConfigHome, "persistent"));
		Streaming(sa => {
			// Six internal states, step0 to step5, are inserted before the 01_01_00 scene tag. The
			// three messages go before the strings file's closing root tag.
			Insert(Path.Combine(sa, "Xml", "chapter1"), "<scene name=\"01_01_00\">", "<unit name=\"tutorial\">" +
				string.Concat(Enumerable.Range(0, 6).Select(i => "<state type=\"internal\" name=\"step" + i + "\"/>")) + "</unit>");
			Insert(Path.Combine(sa, "Xml", "strings", "en", "chapter1-strings"), "</root>",
				"<string id=\"1_10\">Click the lamp.</string>" +
				"<string id=\"1_11\">Take the key from the floor: it will go into your inventory below.</string>" +
				"<string id=\"1_12\">Hidden objects are everywhere in this house. Look closely at every corner, and click what you find to take it.</string>");
		});
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
	}

	static void Insert(string file, string before, string text) {
		// Replace inserts the text before every occurrence of before; with no occurrence, the file
		// is rewritten unchanged.
		File.WriteAllText(file, File.ReadAllText(file).Replace(before, text + before));
	}

	/// <summary> 01_01_00 with what pages adds to it, and the first run into it. </summary>
	void PlayIn(Action<GameObject> pages) {
		GameScene gs = Prefabs.Scene0101();
		// Pages are added before Seal, so they are part of the scene on the first run.
		pages(gs.gameObject);
		Prefabs.Seal(gs);
		PlayFirstRun();
	}

	/// <summary> A page shown at the given step of the tutorial with message 1_n; it moves the tutorial on. </summary>
	static T Page<T>(GameObject scene, int step, int message) where T : TutorialPage_Base {
		T page = Prefabs.Add<T>(scene, "page" + step);
		// Each page is named page plus its step, so two pages at one step share a name.
		page.symbols = new[] { "tutorial.step" + step };
		page.message = StringID.Create(1, message);
		page.activateUnitName = "tutorial";
		return page;
	}

	/// <summary> A single click on the lamp (up left), after a delay if one is given. </summary>
	static void LampPage(GameObject scene, int step, float delay = 0f) {
		TutorialPage_BaseWithRadius page;
		if(delay > 0f) {
			TutorialPage_SingleClickDelay d = Page<TutorialPage_SingleClickDelay>(scene, step, 10);
			d.pos = new Vector2(-0.4f, 0.2f);
			d.radius = 0.1f;
			d.delay = delay;
			page = d;
		} else {
			TutorialPage_SingleClick c = Page<TutorialPage_SingleClick>(scene, step, 10);
			c.pos = new Vector2(-0.4f, 0.2f);
			c.radius = 0.1f;
			page = c;
		}
		// Both branches set the same target and radius, and the Simple cursor is set through the
		// shared base type.
		page.cursorType = CursorManager.CursorType.Simple;
	}
}
