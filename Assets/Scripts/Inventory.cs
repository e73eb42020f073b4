using UnityEngine;

/// <summary>
/// The root of a chapter's inventory objects; Interface.LoadInventory takes its visualizers into the
/// panel and destroys it on unload.
/// </summary>
public class Inventory : MonoBehaviour
{
    public UnitVisualizer[] visualizers;
}
