/*
 * Plays each eye-spy puzzle type (box, brooch, butterfly tiles, chest disks, fish, drag pairs),
 * plus the find list and the skip button, in a closeup built by EyeSpyScenes. Each test builds the
 * puzzle's props, hands it to Start, then plays it with Click, Drag and Run, where Run advances
 * game time so animations can end. Most tests leave with Leave and come back with OpenCloseup
 * partway through to check that progress survives. Finish is then given the unit name, the prize
 * and the items not found in that test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The eye-spy puzzles played in their closeup (EyeSpyScenes) from chapter 1's first scene: clicks
/// and drags through the stand-in's mouse, InputHelper and the game's raycasts; each leaves and
/// re-enters mid-puzzle, and the finish moves the unit on and closes the closeup.
/// </summary>
public class EyeSpyTests : EyeSpyWorld {
	/// <summary>
	/// Clicks the objects named prefix plus each number, in the order given; for the box and brooch
	/// that order is the answer the puzzle checks.
	/// </summary>
	static void Clicks(string prefix, params int[] which) {
		foreach(int i in which)
			Click(prefix + i);
	}

	/// <summary>
	/// Builds a box puzzle with four crystals spaced 0.2 apart at x = -0.3, -0.1, 0.1 and 0.3, each
	/// with a glow fade-in and fade-out, plus the animation that plays on the solved box.
	/// </summary>
	static EyeSpyBox Box(int n) {
		EyeSpyBox p = EyeSpyScenes.Puzzle<EyeSpyBox>("box", n);
		p.boxCrystalls = new BoxCrystall[4];
		for(int i = 0; i < 4; i++) {
			Transform c = EyeSpyScenes.Prop(p.gameObject, "crystal" + i, -0.3f + 0.2f * i, 0f);
			p.boxCrystalls[i] = c.gameObject.AddComponent<BoxCrystall>();
			p.boxCrystalls[i].glowEffect = EyeSpyScenes.Anim(c.gameObject, "02_05_03_GlowFadeIn", "02_05_03_GlowFadeOut");
		}
		p.puzzleSolvedAnimation = EyeSpyScenes.Anim(p.gameObject, "02_05_03_CapOpen");
		return p;
	}

	[Fact]
	public void BoxOpensOnTheCrystalsInOrder() {
		Start(Box(3));
		Click("item0");
		Run(1.2f);
		// Crystal 3 comes before 2, so the answer is wrong: input locks and, after the 1.1 s wait,
		// crystal 0 is no longer activated, so the next attempt starts from the first crystal.
		Clicks("crystal", 0, 1, 3, 2);
		Assert.True(Locked);
		Run(1.1f);
		Assert.False(Locked);
		Assert.False(Get<BoxCrystall>("crystal0").Activated);
		// Leaving and re-entering keeps item0 found, and a full correct order still solves the box
		// afterwards.
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		Assert.False(EyeSpyScenes.Shown("item0"));
		Clicks("crystal", 0, 1, 2, 3);
		Run(0.6f);
		Assert.True(EyeSpyScenes.Shown("prize"));
		// Solving shows the prize and hides the crystals after 0.6 s.
		Assert.False(EyeSpyScenes.Shown("crystal0"));
		// item0 was found above, so only item1 and item2 are passed here, unlike the next test.
		Finish("box", "prize", "item1", "item2");
	}

	/// <summary> Solved and left before the prize is taken: back in, the prize can be taken and the crystals stay gone. </summary>
	[Fact]
	public void BoxSolvedAndLeftComesBackSolved() {
		Start(Box(3));
		Clicks("crystal", 0, 1, 2, 3);
		Run(0.6f);
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		Assert.False(EyeSpyScenes.Shown("crystal0"));
		// Back in the closeup the prize is Reachable, so it can still be taken after leaving
		// mid-animation.
		Assert.Equal(Interface.ISpyObjectState.Reachable, Get<EyeSpyCollectableItem>("prize").state);
		Finish("box", "prize", "item0", "item1", "item2");
	}

	[Fact]
	public void LeavingByAClickOutsideClosesTheFindList() {
		Start(Box(3));
		EyeSpyScenes.Leave();
		// Leaving an unsolved closeup empties the find list and takes the interface out of the
		// ISpy state.
		Assert.Empty(EyeSpyScenes.FindList());
		Assert.NotEqual(Interface.State.ISpy, Interface.Instance.curState);
	}

	[Fact]
	public void BroochOpensOnTheSymbolsInOrder() {
		EyeSpyBrooch p = EyeSpyScenes.Puzzle<EyeSpyBrooch>("brooch", 3);
		p.broochSymbols = new BroochSymbol[7];
		for(int i = 0; i < 7; i++) {
			// Seven symbols spaced 0.15 apart, from x = -0.45 to 0.45.
			Transform s = EyeSpyScenes.Prop(p.gameObject, "symbol" + i, -0.45f + 0.15f * i, 0f);
			p.broochSymbols[i] = s.gameObject.AddComponent<BroochSymbol>();
			p.broochSymbols[i].glowEffect = EyeSpyScenes.Anim(s.gameObject, "04_07_01_fadeIn", "04_07_01_fadeOut");
		}
		p.broochHider = Prefabs.Plane(p.gameObject, "hider", 0f, 0.2f).transform;
		Start(p);
		Click("item0");
		Run(1.2f);
		// Symbols 6 and 5 are swapped, which locks input. The full 0 to 6 order below hides the
		// hider plane and shows the prize.
		Clicks("symbol", 0, 1, 2, 3, 4, 6, 5);
		Assert.True(Locked);
		Run(1.1f);
		Assert.False(Get<BroochSymbol>("symbol0").Activated);
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		Assert.False(EyeSpyScenes.Shown("item0"));
		Clicks("symbol", 0, 1, 2, 3, 4, 5, 6);
		Run(0.6f);
		Assert.False(EyeSpyScenes.Shown("hider"));
		Assert.True(EyeSpyScenes.Shown("prize"));
		// A second leave and re-entry after solving keeps the symbols hidden.
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		Assert.False(EyeSpyScenes.Shown("symbol0"));
		Finish("brooch", "prize", "item1", "item2");
	}

	/// <summary>
	/// Slot adjacency on a 3 by 2 grid, where slot i sits in column i % 3 and row i / 3. For
	/// example, slot 4 (middle, bottom row) touches 1 above it and 3 and 5 beside it.
	/// </summary>
	static readonly int[][] Neighbours = { new[] { 1, 3 }, new[] { 0, 2, 4 }, new[] { 1, 5 }, new[] { 0, 4 }, new[] { 1, 3, 5 }, new[] { 2, 4 } };

	static Vector3 Slot(int i) {
		// For example, slot 4 is column 1, row 1: x = X - 0.2 + 0.2 = X, y = 0.15 - 0.25 = -0.1.
		return new Vector3(EyeSpyScenes.X - 0.2f + 0.2f * (i % 3), 0.15f - 0.25f * (i / 3), 0f);
	}

	/// <summary> Tile number in each slot, read off where the tiles stand (slot i is where tile i was built). </summary>
	static string Layout() {
		// Uses Unity's Vector3 ==, which compares with a small tolerance. First throws if a slot
		// has no tile standing exactly on it. Each tile number is one digit, so the layout is a
		// six-character string such as "012345".
		return string.Concat(Enumerable.Range(0, 6).Select(s => Enumerable.Range(0, 6).First(k => GameObject.Find("tile" + k).transform.position == Slot(s))));
	}

	/// <summary> The neighbour swaps (slot pairs) from the layout to the solved one, 4 2 5 3 1 0, breadth first. </summary>
	static List<int[]> Swaps(string from) {
		// prev maps each layout reached to the layout it came from and the two slots swapped; the
		// start maps to null, which ends the walk back. If the start is already solved, the loop
		// never runs and the list is empty.
		Dictionary<string, Tuple<string, int, int>> prev = new Dictionary<string, Tuple<string, int, int>> { { from, null } };
		Queue<string> queue = new Queue<string>(new[] { from });
		while(!prev.ContainsKey("425310")) {
			string s = queue.Dequeue();
			for(int a = 0; a < 6; a++) {
				// Swapping (a, b) and (b, a) gives the same layout; the second is skipped because
				// it is already in prev.
				foreach(int b in Neighbours[a]) {
					char[] c = s.ToCharArray();
					c[a] = s[b];
					c[b] = s[a];
					string n = new string(c);
					if(!prev.ContainsKey(n)) {
						prev[n] = Tuple.Create(s, a, b);
						queue.Enqueue(n);
					}
				}
			}
		}
		List<int[]> swaps = new List<int[]>();
		// Walks back from the solved layout through the parents and inserts each swap at the
		// front, so the list runs from the start. Breadth-first search makes the list as short as
		// possible.
		for(string s = "425310"; prev[s] != null; s = prev[s].Item1)
			swaps.Insert(0, new[] { prev[s].Item2, prev[s].Item3 });
		return swaps;
	}

	static void Swap(int a, int b) {
		// The tile in slot a is clicked first, then the tile in slot b. The layout is read again
		// for the second click.
		Click("tile" + Layout()[a]);
		Click("tile" + Layout()[b]);
	}

	[Fact]
	public void ButterflyTilesSwapWithNeighboursIntoThePicture() {
		EyeSpyButterfly p = EyeSpyScenes.Puzzle<EyeSpyButterfly>("butterfly", 3);
		p.puzzleItems = new EyeSpyButterflyItem[6];
		for(int i = 0; i < 6; i++)
			p.puzzleItems[i] = EyeSpyScenes.Prop(p.gameObject, "tile" + i, Slot(i).x - EyeSpyScenes.X, Slot(i).y, 0.15f, 0.2f).gameObject.AddComponent<EyeSpyButterflyItem>();
		Start(p);
		// The layout is read after Start rather than assumed to be "012345".
		string start = Layout();
		// Slots 0 and 5 are not neighbours, so nothing moves. The first tile stays enlarged to 1.3
		// and is clicked once more before the planned swaps.
		Swap(0, 5);
		Assert.Equal(start, Layout());
		Assert.Equal(1.3f, GameObject.Find("tile" + start[0]).transform.localScale.x);
		Click("tile" + start[0]);
		List<int[]> swaps = Swaps(start);
		Swap(swaps[0][0], swaps[0][1]);
		Click("item0");
		Run(1.2f);
		string mid = Layout();
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		// The one swap made before leaving is still in place after re-entry; the remaining swaps
		// then solve the puzzle, hiding the tiles and showing the prize.
		Assert.Equal(mid, Layout());
		Assert.False(EyeSpyScenes.Shown("item0"));
		foreach(int[] s in swaps.Skip(1))
			Swap(s[0], s[1]);
		Assert.False(EyeSpyScenes.Shown("tile0"));
		Assert.True(EyeSpyScenes.Shown("prize"));
		Finish("butterfly", "prize", "item1", "item2");
	}

	[Fact]
	public void ChestDisksTurnToTheCode() {
		EyeSpyChest p = EyeSpyScenes.Puzzle<EyeSpyChest>("chest", 3);
		Transform[] disks = new Transform[3];
		for(int i = 0; i < 3; i++) {
			// Three disks at x = -0.25, 0 and 0.25, all turned to 60 degrees.
			disks[i] = EyeSpyScenes.Prop(p.gameObject, "disk" + i, -0.25f + 0.25f * i, 0f, 0.2f, 0.2f);
			disks[i].rotation = Quaternion.Euler(0f, 0f, 60f);
		}
		p.puzzleDisk1 = disks[0];
		p.puzzleDisk2 = disks[1];
		p.puzzleDisk3 = disks[2];
		p.puzzleSolvedAnimation = EyeSpyScenes.Anim(p.gameObject, "OpenBox");
		Start(p);
		Func<int, float> z = i => GameObject.Find("disk" + i).transform.eulerAngles.z;
		float z0 = z(0);
		// A second click while the disk is still turning is ignored, so after 0.4 s the disk has
		// moved only one 72-degree step (60 becomes 132), checked to two decimal places.
		Click("disk0");
		Click("disk0");
		Run(0.4f);
		Assert.Equal((z0 + 72f) % 360f, z(0), 2);
		float[] turned = { z(0), z(1), z(2) };
		Click("item0");
		Run(1.2f);
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		Assert.Equal(turned, new[] { z(0), z(1), z(2) });
		Assert.False(EyeSpyScenes.Shown("item0"));
		// The target angles lie 72 degrees apart on the same steps as the 60-degree start, so each
		// can be reached by whole clicks.
		int[] code = { 276, 204, 132 };
		for(int i = 0; i < 3; i++) {
			// Clicks needed to reach the target, going forward only. For example, a disk at 132
			// with a target of 276 gives (276 - 132 + 360) % 360 = 144, and 144 / 72 = 2 clicks.
			// Each click waits 0.4 s for the turn to end.
			for(int n = Mathf.RoundToInt((code[i] - z(i) + 360f) % 360f / 72f); n > 0; n--) {
				Click("disk" + i);
				Run(0.4f);
			}
		}
		Assert.True(EyeSpyScenes.Shown("prize"));
		EyeSpyScenes.Leave();
		bool replayed = false;
		// The check passed to OpenCloseup ORs into replayed, so one frame with the puzzle
		// animation playing is enough to fail the assert: the opened chest must not animate again
		// on re-entry.
		OpenCloseup(EyeSpyScenes.Closeup, () => replayed |= GameObject.Find("puzzle") != null && Get<Animation>("puzzle").isPlaying);
		Assert.False(replayed);
		Finish("chest", "prize", "item1", "item2");
	}

	[Fact]
	public void FishPiecesDragOntoTheTank() {
		EyeSpyFish p = EyeSpyScenes.Puzzle<EyeSpyFish>("fish", 3);
		// A tank at the top and three pieces below it at x = -0.4, 0 and 0.4, each paired with a
		// placed copy on the tank at -0.15, 0 and 0.15 that starts separate from the piece.
		p.puzzleBase = EyeSpyScenes.Prop(p.gameObject, "tank", 0f, 0.1f, 0.5f, 0.2f);
		p.puzzleItems = new FishItem[3];
		for(int i = 0; i < 3; i++) {
			p.puzzleItems[i] = new FishItem();
			p.puzzleItems[i].itemToFind = EyeSpyScenes.Prop(p.gameObject, "fish" + i, -0.4f + 0.4f * i, -0.2f);
			p.puzzleItems[i].foundItem = Prefabs.Plane(p.gameObject, "fish" + i + "_in", -0.15f + 0.15f * i, 0.1f).transform;
		}
		Start(p);
		Vector3 home = GameObject.Find("fish0").transform.position;
		// Dropping a piece on an item instead of the tank locks input for 0.4 s and sends the
		// piece back to where it started.
		EyeSpyScenes.Drag("fish0", 0f, "item2");
		Assert.True(Locked);
		Run(0.4f);
		Assert.False(Locked);
		Assert.True(home == GameObject.Find("fish0").transform.position);
		// A drop on the tank hides the piece and shows its placed copy. The placed copy stays
		// shown after re-entry, and placing all three hides the tank and shows the prize.
		EyeSpyScenes.Drag("fish0", -0.2f, "tank");
		Assert.False(EyeSpyScenes.Shown("fish0"));
		Assert.True(EyeSpyScenes.Shown("fish0_in"));
		EyeSpyScenes.Leave();
		OpenCloseup(EyeSpyScenes.Closeup);
		Assert.True(EyeSpyScenes.Shown("fish0_in"));
		EyeSpyScenes.Drag("fish1", 0f, "tank");
		EyeSpyScenes.Drag("fish2", 0.2f, "tank");
		Assert.False(EyeSpyScenes.Shown("tank"));
		Assert.True(EyeSpyScenes.Shown("prize"));
		Finish("fish", "prize", "item0", "item1", "item2");
	}

	[Fact]
	public void FindListShowsFourAtATimeAndRefillsFromTheQueue() {
		Start(Box(4));
		List<string> list = EyeSpyScenes.FindList();
		// Sorting makes the check independent of display order. Under ordinal comparison the empty
		// entry comes first and the "4" comes before the capitalised texts.
		Assert.Equal(new[] { "", "4", "A lamp.", "An old iron key.", "The door is locked." }, list.OrderBy(s => s, StringComparer.Ordinal));
		Click("item3");
		Assert.True(EyeSpyScenes.Shown("item3"));
		Click("item0");
		Run(1.2f);
		Assert.False(EyeSpyScenes.Shown("item0"));
		list = EyeSpyScenes.FindList();
		// Finding item0 replaces its text with the next one waiting and lowers the count from 4 to
		// 3.
		Assert.Contains("It will not open without a key.", list);
		Assert.DoesNotContain("An old iron key.", list);
		Assert.Contains("3", list);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void PairsMatchWhenDroppedOnTheirPartner() {
		EyeSpyBox p = Box(3);
		GameObject go = p.gameObject;
		// The gem is an extra item added to the puzzle's regular objects. It starts hidden, and
		// the third pair reveals it.
		Transform gem = EyeSpyScenes.Item(go, "gem", 0.5f, 0.2f, 5);
		p.regularObjects = p.regularObjects.Concat(new[] { gem }).ToArray();
		Transform bolt = EyeSpyScenes.Prop(go, "bolt", -0.5f, 0.2f), chest = EyeSpyScenes.Prop(go, "chest", 0.1f, 0.2f, 0.3f, 0.1f);
		Transform rope = EyeSpyScenes.Prop(go, "rope", -0.5f, -0.2f), hook = EyeSpyScenes.Prop(go, "hook", -0.15f, -0.2f);
		Transform hung = EyeSpyScenes.Prop(go, "hung", 0f, 0f), beam = EyeSpyScenes.Prop(go, "beam", 0.3f, -0.2f);
		p.pairs = new[] {
			EyeSpyScenes.Pair(bolt, chest, new Transform[0], new[] { bolt, chest }),
			EyeSpyScenes.Pair(rope, hook, new Transform[0], new[] { hook }, hung),
			EyeSpyScenes.Pair(hung, beam, new[] { gem }, new[] { hung, beam }),
		};
		Start(p);
		Assert.False(EyeSpyScenes.Shown("gem"));
		Assert.False(EyeSpyScenes.Shown("hung"));
		Vector3 home = GameObject.Find("bolt").transform.position;
		// A wrong drop locks input for about 0.7 s here, longer than for the fish, and sends the
		// bolt back to where it started.
		EyeSpyScenes.Drag("bolt", 0f, "item2");
		Assert.True(Locked);
		Run(0.7f);
		Assert.False(Locked);
		Assert.True(home == GameObject.Find("bolt").transform.position);
		EyeSpyScenes.Drag("bolt", -0.1f, "chest");
		Assert.False(EyeSpyScenes.Shown("bolt"));
		Assert.False(EyeSpyScenes.Shown("chest"));
		// One drag over the hook and then onto the beam completes the second pair and then the
		// third. It leaves rope, hung and beam hidden and shows the gem listed in the third pair's
		// first array as Reachable.
		EyeSpyScenes.Drag("rope", 0f, "hook", "beam");
		Assert.False(EyeSpyScenes.Shown("rope"));
		Assert.False(EyeSpyScenes.Shown("hung"));
		Assert.False(EyeSpyScenes.Shown("beam"));
		Assert.True(EyeSpyScenes.Shown("gem"));
		Assert.Equal(Interface.ISpyObjectState.Reachable, Get<EyeSpyCollectableItem>("gem").state);
		Clicks("crystal", 0, 1, 2, 3);
		Run(0.6f);
		Finish("box", "prize", "item0", "item1", "item2", "gem");
	}

	[Fact]
	public void SkipHidesWhatIsLeftAndEndsOnce() {
		// The three names passed to Start are the unit's state names. The crystals are solved and
		// item0 is found before skipping, and the wait covers the skip's charge time plus 1 s.
		Start(Box(3), "unsolved", "solved", "opened");
		Clicks("crystal", 0, 1, 2, 3);
		Click("item0");
		Run(GameConfig.Instance.iSpySkipChargeTime + 1f);
		Click("SkipButton");
		Assert.Empty(EyeSpyScenes.FindList());
		Run(1.2f);
		Assert.False(EyeSpyScenes.Shown("prize"));
		Assert.False(EyeSpyScenes.Shown("item2"));
		// Skipping empties the find list, hides the prize and the items left, and returns to scene
		// 01_01_00 within 10 s. The unit ends in solved, not opened, and no exception is raised.
		Assert.True(RunUntil(() => Arrived("01_01_00"), 10f), "the closeup stayed: " + Scene);
		Assert.Equal("solved", Unit("box").CurrentState.name);
		Assert.Empty(Exceptions);
	}
}
