using UnityEngine;

/// <summary>
/// What a prefab pool makes its objects from, and where it puts them.
/// </summary>
public class PrefabCollectorConfig
{
    public GameObject prefab;
    public Transform parent;

    public PrefabCollectorConfig(GameObject prefab, Transform parent)
    {
        this.prefab = prefab;
        this.parent = parent;
    }
}
