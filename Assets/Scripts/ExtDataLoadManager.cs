using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the external data items that are alive and ticks those registered for it every frame.
/// </summary>
public class ExtDataLoadManager : MonoBehaviour
{
	public static ExtDataLoadManager Instance = null;

	private Dictionary<DataItem, bool> items = new Dictionary<DataItem, bool>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if(Instance == this) Instance = null;
	}

	public void RegisterItem(DataItem item, bool tick)
	{
		items[item] = tick;
	}

	public void DeregisterItem(DataItem item)
	{
		items.Remove(item);
	}

	void Update()
	{
		// A copy, since a tick may flush and deregister its item.
		foreach(var pair in new List<KeyValuePair<DataItem, bool>>(items))
		{
			if(pair.Value) pair.Key.Tick(Time.deltaTime);
		}
	}
}
