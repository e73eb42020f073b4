/*
 * Gives scene components a lazily resolved owning GameScene, found on first Master access and
 * cached.
 */
using UnityEngine;

public abstract class GameSceneBaseComponent: MonoBehaviour {
    [HideInInspector] public GameScene master;

    public GameScene Master {
        get {
            if (master == null) master = HelperFuncs.FindParentGameScene(transform);
            return master;
        }
    }
};
