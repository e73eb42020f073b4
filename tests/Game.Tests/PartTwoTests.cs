/*
 * Drives a few effect scripts on bare objects built in code, stepping time with Run and checking
 * only public results: an object that destroys itself after a timeout, with or without detaching
 * its children first; a texture stepped across a sprite sheet; a sequencer that plays idle, then
 * walk, on a child and a global walk on itself; and a blend that lays a ghost clip over an idle.
 * Clip gives each AnimationClip only a name and a length, and the timing assertions count against
 * those lengths.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PartTwoTests : World {
	[Fact]
	public void TimedObjectDestructorDestroysItsObjectAfterTimeOut() {
		GameObject go = new GameObject("smoke");
		Transform child = new GameObject("spark").transform;
		child.parent = go.transform;
		go.AddComponent<TimedObjectDestructor>();
		// The two runs bracket the timeout without setting it: the object must survive 0.9 s and
		// be gone by 1.1 s. Unity's overloaded == makes a destroyed object compare equal to null,
		// and the child goes with its parent.
		Run(0.9f);
		Assert.True(go != null);
		Run(0.2f);
		Assert.True(go == null);
		Assert.True(child == null);
	}

	[Fact]
	public void TimedObjectDestructorDetachesChildrenWhenAsked() {
		GameObject go = new GameObject("smoke");
		// The object is kept inactive while the component is added, so Unity defers its Awake
		// until SetActive(true), after the 2 s timeout and the detach flag are set.
		go.SetActive(false);
		Transform child = new GameObject("spark").transform;
		child.parent = go.transform;
		TimedObjectDestructor tod = go.AddComponent<TimedObjectDestructor>();
		tod.timeOut = 2f;
		tod.detachChildren = true;
		go.SetActive(true);
		Run(1.9f);
		Assert.True(go != null);
		Run(0.2f);
		Assert.True(go == null);
		Assert.True(child != null && child.parent == null);
	}

	[Fact]
	public void AnimationSheetStepsTheTextureThroughTheSheet() {
		GameObject go = new GameObject("sheet");
		go.AddComponent<MeshRenderer>();
		go.AddComponent<temp_animation_sheet>();
		Run(0.3f);
		// 0.3 s at 16 fps is cell 4: first column of the second row from the top.
		Assert.Equal(new Vector2(0f, 0.5f), go.renderer.material.GetTextureOffset("_MainTex"));
		// A 0.25 scale makes each cell a quarter of the texture each way, so the sheet is 4 by 4
		// cells. The second row from the top then starts at v = 1 - 2 * 0.25 = 0.5.
		Assert.Equal(new Vector2(0.25f, 0.25f), go.renderer.material.GetTextureScale("_MainTex"));
	}

	static AnimationClip Clip(string name, float length) {
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		StandInDriver.SetLength(clip, length);
		return clip;
	}

	[Fact]
	public void AnimationSequencerQueuesIdleThenWalkAndPlaysTheGlobalWalkAfterIdle() {
		AnimationClip idle = Clip("idle", 1f), walk = Clip("walk", 1f);
		GameObject go = new GameObject("sequencer");
		Animation own = go.AddComponent<Animation>();
		GameObject character = new GameObject("character");
		character.transform.parent = go.transform;
		Animation body = character.AddComponent<Animation>();
		body.AddClip(idle, "idle");
		body.AddClip(walk, "walk");
		animationSequencer seq = go.AddComponent<animationSequencer>();
		seq.idle = idle;
		seq.walk = walk;
		seq.globalWalk = Clip("globalWalk", 2f);
		seq.localCharacter = character.transform;
		// The global walk comes from Main, which the stand-in runs after Start as UnityScript did.
		Run(0.5f);
		Assert.True(body.IsPlaying("idle"));
		Assert.False(body.IsPlaying("walk"));
		Assert.False(own.IsPlaying("globalWalk"));
		Run(0.7f);
		Assert.True(body.IsPlaying("walk"));
		Assert.True(own.IsPlaying("globalWalk"));
		Run(1f);
		Assert.True(body.IsPlaying("idle"));
		// The two clips and one queued walk: nothing piles up frame by frame.
		Assert.Equal(3, ((IList)typeof(Animation).GetField("states", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(body)).Count);
	}

	[Fact]
	public void AnimBlendMixesTheGhostOverTheIdleOnLayerTen() {
		GameObject go = new GameObject("governor");
		Animation anim = go.AddComponent<Animation>();
		anim.AddClip(Clip("governor_idle", 2f), "governor_idle");
		anim.AddClip(Clip("01_ghost_02_05", 1f), "01_ghost_02_05");
		GameObject head = new GameObject("head");
		head.transform.parent = go.transform;
		go.AddComponent<temp_anim_blend>().head = head.transform;
		Run(0.2f);
		Assert.True(anim.IsPlaying("governor_idle"));
		Assert.True(anim.IsPlaying("01_ghost_02_05"));
		Assert.Equal(10, anim["01_ghost_02_05"].layer);
		Assert.Equal(0.5f, anim["01_ghost_02_05"].weight);
	}
}
