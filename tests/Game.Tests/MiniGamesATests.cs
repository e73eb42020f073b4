using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The mini-games of MiniGameScenesA played by use: in chapter 1 the game's closeup is opened over
/// 01_01_00 (emptied, so its own hotspots lie out of the way) as a closeup portal opens it, its
/// unit loaded with the chapter; clicks and drags go through the stand-in's mouse, InputHelper and
/// the game's raycasts; a win moves the unit from playable to solved.
/// </summary>
public class MiniGamesATests : World {
	/// <summary> Chapter 1 begun, the units loaded and the closeup built; then what a save would bring, and in. </summary>
	void Enter(Func<GameScene> build, string scene, Action saved = null) {
		Boot();
		Prefabs.Seal(Prefabs.Scene("01_01_00"));
		PlayFirstRun();
		MiniGameScenesA.LoadUnits();
		build();
		if(saved != null)
			saved();
		OpenCloseup(scene);
	}

	/// <summary> A click outside the closeup's frame goes back to 01_01_00. </summary>
	static void Leave() {
		Host.Click(new Vector3(5f, 5f, 0f));
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f), "not back: " + Scene);
	}

	static string State(string unit) {
		return Unit(unit).CurrentState.name;
	}

	static Transform Find(string name) {
		return GameObject.Find(name).transform;
	}

	static Vector3 ScreenOf(Vector3 world) {
		return CloseupCamera.Instance.Cam.WorldToScreenPoint(world);
	}

	/// <summary> Press on the object's collider, move to the world point over ten frames, release; 0.4 s on from the release. </summary>
	static void DragTo(string name, Vector3 world) {
		Host.Drag(ScreenOf(Find(name).collider.bounds.center), ScreenOf(world));
		Run(0.4f - 2 * Host.FrameTime);
	}

	static void Tap(string name) {
		Click(name);
		Run(0.4f);
	}

	static void Near(Vector3 expected, Vector3 actual) {
		Assert.True(expected == actual, expected + " expected, not " + actual);
	}

	static float[] Xs(string prefix, int n) {
		return Enumerable.Range(0, n).Select(i => (float)Math.Round(Find(prefix + i).localPosition.x, 2)).ToArray();
	}

	[Fact]
	public void AngelsHopToTheirSidesAndKeepTheRowWhenLeft() {
		Enter(MiniGameScenesA.BuildAngels, MiniGameScenesA.Angels);
		float[] start = Xs("Angel", 7);
		Tap("Angel4");
		Assert.Equal(start, Xs("Angel", 7));
		foreach(int i in new[] { 0, 6, 5 })
			Tap("Angel" + i);
		Assert.NotEqual(start, Xs("Angel", 7));
		Tap("Replay");
		Assert.Equal(start, Xs("Angel", 7));

		int[] moves = { 0, 6, 5, 0, 1, 2, 6, 5, 4, 0, 1, 2, 5, 4, 2 };
		foreach(int i in moves.Take(7))
			Tap("Angel" + i);
		float[] mid = Xs("Angel", 7);
		Leave();
		OpenCloseup(MiniGameScenesA.Angels);
		Assert.Equal(mid, Xs("Angel", 7));
		foreach(int i in moves.Skip(7))
			Tap("Angel" + i);
		Assert.Equal(new[] { -0.3f, -0.2f, -0.1f, 0f, 0.1f, 0.2f, 0.3f }, Xs("Angel", 7));
		Assert.Equal("solved", State("angels"));
		Assert.Empty(Exceptions);
	}

	static Vector3 BlockCell(int b) {
		return MiniGameScenesA.BlockSolved[b] * 0.12f;
	}

	[Fact]
	public void BlocksFillTheField() {
		Enter(MiniGameScenesA.BuildBlocks, MiniGameScenesA.Blocks);
		DragTo("Blue", BlockCell(0));
		Near(BlockCell(0), Find("Blue").position);
		Vector3 yellow = Find("Yellow").position;
		DragTo("Yellow", BlockCell(0));
		Near(yellow, Find("Yellow").position);
		// A block taken out of the field to a free spot stays there, small again.
		DragTo("Blue", new Vector3(0.25f, 0.4f, 0f));
		Near(new Vector3(0.25f, 0.4f, 0f), Find("Blue").position);
		Assert.Equal(0.75f, Find("Blue").localScale.x, 3);

		for(int b = 0; b < 5; b++) {
			Assert.Equal("playable", State("blocks"));
			DragTo(MiniGameScenesA.BlockNames[b], BlockCell(b));
			Near(BlockCell(b), Find(MiniGameScenesA.BlockNames[b]).position);
		}
		Assert.Equal("solved", State("blocks"));
		Assert.Empty(Exceptions);
	}

	/// <summary>
	/// From a saved game with every diamond home (a new game is shuffled at random), in a
	/// comma-decimal culture too: the diamonds find their slots by their printed offsets.
	/// </summary>
	[Fact]
	public void ColorCirclesTurnDiamondsBackHome() {
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			Enter(MiniGameScenesA.BuildColorCircles, MiniGameScenesA.ColorCircles,
				() => Unit("colorcircles").extraSaveData = MiniGameScenesA.ColorCirclesSolvedSave());
			Assert.Equal("Circle0", Find("Diamond00").parent.name);
			// A turn of a white circle takes the first circle's shared diamond to its outer slot.
			Tap("Circle5");
			Assert.Equal("Circle5", Find("Diamond12").parent.name);
			Assert.Equal("playable", State("colorcircles"));
			for(int i = 0; i < 3; i++)
				Tap("Circle5");
			Assert.Equal("Circle1", Find("Diamond12").parent.name);
			Assert.Equal("solved", State("colorcircles"));
			Assert.Empty(Exceptions);
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	static readonly Color[] tints = { new Color(0.298f, 0.647f, 1f), new Color(0f, 254f / 255f, 84f / 255f),
		new Color(254f / 255f, 69f / 255f, 204f / 255f), new Color(252f / 255f, 91f / 255f, 91f / 255f), new Color(254f / 255f, 219f / 255f, 4f / 255f) };

	/// <summary> The colour a target shows: white, or the tint it is turning to from white. </summary>
	static ColorationColor Shown(int target) {
		Color c = Find("Target" + target).renderer.material.color;
		Vector3 d = new Vector3(c.r - 1f, c.g - 1f, c.b - 1f);
		if(d.magnitude < 0.05f)
			return ColorationColor.White;
		return (ColorationColor)(1 + Enumerable.Range(0, 5).OrderBy(k => -Vector3.Dot(d.normalized,
			new Vector3(tints[k].r - 1f, tints[k].g - 1f, tints[k].b - 1f).normalized)).First());
	}

	static ColorationColor[] Pattern() {
		return Enumerable.Range(0, 3).Select(Shown).ToArray();
	}

	static bool Locked {
		get { return Interface.Instance.currentScene.gameSceneLock.IsLocked; }
	}

	[Fact]
	public void ColorationRepaintsThePatternShown() {
		Enter(MiniGameScenesA.BuildColoration, MiniGameScenesA.Coloration);
		Assert.True(RunUntil(() => Shown(0) != ColorationColor.White, 5f));
		Run(0.2f);
		ColorationColor[] shown = Pattern();
		Assert.True(RunUntil(() => !Locked && Pattern().All(c => c == ColorationColor.White), 5f));
		DragTo("Crystal" + shown[0], new Vector3(0f, -0.05f, 0f));
		Near(new Vector3(-0.4f + 0.2f * ((int)shown[0] - 1), -0.3f, 0f), Find("Crystal" + shown[0]).localPosition);

		// All filled, but wrong: the targets blink red, and a new pattern is shown.
		for(int t = 0; t < 3; t++)
			DragTo("Crystal" + shown[(t + 1) % 3], Find("Target" + t).position);
		Run(1f);
		Assert.Equal(new[] { ColorationColor.Red, ColorationColor.Red, ColorationColor.Red }, Pattern());
		Run(2.5f);
		shown = Pattern();
		Assert.Equal(3, shown.Distinct().Count());
		Assert.True(Find("Crystal" + shown[0]).renderer.enabled);
		Assert.True(RunUntil(() => !Locked, 6f));

		for(int t = 0; t < 3; t++) {
			Assert.Equal("playable", State("coloration"));
			DragTo("Crystal" + shown[t], Find("Target" + t).position);
		}
		Assert.Equal("solved", State("coloration"));
		Assert.Empty(Exceptions);
	}

	static Vector3 ItemCell(int i) {
		return new Vector3(-0.3f + 0.2f * (i % 4), 0.2f - 0.2f * (i / 4), 0f);
	}

	static int ItemAt(int cell) {
		return Enumerable.Range(0, 12).First(i => (Find("Item" + i).localPosition - ItemCell(cell)).magnitude < 0.01f);
	}

	[Fact]
	public void ColorsRowsSwapIntoRows() {
		Enter(MiniGameScenesA.BuildColorsRows, MiniGameScenesA.ColorsRows);
		int[] start = Enumerable.Range(0, 12).Select(ItemAt).ToArray();
		Click("Item0");
		Assert.Equal(1.1f, Find("Item0").localScale.x, 3);
		Click("Item0");
		Assert.Equal(1f, Find("Item0").localScale.x, 3);
		Assert.Equal(start, Enumerable.Range(0, 12).Select(ItemAt).ToArray());

		for(int c = 0; c < 12; c++) {
			if(ItemAt(c) != c) {
				Assert.Equal("playable", State("colorsrows"));
				Click("Item" + c);
				Click("Item" + ItemAt(c));
			}
		}
		Assert.Equal(Enumerable.Range(0, 12).ToArray(), Enumerable.Range(0, 12).Select(ItemAt).ToArray());
		Assert.Equal("solved", State("colorsrows"));
		Assert.Empty(Exceptions);
	}

	/// <summary> Points on each disc's band clear of the smaller discs, whichever way they are turned. </summary>
	static readonly float[] discBand = { 0.44f, 0.29f, 0.18f, 0.06f };

	static int Steps(int disc) {
		return Mathf.RoundToInt(Find("Disc" + disc).eulerAngles.z / 30f) % 12;
	}

	/// <summary> A click right of the centre turns the disc a step one way, left of it the other. </summary>
	static void Turn(int disc, int side) {
		Host.Click(ScreenOf(new Vector3(side * discBand[disc - 2], 0f, 0f)));
		Run(0.4f);
	}

	[Fact]
	public void DiscsTurnUpright() {
		Enter(MiniGameScenesA.BuildDiscs, MiniGameScenesA.Discs);
		int steps = Steps(2);
		Turn(2, 1);
		Assert.Equal((steps + 1) % 12, Steps(2));
		for(int d = 2; d <= 5; d++) {
			while(Steps(d) != 0) {
				Assert.Equal("playable", State("discs"));
				Turn(d, Steps(d) < 6 ? -1 : 1);
			}
		}
		Assert.Equal("solved", State("discs"));
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SkipButtonOnceChargedSolvesTheDiscs() {
		Enter(MiniGameScenesA.BuildDiscs, MiniGameScenesA.Discs);
		Assert.False(SkipButton.Instance.PushEnabled);
		Click("SkipButton");
		Run(0.5f);
		Assert.False(Locked);
		Run(GameConfig.Instance.miniGameSkipChargeTime);
		Assert.True(SkipButton.Instance.PushEnabled);
		Click("SkipButton");
		Run(2.5f);
		Assert.Equal(new[] { 0, 0, 0, 0 }, Enumerable.Range(2, 4).Select(Steps).ToArray());
		Assert.Equal("solved", State("discs"));
		Assert.False(Locked);
		Assert.Empty(Exceptions);
	}
}
