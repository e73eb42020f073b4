/*
 * Each test builds one debug display by hand on a bare object, runs frames through StandInDriver
 * and reads what came out: the GL batches the driver records for FpsChart and GLRects, the text of
 * the HUD and of the name field, and the log file the redirector writes. Components whose fields
 * must be set before they first run are added to an inactive object, which is activated once the
 * fields are in place.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DebugDisplayTests : World {
	/// <summary>
	/// Puts M down and up again before the next frame runs, the tap the HUD test below uses to show
	/// and then hide its display.
	/// </summary>
	static void PressM() {
		StandInDriver.SetKey(KeyCode.M, true);
		StandInDriver.SetKey(KeyCode.M, false);
	}

	[Fact]
	public void FpsChartSamplesIntoItsRingAndDrawsOldestToNewest() {
		GameObject go = new GameObject("HUDCamera");
		// The object stays inactive while the chart is added so that bufferSize is already 4 when
		// activation first runs it.
		go.SetActive(false);
		FpsChart chart = go.AddComponent<FpsChart>();
		chart.bufferSize = 4;
		go.SetActive(true);
		// Frame times that sum exactly: 13 frames of 1/64 s are one 64 FPS sample, 7 of 1/32 s one
		// of 32, 2 of 1/8 s one of 8. Five samples wrap the four slots.
		Run(14f / 64, 1f / 64);
		Run(7f / 32, 1f / 32);
		Run(2f / 8, 1f / 8);
		Run(13f / 64, 1f / 64);
		Run(7f / 32, 1f / 32);
		// The five samples 64, 32, 8, 64 and 32 fill slots 0, 1, 2 and 3 and then slot 0 again, so
		// the next write goes to slot 1.
		Assert.Equal(1, chart.bufferOffset);

		// One batch is the quad behind the chart, drawn in pixel space, and the other holds every
		// line.
		Assert.Equal(2, StandInDriver.GLBatches.Count);
		StandInDriver.GLBatch back = StandInDriver.GLBatches[0];
		Assert.Equal(GL.QUADS, back.mode);
		Assert.Equal("pixel", back.matrix);
		Assert.Equal(new Vector3(215f, 115f, 0f), back.vertices[2]);
		// After the two axes and the two ticks: 32, 8, 64, 32 at 50 px steps, each segment
		// coloured by the sample it starts from.
		StandInDriver.GLBatch lines = StandInDriver.GLBatches[1];
		Assert.Equal(GL.LINES, lines.mode);
		Assert.Equal(14, lines.vertices.Count);
		// The expected heights follow y = 10 + f * 100 / 65 for a rate f, so 64 FPS lands at about
		// 108.5 and 8 FPS at about 22.3.
		float[] y = { 10f + 3200f / 65, 10f + 800f / 65, 10f + 6400f / 65, 10f + 3200f / 65 };
		// Vertices 0 to 7 are the axes and ticks; each of the three segments then takes a start
		// and an end vertex, with x running from 10 to 160.
		for(int i = 0; i < 3; i++) {
			Assert.Equal(new Vector3(10f + 50 * i, y[i], 0f), lines.vertices[8 + 2 * i]);
			Assert.Equal(new Vector3(60f + 50 * i, y[i + 1], 0f), lines.vertices[9 + 2 * i]);
		}
		// Each segment takes its colour from the sample it starts at: 32 gives yellow, 8 red and
		// 64 green.
		Assert.Equal(Color.yellow, lines.colors[8]);
		Assert.Equal(Color.red, lines.colors[10]);
		Assert.Equal(Color.green, lines.colors[12]);
	}

	[Fact]
	public void HudShowsFpsMemoryAndCachesAfterM() {
		GameObject config = new GameObject("GameConfig");
		config.SetActive(false);
		// The config's object is left inactive, so its component serves only as the assigned
		// GameConfig.Instance.
		GameConfig.Instance = config.AddComponent<GameConfig>();
		new AssetLoader();
		new GameObject("PerformanceManager").AddComponent<PerformanceManager>();
		new GameObject("VideoCachingManager").AddComponent<VideoCachingManager>();
		// Without the plug-in the cached video is an error object.
		VideoCachingManager.Instance.DoCache("intro");

		GameObject go = new GameObject("HUDCamera");
		// The HUD's bg and targetText are assigned while its object is inactive, before it first
		// runs.
		go.SetActive(false);
		go.AddComponent<Camera>();
		TimeManagerHUDFPS hud = go.AddComponent<TimeManagerHUDFPS>();
		hud.bg = new GameObject("bg");
		hud.targetText = new GameObject("text").AddComponent<TextMesh>();
		hud.targetText.text = "";
		go.SetActive(true);
		Assert.False(hud.bg.activeSelf);
		// Three frames of 0.02 s pass with the HUD still off.
		Run(0.06f, 0.02f);

		PressM();
		// Nine frames after the tap the text is shown but still empty; the tenth frame fills it,
		// and 50.00 FPS is 1 / 0.02.
		Run(0.18f, 0.02f);
		Assert.True(hud.targetText.gameObject.activeSelf);
		Assert.Equal("", hud.targetText.text);
		Run(0.02f, 0.02f);
		// In the VideoCache line, the 1 error and the 1 used come from the intro cached above; 6
		// and 5 are the maxima the text reports.
		Match m = Regex.Match(hud.targetText.text, @"^FPS: 50\.00\nHeap\(cur/alloc\): (\d+) / (\d+) KB\nApp\(cur/peak\): (\d+) / (\d+) KB\n" +
			@"SceneCache\(used/max\): 0 / 6\nVideoCache\(er/rd/us/mx\): 1 / 0 / 1 / 5$");
		Assert.True(m.Success, hud.targetText.text);
		// The current heap must be a positive size, not just digits.
		Assert.True(long.Parse(m.Groups[1].Value) > 0);

		PressM();
		// Two frames after the second tap, both the background and the text are hidden.
		Run(0.04f, 0.02f);
		Assert.False(hud.bg.activeSelf);
		Assert.False(hud.targetText.gameObject.activeSelf);
	}

	[Fact]
	public void DebugRedirectorSendsTheLogToTheSaveFolderWhileEnabled() {
		DebugRedirector redirector = new GameObject("Debug").AddComponent<DebugRedirector>();
		Debug.Log("while redirected");
		redirector.enabled = false;
		Debug.Log("after the redirect");
		// The search covers the whole config home, so the test needs no path to the save folder;
		// exactly one log.txt must exist, and it must hold only the line logged while the
		// redirector was enabled.
		string[] logs = Directory.GetFiles(ConfigHome, "log.txt", SearchOption.AllDirectories);
		Assert.Single(logs);
		Assert.Equal("while redirected" + Environment.NewLine, File.ReadAllText(logs[0]));
	}

	[Fact]
	public void GLRectsOutlinesItsTwoRectsInOrthoSpace() {
		StandInDriver.SetScreen(1000, 500, false);
		GameObject go = new GameObject("Camera");
		go.AddComponent<Camera>();
		go.AddComponent<GLRects>().mat = new Material("Shader \"Lines\" { }");
		Run(0.02f, 0.02f);

		// Each rect gets one batch; the second is checked whole, the first by one vertex only.
		Assert.Equal(2, StandInDriver.GLBatches.Count);
		StandInDriver.GLBatch second = StandInDriver.GLBatches[1];
		Assert.Equal(GL.LINES, second.mode);
		Assert.Equal("ortho", second.matrix);
		// Each edge is its own line pair, running from (0.1, 0.2) to the right, then up, left and
		// back down, so every corner appears twice.
		Assert.Equal(new Vector3[] {
			new Vector3(0.1f, 0.2f, 0f), new Vector3(0.22f, 0.2f, 0f), new Vector3(0.22f, 0.2f, 0f), new Vector3(0.22f, 0.64f, 0f),
			new Vector3(0.22f, 0.64f, 0f), new Vector3(0.1f, 0.64f, 0f), new Vector3(0.1f, 0.64f, 0f), new Vector3(0.1f, 0.2f, 0f) }, second.vertices);
		Assert.All(second.colors, c => Assert.Equal(Color.red, c));
		Assert.Equal(new Vector3(0.3f, 0.04f, 0f), StandInDriver.GLBatches[0].vertices[3]);
	}

	[Fact]
	public void TextFieldReplacesTheTextMeshAndTakesTyping() {
		GameObject cam = new GameObject("InterfaceCamera");
		cam.AddComponent<Camera>();
		cam.AddComponent<InterfaceCamera>();
		// Ten units back on z, so the TextMesh at the origin lies in front of the interface
		// camera.
		cam.transform.position = new Vector3(0f, 0f, -10f);
		GameObject name = new GameObject("PlayerName");
		TextMesh mesh = name.AddComponent<TextMesh>();
		name.AddComponent<BoxCollider>();
		GameObject go = new GameObject("NameField");
		go.AddComponent<OnGuiDummy>();
		OnGUITextForTextMesh field = go.AddComponent<OnGUITextForTextMesh>();
		field.targetText = mesh;
		field.text = "Player";
		Run(0.02f, 0.02f);
		// After the first frame the field has hidden the TextMesh's object and stands in its
		// place.
		Assert.False(name.activeSelf);

		// The first OnGUI focused the field and selected all, so typing replaces the text.
		StandInDriver.TypeText("Anna");
		Run(0.02f, 0.02f);
		Assert.Equal("Anna", field.text);

		// With the focus gone, a click on the text focuses the field again.
		Run(0.02f, 0.02f);
		// Clears the keyboard focus, as if the field had lost it.
		GUIUtility.keyboardControl = 0;
		// The click aims at the centre of the hidden TextMesh's collider, projected onto the
		// screen by the interface camera.
		Host.Click(InterfaceCamera.Instance.Cam.WorldToScreenPoint(mesh.collider.bounds.center));
		StandInDriver.TypeText("Bo");
		Run(0.02f, 0.02f);
		Assert.Equal("Bo", field.text);
		Assert.Empty(Exceptions);
	}
}
