using UnityEngine;

/// <summary>
/// Closeup scenes of the mini-games in MiniGamesBTests, built with the Host's prefab builders: the
/// game on "Game" with its MiniGame_Visualizer (unit states missing, placed, solved; the skip armed
/// while placed), the objects its code looks up, click colliders on layer 0 (a closeup moves them
/// to 10) and frames on 12. Closeup camera: ortho, 1 unit high, at (0, 0, -10).
/// </summary>
public static class MiniGameScenesB {
	/// <summary> The game's unit, read as the game reads a chapter; it starts placed. </summary>
	public static void LoadUnit(string unit, string scene) {
		World.LoadUnits("<scene name=\"" + scene + "\"><unit name=\"" + unit + "\" default_state=\"placed\"><state type=\"regular\" name=\"missing\"/>"
			+ "<state type=\"regular\" name=\"placed\"/><state type=\"regular\" name=\"solved\"/></unit></scene>");
	}

	static T Game<T>(string scene, string unit) where T : MiniGameBase {
		GameScene gs = Prefabs.Scene(scene);
		gs.containsMinigame = true;
		T game = Prefabs.Add<T>(gs.gameObject, "Game");
		game.unitName = unit;
		World.Visualize(game, 3, 1);
		return game;
	}

	static void Seal(Component game) {
		Prefabs.Seal(game.GetComponentInParent<GameScene>());
	}

	static GameObject Piece(GameObject parent, string name, float x, float y, float w, float z = 0f) {
		GameObject go = Prefabs.Plane(parent, name, x, y, z).gameObject;
		go.AddComponent<BoxCollider>().size = new Vector3(w, w, 0.01f);
		return go;
	}

	static T Piece<T>(GameObject parent, string name, float x, float y, float w) where T : Component {
		return Piece(parent, name, x, y, w).AddComponent<T>();
	}

	/// <summary> A frame box on layer 12, deep enough to hold raised pieces. </summary>
	static BoxCollider Frame(GameObject parent, float x, float y, float w, float h) {
		GameObject go = Prefabs.Child(parent, "Frame", x, y);
		go.layer = 12;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(w, h, 0.6f);
		return box;
	}

	static Material Mat() {
		return new Material(Shader.Find("Unlit/Transparent"));
	}

	/// <summary> One disc (90° steps) whose blocker, 2 units in front, meets the lamp's ray at angle 0. </summary>
	public static void DiscoCircles(string scene) {
		DiscoCirclesGame g = Game<DiscoCirclesGame>(scene, "discocircles");
		g.stepAngleDegrees = 90;
		g.blueLightMaterial = Mat();
		g.redLightMaterial = Mat();
		g.discsContainer = Prefabs.Child(g.gameObject, "Discs").transform;
		GameObject disc = Piece<CodeStage.Tools.Unity.MonoBehaviourAugmented>(g.discsContainer.gameObject, "Disc", 0f, 0f, 0.4f).gameObject;
		Piece(disc, "Blocker", 0.15f, 0.26f, 0.05f, -2f);
		g.missingDetail = Prefabs.Plane(disc, "Detail", -0.1f, -0.1f).transform;
		g.lightsContainer = Prefabs.Child(g.gameObject, "Lights").transform;
		Prefabs.Plane(g.lightsContainer.gameObject, "Lamp", 0f, -0.3f).gameObject.AddComponent<CodeStage.Tools.Unity.MonoBehaviourAugmented>();
		Seal(g);
	}

	/// <summary> Gears 0-4 loose in a row, the driver 5 fixed, slots 0-4 in a row above. </summary>
	public static void Gears(string scene) {
		GearsGame g = Game<GearsGame>(scene, "gears");
		g.gears = new Gear[6];
		g.slots = new Slot[5];
		for(int i = 0; i < 6; i++) {
			Gear gear = g.gears[i] = Prefabs.Add<Gear>(g.gameObject, "Gear" + i, i < 5 ? -0.5f + 0.25f * i : 0.62f, i < 5 ? -0.25f : 0.4f);
			gear.gameObject.AddComponent<SphereCollider>().radius = 0.1f;
			gear.holeCollider = Prefabs.Child(gear.gameObject, "Hole" + i).AddComponent<SphereCollider>();
			gear.holeCollider.radius = 0.09f;
			gear.rotatingPart = Prefabs.Plane(gear.gameObject, "Part" + i).transform;
			if(i < 5) {
				g.slots[i] = Prefabs.Add<Slot>(g.gameObject, "Slot" + i, -0.5f + 0.25f * i, 0.2f);
				g.slots[i].gameObject.AddComponent<SphereCollider>().radius = 0.005f;
			}
		}
		Seal(g);
	}

