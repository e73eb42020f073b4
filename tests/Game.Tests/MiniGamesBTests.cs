using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Mini-games played by use: the chapter started from the menu (its first scene replaced by an
/// empty one), the game's unit loaded, its closeup opened through GameScene, clicks and drags
/// through the stand-in's mouse, Interface and InputHelper, the win read back from the unit.
/// </summary>
public class MiniGamesBTests : World {
	static Camera Cam {
		get { return CloseupCamera.Instance.Cam; }
	}

	/// <summary> Chapter 1 over 01_01_00 (emptied, or built by hub), the game's unit loaded, into its closeup. </summary>
	void Open(Action<string> build, string scene, string unit, Action<GameObject> hub = null) {
		Boot();
		GameScene first = Prefabs.Scene("01_01_00");
		if(hub != null)
			hub(first.gameObject);
		Prefabs.Seal(first);
		build(scene);
		PlayFirstRun();
		MiniGameScenesB.LoadUnit(unit, scene);
		OpenCloseup(scene);
	}

	static Transform Find(string name) {
		return Interface.Instance.currentScene.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
	}

	static int Angle(string name) {
		return Mathf.RoundToInt(Find(name).eulerAngles.z) % 360;
	}

	static string State(string unit) {
		return Unit(unit).CurrentState.name;
	}

	static void ClickAt(Vector3 world) {
		Host.Click(Cam.WorldToScreenPoint(world));
	}

	/// <summary> Press at one point, move to the other over ten frames, release there. </summary>
	static void DragTo(Vector3 from, Vector3 to) {
		Host.Drag(Cam.WorldToScreenPoint(from), Cam.WorldToScreenPoint(to));
	}

	[Fact]
	public void DiscoCirclesTurnsTheDiscUntilTheLampsRayMeetsOneCollider() {
		Open(MiniGameScenesB.DiscoCircles, "01_05_01", "discocircles");
		int clicks = (360 - Angle("Disc")) / 90 % 4;
		Assert.NotEqual(0, clicks);
		for(int i = 0; i < clicks; i++) {
			Assert.False(Find("Lamp").gameObject.activeSelf);
			Assert.Equal("placed", State("discocircles"));
			ClickAt(new Vector3(-0.1f, 0f, 0f));
			Run(0.5f);
		}
		Assert.Equal(0, Angle("Disc"));
		Assert.True(Find("Lamp").gameObject.activeSelf);
		Assert.Equal("solved", State("discocircles"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void AWonGameTakesNoMoreMoves() {
		Open(MiniGameScenesB.DiscoCircles, "01_05_01", "discocircles");
		while(Angle("Disc") != 0) {
			ClickAt(new Vector3(-0.1f, 0f, 0f));
			Run(0.5f);
		}
		ClickAt(new Vector3(-0.1f, 0f, 0f));
		Run(0.5f);
		Assert.Equal(0, Angle("Disc"));
		Assert.True(Find("Lamp").gameObject.activeSelf);
	}

	/// <summary> The scene under the closeup has a wall over the disc; the click still turns the disc. </summary>
	[Fact]
	public void APuzzleInACloseupTakesClicksBeforeTheSceneUnderIt() {
		Open(MiniGameScenesB.DiscoCircles, "01_05_01", "discocircles", hub => Prefabs.Box(Prefabs.Child(hub, "Wall", 0f, 0f, -1f), 1f, 1f));
		int angle = Angle("Disc");
		ClickAt(new Vector3(-0.1f, 0f, 0f));
		Run(0.5f);
		Assert.NotEqual(angle, Angle("Disc"));
	}

	[Fact]
	public void GearsGameIsSolvedWhenEverySlotHoldsItsGear() {
		Open(MiniGameScenesB.Gears, "01_05_02", "gears");
		for(int i = 0; i < 5; i++) {
			Assert.Equal("placed", State("gears"));
			Assert.True(Host.Drag("Gear" + i, "Slot" + i));
			Run(0.2f);
			Assert.Equal(Find("Slot" + i).position, Find("Gear" + i).position);
		}
		Assert.Equal("solved", State("gears"));
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// Every piece of the left column is stacked on the right one (three and four high), then the
	/// columns are rebuilt in order; no two pieces may share a cell after the falls.
	/// </summary>
	[Fact]
	public void ImagePuzzleStacksFallingTilesIntoThePicture() {
		Open(MiniGameScenesB.ImagePuzzle, "01_05_03", "imagepuzzle");
		Func<int, int> col = i => Mathf.RoundToInt(Find("P" + i).position.x / 0.257f);
		Func<int, int> row = i => Mathf.RoundToInt((Find("P" + i).position.y + 0.387f) / 0.258f);
		Action<int, int> onTop = (i, c) => {
			int h = Enumerable.Range(0, 4).Where(j => j != i && col(j) == c).Select(j => row(j) + 1).DefaultIfEmpty(0).Max();
			DragTo(Find("P" + i).position, new Vector3(0.257f * c, -0.387f + 0.258f * h, 0f));
			Run(1f);
			Assert.Equal(4, Enumerable.Range(0, 4).Select(j => col(j) * 10 + row(j)).Distinct().Count());
		};
		foreach(int i in Enumerable.Range(0, 4).Where(j => col(j) == 0).OrderByDescending(row).ToArray())
			onTop(i, 1);
		onTop(0, 0);
		onTop(1, 0);
		if(row(3) == 0)
			onTop(3, 1);
		Assert.Equal("solved", State("imagepuzzle"));
		Assert.Empty(Exceptions);
	}

	static readonly int[] mazeFree = { 6, 16, 24, 29 }, mazeStraight = { 3, 4, 7, 9, 10, 17, 20, 21 };

	[Fact]
	public void MazeIsSolvedWhenThePathTilesPointTheRightWay() {
		Open(MiniGameScenesB.Maze, "01_05_04", "maze");
		HLMNodeBase gameLock = Interface.Instance.currentScene.gameSceneLock;
		for(int i = 0; i < 30; i++) {
			int turns = mazeFree.Contains(i) ? 0 : (360 - Angle("Tile" + i)) % (mazeStraight.Contains(i) ? 180 : 360) / 90;
			for(int k = 0; k < turns; k++) {
				Assert.Equal("placed", State("maze"));
				ClickAt(Find("Tile" + i).position);
				Assert.True(RunUntil(() => !gameLock.IsLocked, 1f));
			}
		}
		Assert.Equal("solved", State("maze"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void MazeSkipButtonOnceChargedTurnsEveryTileHome() {
		Open(MiniGameScenesB.Maze, "01_05_04", "maze");
		Run(GameConfig.Instance.miniGameSkipChargeTime);
		Click("SkipButton");
		Run(4.5f);
		Assert.Equal("solved", State("maze"));
		Assert.All(Enumerable.Range(0, 30), i => Assert.Equal(0, Angle("Tile" + i) % (mazeStraight.Contains(i) ? 180 : 360)));
		Assert.False(Interface.Instance.currentScene.gameSceneLock.IsLocked);
		Assert.Empty(Exceptions);
	}

	/// <summary> Turns the centre (clicks right of its knob +45°, left −45°) until piece i fits, then presses it. </summary>
	static void Attach(int i) {
		int need = (Angle("Piece" + i) - 45 * i + 360) % 360;
		while(Angle("Center") != need) {
			ClickAt(new Vector3((need - Angle("Center") + 360) % 360 <= 180 ? 0.03f : -0.03f, 0f, 0f));
			Run(0.4f);
		}
		ClickAt(Find("Piece" + i + "Hit").position);
		Run(0.4f);
		Assert.Equal("Center", Find("Piece" + i).parent.name);
	}

	[Fact]
	public void RotatingPuzzleIsSolvedWhenEveryPieceIsAttached() {
		Open(MiniGameScenesB.RotatingPuzzle, "01_05_05", "rotating");
		// Piece 0 (angle 0) drifted just below it: 359.7 against the centre still fits.
		Find("Piece0").Rotate(0f, 0f, -0.3f);
		for(int i = 0; i < 8; i++) {
			Assert.Equal("placed", State("rotating"));
			Attach(i);
		}
		Assert.Equal("solved", State("rotating"));
		Assert.Empty(Exceptions);
	}

	/// <summary> A fresh instance of the closeup restores the centre, the attached and the loose pieces. </summary>
	[Fact]
	public void RotatingPuzzleKeepsItsProgressAcrossLeavingTheCloseup() {
		Open(MiniGameScenesB.RotatingPuzzle, "01_05_05", "rotating");
		Attach(0);
		Attach(1);
		Func<string> layout = () => Angle("Center") + ":" + string.Join(" ", Enumerable.Range(0, 8).Select(i =>
			Find("Piece" + i).parent.name + Angle("Piece" + i) + Mathf.RoundToInt(Find("Piece" + i).position.magnitude * 100)));
		string before = layout();
		Host.Click(new Vector3(20f, 384f, 0f));
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f));
		AssetLoader.Instance.PurgeCache();
		OpenCloseup("01_05_05");
		Assert.Equal(before, layout());
		ClickAt(new Vector3(0.03f, 0f, 0f));
		Run(0.4f);
		Assert.Equal("placed", State("rotating"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SpiderWebIsSolvedWhenNoStrandsCross() {
		Open(MiniGameScenesB.SpiderWeb, "01_05_06", "spiderweb");
		DragTo(Find("N6").position, new Vector3(0.3f, 0.3f, 0f));
		Run(0.3f);
		Assert.Equal("placed", State("spiderweb"));
		DragTo(Find("N6").position, new Vector3(0.7f, 0f, 0f));
		Run(0.3f);
		Assert.True(new Vector3(0.3f, 0.3f, 0f) == Find("N6").position);
		DragTo(Find("N6").position, new Vector3(0.173f, -0.091f, 0f));
		Assert.Equal("solved", State("spiderweb"));
		Assert.Empty(Exceptions);
	}
}
