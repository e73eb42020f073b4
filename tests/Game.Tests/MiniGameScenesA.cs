using System.Collections.Generic;
using System.Linq;
using System.Text;
using CodeStage.Tools.Unity;
using UnityEngine;

/// <summary>
/// Closeups of 01_01_00 holding one mini-game each (AngelsGame, BlocksGame, ColorCirclesGame,
/// ColorationGame, ColorsRowsGame, DiscGame): the game under its GameScene (ColorsRows off the origin), with a
/// MiniGame_Visualizer on its unit, whose states are missing, playable (the skip armed) and solved.
/// Parts are boxes with a placeholder renderer; where parts repeat they are built from tables.
/// </summary>
public static class MiniGameScenesA {
	public const string Angels = "01_01_01", Blocks = "01_01_02", ColorCircles = "01_01_03",
		Coloration = "01_01_04", ColorsRows = "01_01_05", Discs = "01_01_06";

	/// <summary> The games' units, each in its closeup's scene, loaded as the game loads a chapter. </summary>
	public static void LoadUnits() {
		StringBuilder xml = new StringBuilder();
		string[] units = { "angels", "blocks", "colorcircles", "coloration", "colorsrows", "discs" };
		for(int i = 0; i < units.Length; i++)
			xml.Append("<scene name=\"01_01_0" + (i + 1) + "\"><unit name=\"" + units[i] + "\" default_state=\"playable\">"
				+ "<state type=\"regular\" name=\"missing\"/><state type=\"regular\" name=\"playable\"/>"
				+ "<state type=\"regular\" name=\"solved\"/></unit></scene>");
		World.LoadUnits(xml.ToString());
	}

	/// <summary> A part: a w x h box with a placeholder renderer. </summary>
	public static Transform Part(GameObject parent, string name, float x, float y, float w, float h = 0f, float z = 0f) {
		GameObject go = Prefabs.Child(parent, name, x, y, z);
		go.AddComponent<MeshRenderer>();
		Prefabs.Box(go, w, h > 0f ? h : w);
		return go.transform;
	}

	/// <summary> A closeup scene with the game object T at (x, y) under it, for the unit. </summary>
	static T Game<T>(string scene, string unit, float x = 0f, float y = 0f) where T : MiniGameBase {
		GameScene gs = Prefabs.Scene(scene);
		gs.containsMinigame = true;
		T game = Prefabs.Add<T>(gs.gameObject, typeof(T).Name, x, y);
		game.unitName = unit;
		return game;
	}

	/// <summary> The visualizer of the game's unit, then the scene sealed. </summary>
	static GameScene Seal(MiniGameBase game) {
		World.Visualize(game, 3, 1);
		return Prefabs.Seal(game.Master);
	}

	/// <summary>
	/// Seven angels in a row, 0.1 apart, and a Replay button: angels 0-2 and 4-6 of two colours,
	/// angel 3 neutral (hidden, not clickable) in the middle. The row as built is the solved one.
	/// </summary>
	public static GameScene BuildAngels() {
		AngelsGame game = Game<AngelsGame>(Angels, "angels");
		game.items = new AngelsGameItem[7];
		for(int i = 0; i < 7; i++) {
			game.items[i] = new AngelsGameItem();
			game.items[i].itemTransform = i == 3 ? Prefabs.Plane(game.gameObject, "Angel3").transform : Part(game.gameObject, "Angel" + i, -0.3f + 0.1f * i, 0f, 0.08f);
			game.items[i].color = (AngelsGameColor)(i < 3 ? 1 : i > 3 ? 2 : 0);
		}
		Part(game.gameObject, "Replay", 0f, -0.3f, 0.1f);
		return Seal(game);
	}

	/// <summary> The cells of each block (x, y pairs, its pivot first), its name, its cell in the solved field (all in 0.12 steps), its start. </summary>
	static readonly int[][] blockCells = {
		new[] { 0, 0, 0, -1 }, new[] { 0, 0, 0, -1, 1, -1 }, new[] { 0, 0, 0, 1 }, new[] { 0, 0 }, new[] { 0, 0 } };
	public static readonly string[] BlockNames = { "Blue", "Red", "Violet", "Yellow", "Green" };
	public static readonly Vector2[] BlockSolved = { new Vector2(0, 0), new Vector2(-1, -1), new Vector2(1, -2), new Vector2(-1, 0), new Vector2(1, 0) };
	static readonly Vector2[] blockStart = { new Vector2(-0.5f, 0.1f), new Vector2(-0.45f, -0.2f), new Vector2(0.45f, -0.2f), new Vector2(-0.5f, 0.3f), new Vector2(0.45f, 0.3f) };

