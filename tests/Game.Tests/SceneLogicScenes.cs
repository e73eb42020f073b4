using System.IO;
using UnityEngine;

/// <summary>
/// The scenes of the scene and logic tests, built like the Host's and added to chapter 1 with
/// their units: the hall 01_03_00 (a candle that fades in, a note hidden at first, a bell rung on
/// arrival, a box opened by a clip, a fire lit by a particle effect, the cabinet closeup portal,
/// the trapdoor to the attic, the way out, a painting, a clock, smoke, a backdrop and a shutter
/// that falls and then shows down, two delayed changes in a row), the
/// cabinet closeup 01_03_01 (a coin that closes it when taken, a lid to close it) and the attic
/// 01_04_00 (a lever that shows the hall's note, a ladder back).
/// </summary>
public static class SceneLogicScenes {
	public const string Units = @"
    <scene name=""01_03_00"">
      <unit name=""candle""><state type=""regular"" name=""out""/><state type=""regular"" name=""lit""/></unit>
      <unit name=""note""><state type=""regular"" name=""hidden""/><state type=""regular"" name=""shown""/></unit>
      <unit name=""bell""><state type=""internal"" name=""silent""/><state type=""internal"" name=""rung""/></unit>
      <unit name=""box""><state type=""regular"" name=""closed""/><state type=""regular"" name=""open""/></unit>
      <unit name=""fire""><state type=""regular"" name=""cold""/><state type=""regular"" name=""burning""/></unit>
      <unit name=""cabinet""><state type=""portal"" name=""01_03_01_closeup""/></unit>
      <unit name=""trapdoor""><state type=""portal"" name=""01_04_00""/></unit>
      <unit name=""shutter""><state type=""regular"" name=""up""/><state type=""regular"" name=""falling""><auto_next_state type=""chained""/></state><state type=""regular"" name=""down""/></unit>
    </scene>
    <scene name=""01_03_01"">
      <unit name=""coin""><state type=""regular"" name=""there""/><state type=""internal"" name=""taken""/></unit>
    </scene>
    <scene name=""01_04_00"">
      <unit name=""ladder""><state type=""portal"" name=""01_03_00""/></unit>
    </scene>";

	/// <summary> Into a copy of StreamingAssets: chapter 1 with the test units added, and the given files (path, text). </summary>
	public static void AddTo(string folder, params string[] files) {
		string chapter = Path.Combine(folder, "Xml", "chapter1");
		File.WriteAllText(chapter, File.ReadAllText(chapter).Replace("</units_collection>", Units + "</units_collection>"));
		for(int i = 0; i < files.Length; i += 2) {
			string to = Path.Combine(folder, files[i]);
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.WriteAllText(to, files[i + 1]);
		}
	}

	static ShowHide_Visualizer.StateChangeDef Def(ShowHide_Visualizer.OpType op, Collider col = null, bool instant = false, float delay = 0f) {
		ShowHide_Visualizer.StateChangeDef d = Prefabs.Show(col);
		d.operation = op;
		d.instantState = instant;
		d.delay = delay;
		return d;
	}

	/// <summary> A hotspot with its art (a renderer with a material) and a collider the scene enables. </summary>
	static GameObject Spot(GameObject parent, string name, float x, float y, out BoxCollider box) {
		GameObject go = Prefabs.Child(parent, name, x, y);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
		box = Prefabs.Box(go, 0.08f, 0.08f, false);
		return go;
	}

	static Animation Clip(GameObject go, string name, float length) {
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		StandInDriver.SetLength(clip, length);
		Animation anim = go.AddComponent<Animation>();
		anim.AddClip(clip, name);
		return anim;
	}

