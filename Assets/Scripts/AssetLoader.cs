using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Loads scene prefabs from Resources and keeps the loaded scenes in a cache, most recently used on
/// top. Loads are queued: the next one starts only after the loaded scene has finished its Init
/// and called UnrefLoadQueue. Beyond GameConfig.cachedScenesLimit, the scenes lowest in the cache
/// that are not running are destroyed.
/// </summary>
public class AssetLoader {
    public static AssetLoader Instance = null;

    List<GameScene> cache = new List<GameScene>();
    Queue<Action> loadQueue = new Queue<Action>();
    int loadsPending = 0;

    public AssetLoader() {
        Instance = this;
    }

    public int SceneCount {
        get { return cache.Count; }
    }

    /// <summary>
    /// Called by GameScene.Init. A scene replaces a cached instance of the same scene.
    /// </summary>
    public void AddToCache(GameScene scene, bool preload, bool isCloseup) {
        cache.RemoveAll(s => s == null || s.Equals(scene));
        cache.Add(scene);

        for (int i = 0; i < cache.Count && cache.Count > GameConfig.Instance.cachedScenesLimit; ) {
            if (cache[i] != scene && !cache[i].isRunning) {
                UnityEngine.Object.Destroy(cache[i].gameObject);
                cache.RemoveAt(i);
            } else {
                ++i;
            }
        }
    }

    /// <summary>
    /// The cached instance of the scene, which moves to the top, or null.
    /// </summary>
    public GameScene GetCachedScene(HogScene target) {
        cache.RemoveAll(s => s == null);
        GameScene found = cache.Find(s => s.chapter == target.chapter && s.scene == target.scene && s.suffix == target.suffix);
        if (found != null) {
            cache.Remove(found);
            cache.Add(found);
        }
        return found;
    }

    public void PushSceneOnTop(string sceneName) {
        GetCachedScene(HogScene.Parse(sceneName));
    }

    /// <summary>
    /// Destroys every cached scene that is not running.
    /// </summary>
    public void PurgeCache() {
        cache.RemoveAll(s => s == null);
        foreach (GameScene scene in cache.ToArray()) {
            if (!scene.isRunning) {
                UnityEngine.Object.Destroy(scene.gameObject);
                cache.Remove(scene);
            }
        }
    }

    /// <summary>
    /// Queues the load of the scene's prefab (GameDataGlobals.GetPrefabResourceName of "CC_SS_XX");
    /// the instance is hidden and initialised, which activates it unless preload is set.
    /// </summary>
    public void LoadScene(HogScene target, bool preload, bool isCloseup) {
        loadQueue.Enqueue(delegate {
            ++loadsPending;
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(GameDataGlobals.GetPrefabResourceName(target.ToString())));
            GameScene scene = go.GetComponent<GameScene>();
            scene.DeactivateOnLoad();
            scene.Init(preload, isCloseup);
        });
        ProcessLoadQueue();
    }

    /// <summary>
    /// Called when a loaded object has finished its Init; an unref with no load pending is ignored.
    /// </summary>
    public void UnrefLoadQueue() {
        if (loadsPending > 0) --loadsPending;
        ProcessLoadQueue();
    }

    void ProcessLoadQueue() {
        while (loadsPending == 0 && loadQueue.Count > 0) {
            loadQueue.Dequeue()();
        }
    }
}