	/// <summary>
	/// A 3 x 3 field of 0.12 cells (world x -0.18..0.18, y -0.3..0.06; on layer 12, so clicks pass
	/// through it) and five blocks beside it at scale 0.75 that fill it as BlockSolved places them.
	/// Block cells are 0.1 deep, so a dragged block (z 0.01) still overlaps one at z 0.
	/// The game sits where BlocksGame's solved local positions fall on the grid.
	/// </summary>
	public static GameScene BuildBlocks() {
		Vector3 origin = new Vector3(0.04403947f, -0.09078977f, 0f);
		BlocksGame game = Game<BlocksGame>(Blocks, "blocks", origin.x, origin.y);
		GameObject field = Prefabs.Child(game.gameObject, "Field", -origin.x, -0.12f - origin.y);
		Prefabs.Box(field, 0.36f, 0.36f).size = new Vector3(0.36f, 0.36f, 0.2f);
		field.layer = 12;
		game.gameField = field.transform;
		List<BoxCollider> all = new List<BoxCollider>();
		Block[] blocks = new Block[5];
		for(int b = 0; b < 5; b++) {
			List<BoxCollider> cols = new List<BoxCollider>();
			for(int c = 0; c < blockCells[b].Length; c += 2) {
				GameObject parent = c == 0 ? game.gameObject : cols[0].gameObject;
				Vector2 at = c == 0 ? blockStart[b] - (Vector2)origin : new Vector2(blockCells[b][c], blockCells[b][c + 1]) * 0.12f;
				cols.Add((BoxCollider)Part(parent, BlockNames[b] + (c > 0 ? "" + c / 2 : ""), at.x, at.y, 0.1f).collider);
				cols[c / 2].size = new Vector3(0.1f, 0.1f, 0.1f);
			}
			cols[0].transform.localScale = new Vector3(0.75f, 0.75f, 1f);
			blocks[b] = cols[0].gameObject.AddComponent<Block>();
			blocks[b].colliders = cols.ToArray();
			all.AddRange(cols);
		}
		game.blockBlue = blocks[0];
		game.blockRed = blocks[1];
		game.blockViolet = blocks[2];
		game.blockYellow = blocks[3];
		game.blockGreen = blocks[4];
		game.allBlocksColliders = all.ToArray();
		return Seal(game);
	}

	/// <summary> Grid cells of the nine circles, 0.314 apart: coloured ones (colours 1-5) at the corners and centre, white ones between. </summary>
	static readonly int[] circleCells = { -1, 1, 1, 1, 0, 0, -1, -1, 1, -1, 0, 1, 1, 0, -1, 0, 0, -1 };

	/// <summary>
	/// Nine circles: each coloured one holds four diamonds of its colour, one in each slot
	/// (0.157 toward +x, +y, -x, -y); each white one holds a white diamond in its outer slot.
	/// Neighbours are the circles one cell away toward +x, +y, -x, -y.
	/// </summary>
	public static GameScene BuildColorCircles() {
		ColorCirclesGame game = Game<ColorCirclesGame>(ColorCircles, "colorcircles");
		game.circles = new ColorCircle[9];
		for(int i = 0; i < 9; i++) {
			int gx = circleCells[2 * i], gy = circleCells[2 * i + 1];
			ColorCircle c = game.circles[i] = new ColorCircle();
			c.transform = Part(game.gameObject, "Circle" + i, gx * 0.314f, gy * 0.314f, 0.2f);
			c.color = (ColorCirclesGameColor)(i < 5 ? i + 1 : 0);
			for(int s = 0; s < 4; s++) {
				if(Holds(i, s))
					Prefabs.Child(c.transform.gameObject, "Diamond" + i + s, (s == 0 ? 1 : s == 2 ? -1 : 0) * 0.157f, (s == 1 ? 1 : s == 3 ? -1 : 0) * 0.157f, -0.01f);
			}
		}
		for(int i = 0; i < 9; i++) {
			for(int j = 0; j < 9; j++) {
				int dx = circleCells[2 * j] - circleCells[2 * i], dy = circleCells[2 * j + 1] - circleCells[2 * i + 1];
				Transform t = game.circles[j].transform;
				if(dx == 1 && dy == 0) game.circles[i].neighbor0 = t;
				if(dx == 0 && dy == 1) game.circles[i].neighbor1 = t;
				if(dx == -1 && dy == 0) game.circles[i].neighbor2 = t;
				if(dx == 0 && dy == -1) game.circles[i].neighbor3 = t;
			}
		}
		return Seal(game);
	}