	public static void Register() {
		BoxCollider box;
		GameScene gs = Prefabs.Scene("01_03_00");
		gs.prevScene = 1;
		GameObject go = gs.gameObject;

		GameObject candle = Spot(go, "candle", -0.5f, 0.3f, out box);
		ShowHide_Visualizer cv = Prefabs.ShowHide(candle, "candle", Def(ShowHide_Visualizer.OpType.Hide, box), Def(ShowHide_Visualizer.OpType.SmoothShow, box));
		cv.usingFades = true;
		cv.fadeTargets = new[] { new ShowHide_Visualizer.OpacityProp { renderer = candle.renderer } };

		GameObject note = Prefabs.Child(go, "note", -0.3f, 0.3f);
		GameObject noteText = Prefabs.Plane(note, "note_text").gameObject;
		Prefabs.ShowHide(note, "note", Def(ShowHide_Visualizer.OpType.Noop, null, true), Def(ShowHide_Visualizer.OpType.Show, null, true, 1f)).objects = new[] { noteText };
		note.AddComponent<ObjHide_InitialStateHandler>();

		Unit_Activator bell = Prefabs.Add<Unit_Activator>(go, "bell");
		bell.unitName = "bell";
		bell.fromStateName = "silent";

		GameObject chest = Spot(go, "box", -0.1f, 0.3f, out box);
		SimpleAnimation_Visualizer sa = chest.AddComponent<SimpleAnimation_Visualizer>();
		sa.unitName = "box";
		sa.stateChangeMap = new FromStateMapElement[0];
		sa.handledStates = new[] { new SimpleAnimation_Visualizer.StateChangeDef { fromStates = new[] { 0 }, toStates = new[] { 1 },
			fromStateCollider = box, animation = Clip(chest, "box_open", 1f), animationName = "box_open", toStateTime = 1f } };

		GameObject fire = Spot(go, "fire", 0.1f, 0.3f, out box);
		Particle_Visualizer pv = fire.AddComponent<Particle_Visualizer>();
		pv.unitName = "fire";
		pv.stateChangeMap = new FromStateMapElement[0];
		pv.handledStates = new[] { new Particle_Visualizer.StateChangeDef { fromStates = new[] { 0 }, toStates = new[] { 1 },
			fromStateCollider = box, particleSystem = Prefabs.Add<ParticleSystem>(fire, "flames"), particleTime = 0.8f } };

		Portal_Visualizer cabinet = Prefabs.Portal(go, "cabinet", 0.3f, 0.3f, 0.1f, 0.1f, Prefabs.To("01_03_01"));
		cabinet.defByStateNum[0].operation = Portal_Visualizer.OpType.Closeup;
		cabinet.defByStateNum[0].closeupParams = new CloseupParams();
		Prefabs.ShowHide(Prefabs.Child(go, "coin_shadow", 0.3f, 0.15f), "coin", Def(ShowHide_Visualizer.OpType.Show), Def(ShowHide_Visualizer.OpType.Hide, null, true, 1f));
		Prefabs.Portal(go, "trapdoor", 0.3f, -0.1f, 0.1f, 0.1f, Prefabs.To("01_04_00"));

		Spot(go, "way_out", 0.5f, -0.1f, out box).AddComponent<OnClick_GoBack>().col = box;
		OnClick_InfoBar painting = Spot(go, "painting", 0.5f, 0.3f, out box).AddComponent<OnClick_InfoBar>();
		painting.col = box;
		painting.stringID = StringID.Create(1, 2);
		GameObject clock = Spot(go, "clock", -0.5f, 0f, out box);
		OnClick_Animator tick = clock.AddComponent<OnClick_Animator>();
		tick.col = box;
		tick.anim = Clip(clock, "tick", 0.6f);
		tick.animName = "tick";
		GameObject smoke = Spot(go, "smoke", 0f, 0f, out box);
		Smoke_Animator sm = smoke.AddComponent<Smoke_Animator>();
		sm.speed = new Vector2(0.1f, 0f);
		sm.textureName = "_MainTex";
		Prefabs.Add<Aspect_Compensator>(go, "backdrop", 0f, 0f, 2f);
		GameObject shutter = Spot(go, "shutter", -0.3f, -0.2f, out box);
		Prefabs.ShowHide(shutter, "shutter", Def(ShowHide_Visualizer.OpType.Show, box), Def(ShowHide_Visualizer.OpType.Hide, null, false, 1f), Def(ShowHide_Visualizer.OpType.Show, null, false, 1f));
		Prefabs.Seal(gs);

		// The closeup lies apart at x = 10, where its camera looks.
		GameScene cu = Prefabs.Scene("01_03_01");
		cu.cameraPos = new Vector3(10f, 0f, -10f);
		GameObject coin = Spot(cu.gameObject, "coin", 10.1f, 0.1f, out box);
		Prefabs.ShowHide(coin, "coin", Def(ShowHide_Visualizer.OpType.Show, box), Def(ShowHide_Visualizer.OpType.Hide));
		coin.AddComponent<GoBack_Visualizer>().unitName = "coin";
		Spot(cu.gameObject, "lid", 9.9f, 0.1f, out box).AddComponent<OnClick_GoBack>().col = box;
		Prefabs.Seal(cu);

		GameScene attic = Prefabs.Scene("01_04_00");
		GameObject lever = Spot(attic.gameObject, "lever", 0f, 0f, out box);
		Prefabs.ShowHide(lever, "note", Def(ShowHide_Visualizer.OpType.Show, box), Def(ShowHide_Visualizer.OpType.Hide));
		Prefabs.Portal(attic.gameObject, "ladder", -0.3f, 0f, 0.1f, 0.1f, Prefabs.To("01_03_00"));
		Prefabs.Seal(attic);
	}
}