	/// <summary> Four tiles in two columns of two (the game's 0.257 × 0.258 grid) in a field of five rows. </summary>
	public static void ImagePuzzle(string scene) {
		ImagePuzzleGame g = Game<ImagePuzzleGame>(scene, "imagepuzzle");
		g.puzzlePiecesContainer = Prefabs.Child(g.gameObject, "Pieces").transform;
		for(int i = 0; i < 4; i++)
			Piece<ImagePuzzleItem>(g.puzzlePiecesContainer.gameObject, "P" + i, 0.257f * (i / 2), -0.387f + 0.258f * (i % 2), 0.2f);
		g.gameFieldCollider = Frame(g.gameObject, 0.13f, 0.125f, 0.55f, 1.35f);
		Seal(g);
	}

	/// <summary> 30 tiles in a 6 × 5 grid under a group; tile 22 is the missing detail. </summary>
	public static void Maze(string scene) {
		MazeGame g = Game<MazeGame>(scene, "maze");
		GameObject group = Prefabs.Child(g.gameObject, "Tiles");
		g.cells = new CodeStage.Tools.Unity.MonoBehaviourAugmented[30];
		for(int i = 0; i < 30; i++)
			g.cells[i] = Piece<CodeStage.Tools.Unity.MonoBehaviourAugmented>(group, "Tile" + i, -0.375f + 0.15f * (i % 6), 0.3f - 0.15f * (i / 6), 0.14f);
		g.missingDetail = g.cells[22].transform;
		Seal(g);
	}

	/// <summary>
	/// Eight pieces authored on the centre at 45° steps (the solved picture), each with its collider
	/// 0.15 up its y axis; the centre turns by its knob, behind the attached pieces.
	/// </summary>
	public static void RotatingPuzzle(string scene) {
		RotatingPuzzleGame g = Game<RotatingPuzzleGame>(scene, "rotating");
		g.centerContainer = Prefabs.Child(g.gameObject, "Center").transform;
		Piece(g.centerContainer.gameObject, "Knob", 0f, 0f, 0.1f, 0.35f);
		g.detachedContainer = Prefabs.Child(g.gameObject, "Detached").transform;
		g.pieces = new Transform[8];
		for(int i = 0; i < 8; i++) {
			g.pieces[i] = Prefabs.Child(g.centerContainer.gameObject, "Piece" + i).transform;
			g.pieces[i].localRotation = Quaternion.Euler(0f, 0f, 45f * i);
			Piece(g.pieces[i].gameObject, "Piece" + i + "Hit", 0f, 0.15f, 0.08f);
		}
		Seal(g);
	}

	/// <summary>
	/// Seven knots (the skip's layout is the untangled web) with node 6 authored away, so that three
	/// strands cross, and a ninth strand whose second knot is unassigned; the spider is the missing detail.
	/// </summary>
	public static void SpiderWeb(string scene) {
		SpiderWebGame g = Game<SpiderWebGame>(scene, "spiderweb");
		g.container = Prefabs.Child(g.gameObject, "Web").transform;
		float[] xy = { -0.303f, -0.273f, -0.505f, -0.469f, -0.509f, 0.105f, 0.474f, -0.49f, 0.473f, 0.098f, -0.051f, -0.177f, -0.35f, 0.3f };
		g.nodes = new Transform[7];
		for(int i = 0; i < 7; i++)
			g.nodes[i] = Piece(g.container.gameObject, "N" + i, xy[2 * i], xy[2 * i + 1], 0.05f).transform;
		g.gameFieldCollider = Frame(g.gameObject, 0f, 0f, 1.3f, 1.12f);
		g.missingDetail = Prefabs.Plane(g.gameObject, "Spider", 0.5f, 0.4f).transform;
		g.linesManager = Prefabs.Add<SpiderWebGameLines>(g.gameObject, "Lines");
		g.linesManager.lineMaterial = Mat();
		g.linesManager.intersectedLineMaterial = Mat();
		int[] ends = { 1, 0, 0, 2, 2, 4, 0, 5, 5, 6, 6, 4, 6, 3, 1, 3 };
		g.linesManager.lines = new SpiderWebGameLine[9];
		for(int i = 0; i < 8; i++) {
			g.linesManager.lines[i] = new SpiderWebGameLine();
			g.linesManager.lines[i].point1 = g.nodes[ends[2 * i]];
			g.linesManager.lines[i].point2 = g.nodes[ends[2 * i + 1]];
		}
		g.linesManager.lines[8] = new SpiderWebGameLine();
		g.linesManager.lines[8].point1 = g.nodes[3];
		Seal(g);
	}
}