	/// <summary> Whether circle i holds a diamond in slot s as built: a coloured one in each, a white one in its outer slot. </summary>
	static bool Holds(int i, int s) {
		return i < 5 || s == (circleCells[2 * i] == 1 ? 0 : circleCells[2 * i + 1] == 1 ? 1 : circleCells[2 * i] == -1 ? 2 : 3);
	}

	/// <summary> The save of the circles as built (every diamond on its own circle), in the game's save format. </summary>
	public static string ColorCirclesSolvedSave() {
		StringBuilder circle = new StringBuilder(), slot = new StringBuilder();
		for(int i = 0; i < 9; i++) {
			for(int s = 0; s < 4; s++) {
				if(Holds(i, s)) {
					circle.Append(circle.Length > 0 ? "," : "").Append(i);
					slot.Append(slot.Length > 0 ? "," : "").Append(s);
				}
			}
		}
		return "{rotations=[" + string.Join(",", Enumerable.Repeat("{w=1}", 9)) + "];diamondsPlacementCircle=[" + circle
			+ "];diamondsPlacementIndex=[" + slot + "]}";
	}

	/// <summary> Crystals of the five colours in a row below (crystal 0 is the missing detail), three targets above, nearer the camera. </summary>
	public static GameScene BuildColoration() {
		ColorationGame game = Game<ColorationGame>(Coloration, "coloration");
		game.crystalsContainer = Prefabs.Child(game.gameObject, "Crystals").transform;
		game.paintContainer = Prefabs.Child(game.gameObject, "Targets").transform;
		game.crystals = new ColorationCrystal[5];
		for(int i = 0; i < 5; i++) {
			ColorationColor color = (ColorationColor)(i + 1);
			game.crystals[i] = Part(game.crystalsContainer.gameObject, "Crystal" + color, -0.4f + 0.2f * i, -0.3f, 0.08f).gameObject.AddComponent<ColorationCrystal>();
			game.crystals[i].color = color;
		}
		game.paintTargets = new ColorationTarget[3];
		for(int i = 0; i < 3; i++)
			game.paintTargets[i] = Part(game.paintContainer.gameObject, "Target" + i, -0.25f + 0.25f * i, 0.2f, 0.15f, 0f, -0.05f).gameObject.AddComponent<ColorationTarget>();
		return Seal(game);
	}

	/// <summary> Twelve items on a 4 x 3 grid, 0.2 apart: colour by row, type by column; the game at (0.1, 0.05). </summary>
	public static GameScene BuildColorsRows() {
		ColorsRowsGame game = Game<ColorsRowsGame>(ColorsRows, "colorsrows", 0.1f, 0.05f);
		game.items = new ColorsRowsGameItem[12];
		for(int i = 0; i < 12; i++) {
			game.items[i] = new ColorsRowsGameItem();
			game.items[i].itemTransform = Part(game.gameObject, "Item" + i, -0.3f + 0.2f * (i % 4), 0.2f - 0.2f * (i / 4), 0.12f);
			game.items[i].color = (ColorsRowsGameColors)(i / 4);
			game.items[i].type = (ColorsRowsGameTypes)(i % 4);
		}
		return Seal(game);
	}

	/// <summary> Four concentric square discs (disc2 to disc5) of half sizes 0.45, 0.3, 0.2, 0.12, the smaller nearer the camera. </summary>
	public static GameScene BuildDiscs() {
		float[] sizes = { 0.45f, 0.3f, 0.2f, 0.12f };
		DiscGame game = Game<DiscGame>(Discs, "discs");
		MonoBehaviourAugmented[] discs = new MonoBehaviourAugmented[4];
		for(int i = 0; i < 4; i++)
			discs[i] = Part(game.gameObject, "Disc" + (i + 2), 0f, 0f, 2f * sizes[i], 0f, -0.01f * i).gameObject.AddComponent<MonoBehaviourAugmented>();
		game.disc2 = discs[0];
		game.disc3 = discs[1];
		game.disc4 = discs[2];
		game.disc5 = discs[3];
		return Seal(game);
	}
}
