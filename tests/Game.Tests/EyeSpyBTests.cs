/*
 * Each test builds one puzzle in code through EyeSpyScenes.Puzzle and adds its base, pieces and
 * props; Start then seals the scene, boots to chapter 1 and opens the closeup. Moves are screen
 * drags and clicks on objects that GameObject.Find looks up by name, so names must not repeat
 * within a scene. After a move, Reenter leaves and rebuilds the closeup, so the checks that follow
 * see only what the unit kept. Finish collects the listed leftovers and waits for the game to
 * close the closeup with the unit solved.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The second half of the eye-spy puzzles (Injun, Keys, Knight, Plate, Skull) played in their
/// closeup from chapter 1's first scene, as EyeSpyTests plays the first: a refused drop, leaving and
/// re-entering mid-puzzle (and after the solve), and the finish moving the unit on.
/// </summary>
public class EyeSpyBTests : EyeSpyWorld {
	static Vector3 At(string name) {
		return GameObject.Find(name).transform.position;
	}

	static void Reenter() {
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
	}

	/// <summary> A drop the rule refuses: the piece goes home, the scene locked while it does. </summary>
	static void Refused(string piece, string on) {
		Vector3 home = At(piece);
		EyeSpyScenes.Drag(piece, 0f, on);
		// The lock lasts from the release until the piece is back; 0.4 s of frames is enough for
		// that return to finish.
		Assert.True(Locked);
		Run(0.4f);
		Assert.False(Locked);
		// Vector3 == is approximate, within about 1e-5, so a return that ends a hair away still
		// counts as home.
		Assert.True(home == At(piece), piece + " not home");
		Assert.True(EyeSpyScenes.Shown(piece));
	}

	/// <summary> n loose pieces (name0 ..) on the row under the base at x, each placed as name0_in .. on it. </summary>
	static T[] Pieces<T>(GameObject go, string name, int n, float x, Func<Transform, Transform, T> item) {
		// For n = 3 at x = 0 the loose pieces lie at -0.15, 0 and 0.15 on y = -0.2 and their
		// placed copies at -0.05, 0.05 and 0.15 on y = 0.1; for n = 2 at x = 0.3 the loose pair
		// lies at 0.15 and 0.45, the placed pair at 0.25 and 0.35.
		return Enumerable.Range(0, n).Select(i => item(EyeSpyScenes.Prop(go, name + i, x - 0.15f + 0.3f * i / (n - 1), -0.2f),
			Prefabs.Plane(go, name + i + "_in", x - 0.05f + 0.1f * i, 0.1f).transform)).ToArray();
	}

	static void Placed(string piece) {
		Assert.False(EyeSpyScenes.Shown(piece));
		Assert.True(EyeSpyScenes.Shown(piece + "_in"));
	}

	static void Solved(string prize, params string[] gone) {
		Assert.True(EyeSpyScenes.Shown(prize));
		Assert.Equal(Interface.ISpyObjectState.Reachable, Get<EyeSpyCollectableItem>(prize).state);
		foreach(string name in gone)
			Assert.False(EyeSpyScenes.Shown(name), name + " still shown");
	}

	[Fact]
	public void InjunPiecesGoOnTheTotemInOrder() {
		EyeSpyInjun p = EyeSpyScenes.Puzzle<EyeSpyInjun>("injun", 3);
		p.puzzleBase = EyeSpyScenes.Prop(p.gameObject, "totem", 0f, 0.1f, 0.5f, 0.2f);
		p.puzzleItems = Pieces(p.gameObject, "part", 3, 0f, (a, b) => new InjunItem { itemToFind = a, foundItem = b });
		Start(p);
		// Dropping part1 first is refused, while part0 is taken, and the re-entry then shows that
		// the unit kept the placement.
		Refused("part1", "totem");
		EyeSpyScenes.Drag("part0", 0f, "totem");
		Placed("part0");
		Reenter();
		Placed("part0");
		EyeSpyScenes.Drag("part1", 0f, "totem");
		EyeSpyScenes.Drag("part2", 0f, "totem");
		Solved("prize", "totem", "part0_in");
		// item0 is collected before leaving; after the rebuild it stays gone and the puzzle stays
		// solved.
		Click("item0");
		Run(1.2f);
		Reenter();
		Solved("prize", "totem", "item0");
		Finish("injun", "prize", "item1", "item2");
	}

	[Fact]
	public void KeysTwoAssembliesGiveTheCharmAndThePrize() {
		EyeSpyKeys p = EyeSpyScenes.Puzzle<EyeSpyKeys>("keys", 3);
		GameObject go = p.gameObject;
		p.puzzleBase = EyeSpyScenes.Prop(go, "bowl", 0.3f, 0.1f, 0.3f, 0.15f);
		p.puzzleItems = Pieces(go, "shard", 2, 0.3f, (a, b) => new KeyItem { itemToFind = a, foundItem = b });
		p.puzzle2Base = EyeSpyScenes.Prop(go, "ring", -0.3f, 0.1f, 0.3f, 0.15f);
		p.puzzle2Items = Pieces(go, "tooth", 2, -0.3f, (a, b) => new KeyItem { itemToFind = a, foundItem = b });
		p.puzzle2Object = EyeSpyScenes.Item(go, "charm", -0.3f, 0.35f, 5, Interface.ISpyObjectState.NotReachable);
		// The charm joins the regular objects, so clicking it collects it like the items.
		p.regularObjects = p.regularObjects.Concat(new[] { p.puzzle2Object }).ToArray();
		Start(p);
		// A shard dropped on the ring is refused: each base takes only its own pieces.
		Refused("shard0", "ring");
		EyeSpyScenes.Drag("tooth0", 0f, "ring");
		Reenter();
		Placed("tooth0");
		EyeSpyScenes.Drag("tooth1", 0f, "ring");
		// Solving the ring pair reveals the charm and hides the ring; the bowl pair, done
		// afterwards, reveals the prize.
		Solved("charm", "ring", "tooth0_in");
		Reenter();
		Solved("charm", "ring");
		EyeSpyScenes.Drag("shard0", 0f, "bowl");
		EyeSpyScenes.Drag("shard1", 0f, "bowl");
		Solved("prize", "bowl");
		foreach(string name in new[] { "prize", "item0", "item1", "item2" }) {
			Click(name);
			Run(1.2f);
		}
		// The charm last: the end waits until its hop to the find list is over.
		Click("charm");
		Assert.True(RunUntil(() => Unit("keys").CurrentState.name == "solved", 5f));
		// No find-list string animation may still be running once the unit has reached solved.
		Assert.Equal(0, Interface.Instance.GetActiveStringAnimations());
		Finish("keys");
	}

	[Fact]
	public void KnightIsPaintedInFiveColours() {
		EyeSpyKnight p = EyeSpyScenes.Puzzle<EyeSpyKnight>("knight", 3);
		GameObject go = p.gameObject;
		p.minigameBase = EyeSpyScenes.Prop(go, "knight", 0f, 0.1f, 0.25f, 0.3f);
		Transform[] coats = new Transform[5];
		p.mingamePaints = new KnightPaint[5];
		for(int i = 0; i < 5; i++) {
			// KnightColor values 1 to 5 go to coats 0 to 4, which are assigned below to the red,
			// blue, pink, green and yellow slots.
			KnightColor c = (KnightColor)(i + 1);
			coats[i] = Prefabs.Plane(go, "coat_" + c, 0f, 0.1f).transform;
			// The pots sit at x -0.5, -0.35, 0.2, 0.35 and 0.5: the extra 0.4 after the second pot
			// clears the knight, which is 0.25 wide at x = 0.
			p.mingamePaints[i] = EyeSpyScenes.Prop(go, "pot_" + c, -0.5f + 0.15f * i + (i > 1 ? 0.4f : 0f), 0.2f).gameObject.AddComponent<KnightPaint>();
			p.mingamePaints[i].color = c;
		}
		p.minigameRed = coats[0];
		p.minigameBlue = coats[1];
		p.minigamePink = coats[2];
		p.minigameGreen = coats[3];
		p.minigameYellow = coats[4];
		p.tintRed = new Color32(255, 0, 0, 255);
		Transform brush = EyeSpyScenes.Prop(go, "brush", 0.4f, -0.2f, 0.05f, 0.1f);
		// Two materials, because the test later reads the brush's paint colour from the second
		// one.
		brush.renderer.sharedMaterials = new[] { new Material(Shader.Find("Diffuse")), new Material(Shader.Find("Diffuse")) };
		p.minigameBrush = brush.gameObject.AddComponent<BrushKnight>();
		p.minigameBrush.bushRenderer = brush.renderer;
		p.minigameBrush.painitngCollider = (BoxCollider)brush.collider;
		Start(p);
		// Dropping the brush on a found item is refused before any painting happens.
		Refused("brush", "item1");
		// The game keeps the drag going after the release, so the brush moves on to the red pot,
		// back to the knight and then to item1, as clicks.
		EyeSpyScenes.Drag("brush", 0f, "knight", "pot_Red", "knight", "item1");
		Run(0.4f);
		Reenter();
		Assert.True(EyeSpyScenes.Shown("coat_Green"));
		Assert.True(EyeSpyScenes.Shown("coat_Red"));
		Assert.False(EyeSpyScenes.Shown("coat_Blue"));
		// tintRed is pure red, so Color.red here is the red paint still on the brush after the
		// rebuild.
		Assert.Equal(Color.red, GameObject.Find("brush").renderer.materials[1].color);
		EyeSpyScenes.Drag("brush", 0f, "pot_Blue", "knight", "pot_Pink", "knight", "pot_Yellow", "knight");
		Solved("prize", "knight", "coat_Red", "brush");
		Run(0.4f);
		Finish("knight", "prize", "item0", "item1", "item2");
	}

	[Fact]
	public void PlatePiecesGoOnTheDish() {
		EyeSpyPlate p = EyeSpyScenes.Puzzle<EyeSpyPlate>("plate", 3);
		p.puzzleBase = EyeSpyScenes.Prop(p.gameObject, "dish", 0f, 0.1f, 0.5f, 0.2f);
		p.puzzleItems = Pieces(p.gameObject, "chip", 3, 0f, (a, b) => new PlateItem { itemToFind = a, foundItem = b });
		Start(p);
		// A chip dropped on a found item is refused.
		Refused("chip1", "item2");
		EyeSpyScenes.Drag("chip1", 0f, "dish");
		// item0 is collected mid-puzzle, and the re-entry must keep both that and the placed
		// chip1.
		Click("item0");
		Run(1.2f);
		Reenter();
		Placed("chip1");
		Assert.False(EyeSpyScenes.Shown("item0"));
		EyeSpyScenes.Drag("chip0", 0f, "dish");
		EyeSpyScenes.Drag("chip2", 0f, "dish");
		Solved("prize", "dish", "chip1_in");
		Reenter();
		Solved("prize", "dish", "item0");
		Finish("plate", "prize", "item1", "item2");
	}

	static string Lit() {
		// Six characters, 1 for each lit diamond, with diamond0 first.
		return string.Concat(Enumerable.Range(0, 6).Select(i => Get<SkullDiamond>("diamond" + i).Activated ? "1" : "0"));
	}

	static void Press(params int[] buttons) {
		foreach(int b in buttons) {
			Click("button" + b);
			// A wait of 0.35 s per press outlasts the 0.3 s push clip on each button.
			Run(0.35f);
		}
	}

	[Fact]
	public void SkullTakesItsButtonsThenTheCode() {
		EyeSpySkull p = EyeSpyScenes.Puzzle<EyeSpySkull>("skull", 3);
		GameObject go = p.gameObject;
		p.skullDiamonds = new SkullDiamond[6];
		for(int i = 0; i < 6; i++) {
			p.skullDiamonds[i] = Prefabs.Plane(go, "diamond" + i, -0.25f + 0.1f * i, 0.2f).gameObject.AddComponent<SkullDiamond>();
			p.skullDiamonds[i].activeEffect = EyeSpyScenes.Anim(p.skullDiamonds[i].gameObject, "05_04_01_DiamondFadeIn", "05_04_01_DiamondFadeOut");
		}
		Transform[] buttons = new Transform[3];
		for(int i = 0; i < 3; i++) {
			// button1 to button3 stand at x -0.2, 0 and 0.2, so zone2 and zone3 sit where buttons
			// 2 and 3 stand.
			buttons[i] = EyeSpyScenes.Prop(go, "button" + (i + 1), -0.2f + 0.2f * i, 0f, 0.1f, 0.1f);
			EyeSpyScenes.Anim(buttons[i].gameObject, "push");
		}
		p.minigameButton1 = buttons[0];
		p.minigameButton2 = buttons[1];
		p.minigameButton3 = buttons[2];
		p.minigameButton2DropZone = EyeSpyScenes.Prop(go, "zone2", 0f, 0f, 0.1f, 0.1f);
		p.minigameButton3DropZone = EyeSpyScenes.Prop(go, "zone3", 0.2f, 0f, 0.1f, 0.1f);
		p.minigameButton2ToFind = EyeSpyScenes.Prop(go, "loose2", 0.2f, -0.25f);
		p.minigameButton3ToFind = EyeSpyScenes.Prop(go, "loose3", 0.4f, -0.25f);
		p.puzzleSolvedAnimation = EyeSpyScenes.Anim(go, "05_04_01_CapOpen");
		Start(p);
		// button2 stays hidden until its loose piece is dropped on zone2.
		Assert.False(EyeSpyScenes.Shown("button2"));
		Refused("loose2", "zone3");
		EyeSpyScenes.Drag("loose2", 0f, "zone2");
		Assert.True(EyeSpyScenes.Shown("button2"));
		// Lighting all six diamonds with this sequence locks the scene for up to 1.1 s; after the
		// rebuild the diamonds are dark again, while the placed button2 is kept.
		Press(1, 2, 1, 2, 1, 2);
		Assert.Equal("111111", Lit());
		Assert.True(Locked);
		Run(1.1f);
		Assert.False(Locked);
		Reenter();
		Assert.Equal("000000", Lit());
		Assert.True(EyeSpyScenes.Shown("button2"));
		Assert.False(EyeSpyScenes.Shown("loose2"));
		EyeSpyScenes.Drag("loose3", 0f, "zone3");
		// With button3 now in place as well, this sequence solves the skull.
		Press(2, 1, 1, 2, 3, 1);
		Solved("prize");
		// After another 0.6 s the diamonds are hidden; their fade clips run 0.3 s.
		Run(0.6f);
		Assert.False(EyeSpyScenes.Shown("diamond0"));
		Finish("skull", "prize", "item0", "item1", "item2");
	}
}
