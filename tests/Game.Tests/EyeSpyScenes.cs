using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Eye-spy test scenes: the closeup 01_01_01 (apart at x = X, its camera with it) holding a puzzle T
/// under its GameScene, started by a MiniGame_Visualizer of the puzzle's unit (state 0 arms the
/// skip). The regular objects "item0".. (find-list names 1_1, 1_2 ..) wait on the bottom row and
/// the puzzle object "prize" (NotReachable, first in regularObjects) above. Build the puzzle's own
/// props with Prop/Anim and its pairs with Pair, then Seal. Load puts the unit into the logic
/// through the game's chapter parser; Leave closes the closeup back to 01_01_00.
/// </summary>
public static class EyeSpyScenes {
	public const string Closeup = "01_01_01";
	public const float X = 50f;

	/// <summary> The puzzle with n regular objects and the prize; its props are built by the caller. </summary>
	public static T Puzzle<T>(string unit, int n) where T : EyeSpyBase {
		GameScene gs = Prefabs.Scene(Closeup);
		gs.transform.position = new Vector3(X, 0f, 0f);
		gs.cameraPos = new Vector3(X, 0f, -10f);
		gs.isCloseup = true;
		gs.containsMinigame = true;
		T p = Prefabs.Add<T>(gs.gameObject, "puzzle");
		p.unitName = unit;
		World.Visualize(p, 3, 0);
		List<Transform> regular = new List<Transform>();
		regular.Add(Item(p.gameObject, "prize", 0f, 0.35f, 0, Interface.ISpyObjectState.NotReachable));
		for(int i = 0; i < n; i++)
			regular.Add(Item(p.gameObject, "item" + i, -0.6f + 0.13f * i, -0.4f, i + 1));
		p.puzzleObject = regular[0];
		p.regularObjects = regular.ToArray();
		p.pairs = new Pair[0];
		return p;
	}

	/// <summary> A found object: a prop with its name (string 1_id) and state on the find list. </summary>
	public static Transform Item(GameObject parent, string name, float x, float y, int id,
		Interface.ISpyObjectState state = Interface.ISpyObjectState.Reachable) {
		EyeSpyCollectableItem item = Prop(parent, name, x, y).gameObject.AddComponent<EyeSpyCollectableItem>();
		item.nameStringID = StringID.Create(1, id);
		item.state = state;
		return item.transform;
	}

	/// <summary> A pair: the primary dropped on the secondary shows and hides these objects and may be replaced. </summary>
	public static Pair Pair(Transform primary, Transform secondary, Transform[] show, Transform[] hide, Transform replace = null) {
		Pair pair = new Pair();
		pair.primaryObject = primary;
		pair.secondaryObject = secondary;
		pair.showObjects = show;
		pair.hideObjects = hide;
		pair.replacePrimaryWith = replace;
		return pair;
	}

	/// <summary> A placeholder with a renderer and a w x h collider. </summary>
	public static Transform Prop(GameObject parent, string name, float x, float y, float w = 0.08f, float h = 0.08f) {
		Transform t = Prefabs.Plane(parent, name, x, y).transform;
		Prefabs.Box(t.gameObject, w, h);
		return t;
	}

	/// <summary> An Animation on the object with clips of 0.3 s, the first its default. </summary>
	public static Animation Anim(GameObject go, params string[] clips) {
		Animation a = go.AddComponent<Animation>();
		foreach(string name in clips) {
			AnimationClip clip = new AnimationClip();
			StandInDriver.SetLength(clip, 0.3f);
			a.AddClip(clip, name);
			if(a.clip == null)
				a.clip = clip;
		}
		return a;
	}

	public static T Seal<T>(T p) where T : EyeSpyBase {
		Prefabs.Seal(p.transform.parent.GetComponent<GameScene>());
		return p;
	}

	/// <summary> The puzzle's unit in the closeup (states "unsolved", "solved" unless given), read by the game's chapter parser. </summary>
	public static void Load(string unit, params string[] states) {
		string xml = "<scene name=\"" + Closeup + "\"><unit name=\"" + unit + "\">";
		foreach(string s in states.Length > 0 ? states : new[] { "unsolved", "solved" })
			xml += "<state type=\"internal\" name=\"" + s + "\"/>";
		World.LoadUnits(xml + "</unit></scene>");
	}

	/// <summary>
	/// A click outside the closeup's frame, back to 01_01_00; the cached closeup is then dropped
	/// as the launcher drops it, so the next Enter builds it afresh and restores it from the unit.
	/// </summary>
	public static void Leave() {
		Host.Click(new Vector3(20f, 384f, 0f));
		Assert.True(World.RunUntil(() => World.Arrived("01_01_00"), 10f), "not back: " + World.Scene);
		AssetLoader.Instance.PurgeCache();
	}

	/// <summary>
	/// A drag from the object to the first target (dx world units right of a target's centre); a
	/// drag the game keeps going after the release follows on to each next target, clicked there.
	/// </summary>
	public static void Drag(string from, float dx, params string[] to) {
		Vector3 a;
		Assert.True(Host.ScreenPointOf(from, out a), "nothing to drag named " + from);
		for(int i = 0; i < to.Length; i++) {
			Vector3 b = CloseupCamera.Instance.Cam.WorldToScreenPoint(GameObject.Find(to[i]).collider.bounds.center + new Vector3(dx, 0f, 0f));
			if(i == 0)
				Host.Drag(a, b);
			else
				Host.Click(b);
		}
	}

	public static bool Shown(string name) {
		return GameObject.Find(name).renderer.enabled;
	}

	/// <summary> The lines of the interface's find list, the counter among them. </summary>
	public static List<string> FindList() {
		List<string> lines = new List<string>();
		foreach(TextMesh t in Interface.Instance.ispyPanelTr.GetComponentsInChildren<TextMesh>())
			lines.Add(t.text);
		return lines;
	}
}

/// <summary> An eye-spy test: the game to chapter 1 and into the puzzle's closeup, and its end. </summary>
public abstract class EyeSpyWorld : World {
	protected static bool Locked {
		get { return Interface.Instance.currentScene.gameSceneLock.IsLocked; }
	}

	protected static T Get<T>(string name) where T : Component {
		return GameObject.Find(name).GetComponent<T>();
	}

	/// <summary> The game to chapter 1, the puzzle's unit into the logic, and into the closeup. </summary>
	protected void Start(EyeSpyBase puzzle, params string[] states) {
		EyeSpyScenes.Seal(puzzle);
		Boot();
		PlayFirstRun();
		EyeSpyScenes.Load(puzzle.unitName, states);
		OpenCloseup(EyeSpyScenes.Closeup);
	}

	/// <summary> Collects what is left; the end moves the unit to "solved" and closes the closeup. </summary>
	protected void Finish(string unit, params string[] left) {
		foreach(string name in left) {
			Click(name);
			Run(1.2f);
			Assert.False(EyeSpyScenes.Shown(name), name + " not collected");
		}
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f), "the closeup stayed: " + Scene);
		Assert.Equal("solved", Unit(unit).CurrentState.name);
		Assert.Empty(Exceptions);
	}
}
