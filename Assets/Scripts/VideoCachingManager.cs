/*
 * Keeps up to cacheSize video objects alive, ticks each one every frame, and exposes two lock
 * nodes that the video objects hold while loading and initializing. cachedObjects maps ids to
 * objects, and cacheQueue orders the same ids. DoCache evicts from the front of the queue and
 * appends, while GetObject moves a reused id to the front. A single instance survives scene loads,
 * and later copies destroy themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class VideoCachingManager : MonoBehaviour {

	public static VideoCachingManager Instance = null;
	
	void Awake () {
		if (Instance != null) {
			DestroyImmediate(this.gameObject);
			return;
		}
		
		Instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	public int cacheSize = 5;

	public	HLMNodeBase			videoLoadingLock = null;
	public	HLMNodeBase			videoInitLock = null;
	private	bool				deinitComplete;
	
	private	Dictionary<string, VideoObject>		cachedObjects = new Dictionary<string, VideoObject>();
	private	List<string>						cacheQueue = new List<string>();

	public void Deinit() {
		if (deinitComplete) {
			return;
		}
		deinitComplete = true;

		for (int i = 0; i < cacheQueue.Count; ++i) {
			if (cachedObjects[cacheQueue[i]].Status < VideoObject.ObjectStatus.Dump) {
				cachedObjects[cacheQueue[i]].Destroy();
			}
		}
	}

	void OnDestroy () {
		Deinit ();
		if(Instance == this) {
			Instance = null;
		}
	}
	
	void Destroy (string videoID) {
		VideoObject vo = cachedObjects[videoID];
		vo.Destroy();
		cacheQueue.Remove(videoID);
		cachedObjects.Remove(videoID);
	}

	VideoObject Create (string videoID) {
		VideoObject vo = null;
		vo = new TheoraPluginVideoObject(videoID);
		// Both paths return the new object, including one whose constructor set Error.
		if (vo != null && vo.Status < VideoObject.ObjectStatus.Dump) return vo;
		
		return vo;
	}
	
	public void DoCache (string videoID) {
		if (cachedObjects.ContainsKey(videoID)) {
			if (cachedObjects[videoID].Status >= VideoObject.ObjectStatus.Playing) { // existing object error, remove and recreate
				Destroy(videoID);
			} else { // cool
				// A usable entry is only moved to the back of the queue, away from eviction.
				cacheQueue.Remove(videoID);
				cacheQueue.Add(videoID);
				return;
			}	
		}
		
		// With cacheSize 5 and queue [a,b,c,d,e], caching f evicts a and leaves [b,c,d,e,f].
		while (cacheQueue.Count >= cacheSize) {
			Destroy(cacheQueue[0]);
		}
		cachedObjects.Add(videoID, Create(videoID));
		cacheQueue.Add(videoID);
	}
	
	public VideoObject GetObject (string videoID) {
		VideoObject vo = null;
		if (cachedObjects.ContainsKey(videoID) && cachedObjects[videoID].Status <= VideoObject.ObjectStatus.Ready) {
			// exists and not ready, so we're relying on it
			vo = cachedObjects[videoID];
			cacheQueue.Remove(videoID);
			// The front slot is the first one DoCache evicts.
			cacheQueue.Insert(0, videoID);
		} else { // doesnt exist, caching and getting
			// For an existing entry past Ready, DoCache recreates it when its status is Playing or
			// later.
			DoCache(videoID);
			vo = cachedObjects[videoID];
		}
		
		return vo;
	}

	void Update () {
		float deltaTime = PerformanceManager.Instance.DeltaTime;
		// These Tick calls drive each video object's loading and playback state.
		foreach (var videoItem in cachedObjects) {
			videoItem.Value.Tick(deltaTime);
		}
	}

	public int UsedCacheSize {
		get {
			return cacheQueue.Count;
		}
	}

	public int ActiveCacheSize {
		get {
			int res = 0;
			for (int i = 0; i < cacheQueue.Count; ++i) {
				if (cachedObjects[cacheQueue[i]].Status < VideoObject.ObjectStatus.Dump) {
					++res;
				}
			}
			return res;
		}
	}

	public int ErrorObjectsCount {
		get {
			int res = 0;
			for (int i = 0 ; i < cacheQueue.Count ; ++i) {
				if (cachedObjects[cacheQueue[i]].Status == VideoObject.ObjectStatus.Error) ++res;
			}
			return res;
		}
	}
}
