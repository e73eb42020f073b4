/*
 * Drives the chapter-1 interface through the World harness. Each fact boots, plays the first run,
 * then moves the mouse and advances time with Run before checking Interface, ToolTip, HintButton
 * and the logic units, and each ends by asserting that no exceptions were recorded. The helpers
 * turn view-centred points into screen points (At), park the mouse (Hover), read the bar as names
 * (Row) and register global item units (Items). Facts call Items after Boot and before
 * PlayFirstRun. TakeKey and OpenDoor put the key, lock and door into the states that later steps
 * rely on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-game interface in chapter 1: the panels, clicks and drags, the bar, tooltips, the
/// buttons, hints, skip, the find list, saves and the layout, with the mouse ticked through
/// Interface.Update and InputHelper. Points are in interface units from the view's centre
/// (the view is 1 high: the bottom row at y -0.44, the top row at 0.44).
/// </summary>
public class InterfaceTests : World {
	/// <summary>
	/// A getter rather than a stored field, so each use reads whatever Interface instance is
	/// current, including after the menu round trip in SaveKeepsTheBarOrder.
	/// </summary>
	static Interface Hud {
		get { return Interface.Instance; }
	}

	static Vector3 At(float x, float y) {
		// Maps view-centred interface units to a screen position through GameConfig. For example,
		// (0, -0.46) lands just below the bottom row at -0.44.
		return GameConfig.Instance.GetScreenPos_Interface(new Vector2(x, y));
	}

	static void Hover(float x, float y, float seconds = 0.5f) {
		Vector3 p = At(x, y);
		// The mouse is moved first, and Run then lets Interface.Update react. The default half
		// second covers a panel's slide, and callers pass longer times to outlast
		// interfaceAutoHideDelay.
		StandInDriver.SetMousePosition(p.x, p.y);
		Run(seconds);
	}

	static string[] Row() {
		// Gives one entry per slot, left to right, with "-" for an empty slot, so a whole bar is
		// checked in one assertion.
		return Enumerable.Range(0, Hud.nOfSlots).Select(i => Hud.GetObject(i) == null ? "-" : Hud.GetObject(i).name).ToArray();
	}

	static LogicalUnit.State State(string name, LogicalUnit.StateType type, int next) {
		LogicalUnit.State s = new LogicalUnit.State();
		s.name = name;
		s.stateType = type;
		// Items chains these indexes so that away steps to held (1) and held steps back to away
		// (0).
		s.nextStateNum = next;
		return s;
	}

	/// <summary>
	/// Items beside chapter 1's key: a global unit each (away, then held) and the chapter's
	/// inventory prefab with them, so the chapter loads them into the bar and they outlive its reload.
	/// </summary>
	static void Items(params string[] names) {
		GameObject root = Prefabs.Root(GameDataGlobals.inventorySceneNamePattern);
		// Placing the root at the interface's x puts its items where the bar's slots are.
		root.transform.position = new Vector3(Prefabs.InterfaceX, 0f, 0f);
		// The key's visualizer goes first, because the array assigned below replaces the
		// inventory's whole list.
		List<UnitVisualizer> vis = new List<UnitVisualizer> { Prefabs.InventoryItem(root, "key", "", "in_inventory", "") };
		foreach(string name in names) {
			LogicalUnit unit = new LogicalUnit(name);
			unit.isGlobal = true;
			// State 0 is internal, so the item starts off the bar; state 1 is an inventory state,
			// so activating the unit brings the item in.
			unit.states = new[] { State("away", LogicalUnit.StateType.Internal, 1), State("held", LogicalUnit.StateType.Inventory, 0) };
			// Units are stored by name, so a repeated name replaces the earlier unit.
			LogicalUnitProcessor.Instance.units[name] = unit;
			vis.Add(Prefabs.InventoryItem(root, name, "", "held"));
		}
		root.AddComponent<Inventory>().visualizers = vis.ToArray();
	}

	static bool Activate(string unit, int state = -1) {
		StringsHelper msg;
		string missing;
		// A state of -1 leaves the choice of state to the processor, while
		// ItemsComeIntoTheBarAndLeaveIt passes 0 to send an item back to away. The message and
		// missing outputs are discarded.
		return LogicalUnitProcessor.Instance.ActivateUnit(unit, out msg, state, out missing);
	}

	/// <summary> The key clicked on the floor, its item popup closed: it is in the bar. </summary>
	static void TakeKey() {
		Click("key");
		// Three seconds let the item popup open, and the click at (0, 0.2) closes it before the
		// state is checked.
		Run(3f);
		Host.Click(At(0f, 0.2f));
		Run(1f);
		Assert.Equal("in_inventory", Unit("key").CurrentState.name);
	}

	/// <summary> The lock opened by the logic; the door opens by itself. </summary>
	static void OpenDoor() {
		// Sets the key's state index directly instead of going through TakeKey, so the lock
		// accepts it in the activation below.
		Unit("key").currentStateNum = 1;
		StringsHelper msg;
		string missing;
		Assert.True(LogicalUnitProcessor.Instance.ActivateUnit("door_lock", "key", out msg, -1, out missing));
		// Half a second lets the door follow the lock into 01_02_00, the state that
		// BackButtonBackZoneAndNavButton walks through to reach that scene.
		Run(0.5f);
		Assert.Equal("01_02_00", Unit("door").CurrentState.name);
	}

	[Fact]
	public void PanelShowsOnHoverAndButtonAndHidesItself() {
		Boot();
		PlayFirstRun();
		Assert.Equal(Interface.State.Hidden, Hud.curState);
		Assert.Equal(Interface.TopState.Hidden, Hud.curTopState);

		// The point -0.46 lies below the bottom row and brings the panel up to y -0.44. When
		// hidden, the panel sits 0.2 lower, at -0.64.
		Hover(0f, -0.46f);
		Assert.Equal(Interface.State.Regular, Hud.curState);
		Assert.Equal(-0.44f, Hud.inventoryPanelTr.localPosition.y, 3);
		// Resting at the centre longer than interfaceAutoHideDelay lets the panel hide by itself.
		Hover(0f, 0f, GameConfig.Instance.interfaceAutoHideDelay + 0.5f);
		Assert.Equal(Interface.State.Hidden, Hud.curState);
		Assert.Equal(-0.64f, Hud.inventoryPanelTr.localPosition.y, 3);

		Hover(0f, 0.47f);
		Assert.Equal(Interface.TopState.Regular, Hud.curTopState);
		Hover(0f, 0f, GameConfig.Instance.interfaceAutoHideDelay + 0.5f);
		Assert.Equal(Interface.TopState.Hidden, Hud.curTopState);

		// ShowHideButton toggles both bars at once, first showing them and then hiding them again.
		Click("ShowHideButton");
		Run(0.5f);
		Assert.Equal(Interface.State.Regular, Hud.curState);
		Assert.Equal(Interface.TopState.Regular, Hud.curTopState);
		Click("ShowHideButton");
		Run(0.5f);
		Assert.Equal(Interface.State.Hidden, Hud.curState);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SceneClickActivatesTheHotspotOrShowsItsError() {
		Boot();
		PlayFirstRun();
		Click("lamp");
		Assert.Equal("on", Unit("lamp").CurrentState.name);

		Click("door_lock");
		// The error text shows only after infoMsgSceneDelay, so the run outlasts it, and the lock
		// stays locked.
		Run(GameConfig.Instance.infoMsgSceneDelay + 0.1f);
		Assert.Equal("locked", Unit("door_lock").CurrentState.name);
		Assert.True(InfoBar.Instance.messageText.gameObject.activeSelf);
		Assert.Equal("It will not open without a key.", InfoBar.Instance.messageText.text);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void DraggedItemOpensTheLockAndComesBackFromAMiss() {
		Boot();
		PlayFirstRun();
		TakeKey();
		// The bar is brought up before each drag so that the key's slot can be grabbed.
		Hover(0f, -0.46f);
		Assert.True(Host.Drag("key", "lamp"));
		Run(0.6f);
		// Dropping the key on the lamp leaves the lamp off, and the key returns to slot 0, still
		// in_inventory.
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Assert.Equal("in_inventory", Unit("key").CurrentState.name);
		Assert.Equal(0, Hud.FindSlot("key"));

		Hover(0f, -0.46f);
		Assert.True(Host.Drag("key", "door_lock"));
		Run(0.6f);
		Assert.Equal("open", Unit("door_lock").CurrentState.name);
		Assert.Equal("used", Unit("key").CurrentState.name);
		Assert.Equal("01_02_00", Unit("door").CurrentState.name);
		// On the lock the key is used up: it leaves the bar, so FindSlot returns -1.
		Assert.Equal(-1, Hud.FindSlot("key"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void ItemsComeIntoTheBarAndLeaveIt() {
		Boot();
		Items("coin", "ring");
		PlayFirstRun();
		Assert.True(Activate("coin"));
		Run(0.1f);
		// An incoming item shows the bar only briefly, in its Lite state, and the bar hides again
		// within a second.
		Assert.Equal(Interface.State.Lite, Hud.curState);
		Run(1f);
		Assert.Equal(Interface.State.Hidden, Hud.curState);
		Assert.True(Activate("ring"));
		Run(1f);
		// The newest item takes slot 0 and pushes the older ones right.
		Assert.Equal(new[] { "ring", "coin", "-", "-", "-" }, Row());

		Assert.True(Activate("ring", 0));
		Run(1f);
		Assert.Equal(new[] { "coin", "-", "-", "-", "-" }, Row());
		// Sending ring back to state 0 closes its gap in the bar and hides its renderer.
		Assert.False(GameObject.Find("ring").renderer.enabled);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void ScrollButtonsShowTheItemsPastTheRow() {
		Boot();
		string[] names = { "a", "b", "c", "d", "e", "f", "g" };
		Items(names);
		PlayFirstRun();
		foreach(string name in names) {
			Assert.True(Activate(name));
			Run(0.1f);
		}
		Run(1f);
		// Seven items fill five slots with the last activated in front, so a and b lie past the
		// row's end.
		Assert.Equal(new[] { "g", "f", "e", "d", "c" }, Row());
		Hover(0f, -0.46f);
		Click("ScrollLeft");
		Run(0.6f);
		Click("ScrollLeft");
		Run(0.6f);
		Assert.Equal(new[] { "e", "d", "c", "b", "a" }, Row());
		// Each ScrollLeft shifts the row by one item. After two, a sits in the last slot at
		// GetSlotPos(4).
		Assert.Equal(Hud.GetSlotPos(4), (Vector2)GameObject.Find("a").transform.position);
		Click("ScrollRight");
		Run(0.6f);
		Assert.Equal(new[] { "f", "e", "d", "c", "b" }, Row());
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void TooltipShowsTheHoveredItemOrPortal() {
		Boot();
		PlayFirstRun();
		TakeKey();
		Hover(0f, -0.46f);
		// GetSlotPos is in world x, so subtracting InterfaceX turns it into the view-centred units
		// that At takes.
		Vector2 slot = Hud.GetSlotPos(0) - new Vector2(Prefabs.InterfaceX, 0f);
		Hover(slot.x, slot.y, 0.2f);
		Assert.Equal(ToolTip.Phase.PreShow, ToolTip.Instance.phase);
		// After only 0.2 s the tooltip is still in PreShow, and running its delay plus its fade
		// time brings it to Wait.
		Run(GameConfig.Instance.toolTipInterfaceDelay + GameConfig.Instance.toolTipFadeTime);
		Assert.Equal(ToolTip.Phase.Wait, ToolTip.Instance.phase);
		Assert.Equal("An old iron key.", ToolTip.Instance.textMesh.text);
		Assert.True(ToolTip.Instance.textMesh.gameObject.activeSelf);
		// Moving off the item drops the tooltip straight to Inactive.
		Hover(0f, 0.1f);
		Assert.Equal(ToolTip.Phase.Inactive, ToolTip.Instance.phase);

		// The open door named by a context message of this test's own
		Unit("door").states[1].contextMsgId = StringsHelper.Create(1, 3);
		OpenDoor();
		Vector3 door;
		// ScreenPointOf already gives a screen point, so the mouse is set directly rather than
		// through At.
		Assert.True(Host.ScreenPointOf("door", out door));
		StandInDriver.SetMousePosition(door.x, door.y);
		Run(GameConfig.Instance.toolTipSceneDelay + GameConfig.Instance.toolTipFadeTime + 0.2f);
		Assert.Equal(ToolTip.Phase.Wait, ToolTip.Instance.phase);
		Assert.Equal("The door is locked.", ToolTip.Instance.textMesh.text);
		// The hovered open door shows string (1, 3) and switches the cursor to the portal cursor.
		Assert.Equal(CursorManager.CursorType.Portal, CursorManager.Instance.Current);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void BackButtonBackZoneAndNavButton() {
		Boot();
		PlayFirstRun();
		OpenDoor();
		Click("door");
		// RunUntil returns false if the scene is not reached within ten seconds, which fails the
		// assertion.
		Assert.True(RunUntil(() => Arrived("01_02_00"), 10f));
		Click("BackButton");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f));

		Click("door");
		Assert.True(RunUntil(() => Arrived("01_02_00"), 10f));
		// The bottom-right point (0.55, -0.47) is the back zone: hovering it lights BackGlowZone,
		// and a click there goes back as BackButton does.
		Hover(0.55f, -0.47f);
		Assert.True(BackGlowZone.Instance.Status);
		Host.Click(At(0.55f, -0.47f));
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f));

		// The door's glow stays unlit until NavButton on the top bar is pressed.
		GameObject glow = GameObject.Find("doorGlow");
		Assert.False(glow.renderer.enabled);
		Hover(0f, 0.47f);
		Click("NavButton");
		Run(0.5f);
		Assert.True(glow.renderer.enabled);
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// Beside chapter 1: a hatch outside any scene that becomes a portal and then none, and the
	/// vault 01_05_00 on a loop of portals (vault, cellar 01_06_00, crypt 01_07_00, vault), whose
	/// portal to the cellar comes before its portal to the hall 01_01_00.
	/// </summary>
	const string HintUnits = @"
    <unit name=""hatch""><state type=""internal"" name=""shut""/><state type=""portal"" name=""01_02_00""/><state type=""internal"" name=""gone""/></unit>
    <scene name=""01_05_00"">
      <unit name=""to_cellar""><state type=""portal"" name=""01_06_00""/></unit>
      <unit name=""to_hall""><state type=""portal"" name=""01_01_00""/></unit>
    </scene>
    <scene name=""01_06_00""><unit name=""to_crypt""><state type=""portal"" name=""01_07_00""/></unit></scene>
    <scene name=""01_07_00""><unit name=""to_vault""><state type=""portal"" name=""01_05_00""/></unit></scene>";

	[Fact]
	public void HintMarksTheNextUsefulHotspot() {
		Boot();
		Streaming(sa => {
			string chapter = Path.Combine(sa, "Xml", "chapter1");
			// Appends HintUnits just inside units_collection of the chapter1 file before play, so
			// the chapter loads the extra units and scenes.
			File.WriteAllText(chapter, File.ReadAllText(chapter).Replace("</units_collection>", HintUnits + "</units_collection>"));
		});
		GameScene vault = Prefabs.Scene("01_05_00");
		// The vault's portals sit at x -0.3 and 0.3, so each has its own screen point for
		// AssertHintAt.
		Prefabs.Portal(vault.gameObject, "to_cellar", -0.3f, 0f, 0.1f, 0.1f, Prefabs.To("01_06_00"));
		Prefabs.Portal(vault.gameObject, "to_hall", 0.3f, 0f, 0.1f, 0.1f, Prefabs.To("01_01_00"));
		Prefabs.Seal(vault);
		PlayFirstRun();
		Assert.True(Activate("hatch"));
		// Two activations move the hatch from shut through portal to gone, and the hint then
		// passes it by and marks the key.
		Assert.True(Activate("hatch"));
		Assert.True(HintButton.Instance.PushEnabled);
		Hover(0f, 0.47f);
		Click("HintButton");
		AssertHintAt("key");
		// A push disables the button until it recharges. Pressing it within that time shows this
		// info popup, which the click at the centre closes.
		Assert.False(HintButton.Instance.PushEnabled);
		Run(1f);
		Hover(0f, 0.47f, 0.1f);
		Click("HintButton");
		Run(0.5f);
		Assert.Equal("There is something to do in this place.", InfoPopUp.Instance.messageText.text);
		Host.Click(At(0f, 0f));
		Run(0.5f);

		// With the key in the bar (a change the hints take from the logic's records) the lock is next.
		TakeKey();
		// Waiting rechargeTime re-enables the button before the next push.
		Run(HintButton.Instance.rechargeTime);
		Hover(0f, 0.47f);
		Click("HintButton");
		AssertHintAt("door_lock");

		// With only the lamp left, the search from the vault goes round its loop once and on to
		// the hall; the portal marked is the one toward the hall.
		OpenDoor();
		Hud.currentScene.GoTo(HogScene.Parse("01_05_00"));
		Assert.True(RunUntil(() => Arrived("01_05_00"), 10f));
		Run(HintButton.Instance.rechargeTime);
		Hover(0f, 0.47f);
		Click("HintButton");
		AssertHintAt("to_hall");
		Assert.Empty(Exceptions);
	}

	/// <summary> The hint effect shows on the screen where the hotspot is. </summary>
	static void AssertHintAt(string hotspot) {
		Vector3 target;
		Assert.True(Host.ScreenPointOf(hotspot, out target));
		// Single fails unless exactly one HintEffect is active.
		HintEffect effect = Object.FindObjectsOfType<HintEffect>().Single(h => h.gameObject.activeInHierarchy);
		// The effect must lie within one pixel of the hotspot, compared in the interface camera's
		// screen space.
		Assert.True(Vector2.Distance(target, InterfaceCamera.Instance.Cam.WorldToScreenPoint(effect.transform.position)) < 1f);
	}

	[Fact]
	public void FindListShowsNamesCountsAndFlightsAndEmptiesTwice() {
		Boot();
		PlayFirstRun();
		// Strings (1, 1), (1, 2) and (1, 3) are the key, lamp and door texts.
		StringID key = StringID.Create(1, 1), lamp = StringID.Create(1, 2), door = StringID.Create(1, 3);
		Interface.ISpyObjectState reachable = Interface.ISpyObjectState.Reachable;
		Hud.EnableISpyPanel();
		Run(0.5f);
		Assert.Equal(Interface.State.ISpy, Hud.curState);
		// The count, 5, makes the first line. The null entry makes no line, so four entries give
		// three names, coloured by reachability.
		Interface.InvokeSetStringList(new[] { key, lamp, null, door }, new[] { reachable, Interface.ISpyObjectState.NotReachable, reachable, reachable }, 5);
		TextMesh[] lines = Hud.ispyPanelTr.GetComponentsInChildren<TextMesh>();
		Assert.Equal(new[] { "5", "An old iron key.", "A lamp.", "The door is locked." }, lines.Select(t => t.text));
		Assert.Equal(Hud.ispyReachableColor, lines[1].color);
		Assert.Equal(Hud.ispyNotReahableColor, lines[2].color);
		Assert.NotEqual(lines[1].color, lines[2].color);

		int calls = 0;
		// A flight starts at the scene's centre. One string animation runs until it lands, and the
		// callback then sets the list again with a count of 4.
		Interface.InvokeEmitISpyParticleEffect(key, SceneCamera.Instance.Cam.WorldToScreenPoint(Vector3.zero), () => {
			calls++;
			Interface.InvokeSetStringList(new[] { lamp, null, null, door }, new[] { reachable, reachable, reachable, reachable }, 4);
		});
		Assert.Equal(1, Hud.GetActiveStringAnimations());
		Assert.True(RunUntil(() => calls > 0, 3f));
		Assert.Equal(0, Hud.GetActiveStringAnimations());
		Assert.Equal(new[] { "4", "A lamp.", "The door is locked." }, Hud.ispyPanelTr.GetComponentsInChildren<TextMesh>().Select(t => t.text));

		// An eye-spy skip empties the list, then refreshes it empty again for each item it hides.
		Interface.InvokeSetStringList(new StringID[4], new Interface.ISpyObjectState[4], 0);
		Interface.InvokeSetStringList(new StringID[4], new Interface.ISpyObjectState[4], 0);
		// Entries that are all null with a count of 0 leave no text meshes at all, not even the
		// count line.
		Assert.Empty(Hud.ispyPanelTr.GetComponentsInChildren<TextMesh>());
		Hud.DisableISpyPanel();
		Run(0.5f);
		Assert.Equal(Interface.State.Hidden, Hud.curState);
		// The flight's callback ran exactly once.
		Assert.Equal(1, calls);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SaveKeepsTheBarOrder() {
		Boot();
		Items("a", "b", "c");
		PlayFirstRun();
		foreach(string name in new[] { "c", "a", "b" }) {
			Assert.True(Activate(name));
			Run(0.5f);
		}
		TakeKey();
		// Items are activated in the order c, a, b, so the bar holds them reversed, and the key
		// taken last goes in front.
		Assert.Equal(new[] { "key", "b", "a", "c", "-" }, Row());

		Hover(0f, 0.47f);
		Click("MenuButton");
		Run(0.5f);
		Click("ReturnToMenu");
		Assert.True(RunUntil(() => Arrived("00_01_00"), 20f));
		// In the menu scene 00_01_00 the interface is Disabled.
		Assert.Equal(Interface.State.Disabled, Hud.curState);

		Click("Play");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 20f));
		Assert.Equal(Interface.State.Hidden, Hud.curState);
		// After Play the bar's saved order comes back unchanged.
		Assert.Equal(new[] { "key", "b", "a", "c", "-" }, Row());
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void WideScreenLaysTheButtonsOutAgain() {
		Boot();
		PlayFirstRun();
		Hover(0f, 0.47f);
		Click("MenuButton");
		Run(0.5f);
		Click("FullScreenCheck");
		Click("SettingsClose");
		Run(0.5f);
		// Toggling full screen switches the aspect to 16:9 once the settings close.
		Assert.Equal(16f / 9f, ScreenConfig.screenAspect, 2);

		// Each button keeps its place across the view's width: 0.6 of 0.667 becomes 0.8 of 0.889.
		Assert.Equal(Prefabs.InterfaceX + 0.8f, ButtonBase.GetButtonByID(Hud.bHintID).Position.x, 2);
		Assert.Equal(Prefabs.InterfaceX - 0.8f, ButtonBase.GetButtonByID(Hud.bBackID).Position.x, 2);
		Hover(0f, 0.47f);
		Click("HintButton");
		// HintButton still responds after the relayout: pressing it disables its push.
		Assert.False(HintButton.Instance.PushEnabled);
		Assert.Empty(Exceptions);
	}
}
