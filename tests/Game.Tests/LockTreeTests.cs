/*
 * Builds a root HLMNode whose HLMPort child targets GameScene, and a scene holding a GameScene
 * node, then checks that locking the scene node shows through the port up to the root and that
 * releasing both the counter and the object lock clears it.
 */
using UnityEngine;
using Xunit;

public class LockTreeTests : World {
	[Fact]
	public void SceneLockBlocksThroughThePortAndReleases() {
		GameObject root = new GameObject("Root");
		root.AddComponent<HLMNode>();
		GameObject portObj = new GameObject("port");
		// Unity runs Awake only when the object becomes active, so the port's object is kept
		// inactive until targetID has been set.
		portObj.SetActive(false);
		portObj.transform.parent = root.transform;
		portObj.AddComponent<HLMPort>().targetID = "GameScene";
		portObj.SetActive(true);

		GameObject scene = new GameObject("01_01_00");
		GameObject lockObj = new GameObject("GameScene");
		lockObj.transform.parent = scene.transform;
		HLMNode sceneLock = lockObj.AddComponent<HLMNode>();

		// The lowercase id still resolves to a node.
		HLMNodeBase found = HLMNodeBase.FindNode("gamescene");
		Assert.False(found.IsLocked);
		sceneLock.IncrLockCounter();
		sceneLock.LockObject(this);
		Assert.True(found.IsLocked);
		Assert.True(HLMNodeBase.rootNode.IsLocked);
		// Lowering the counter alone leaves the node locked while the object lock is held; both
		// must be released before the root reads unlocked.
		sceneLock.DecrLockCounter();
		Assert.True(found.IsLocked);
		sceneLock.UnlockObject(this);
		Assert.False(HLMNodeBase.rootNode.IsLocked);

		// A detached scene leaves the port reading locked until the next one attaches.
		HLMPort.Detach(sceneLock);
		Assert.True(found.IsLocked);
	}
}
