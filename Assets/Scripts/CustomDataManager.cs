/*
 * Keeps an object of type T as serialized text in a named logical unit's extraSaveData.
 * InitNewData or LoadData set the held object, and CommitData writes it back. Given an owner
 * scene, the manager registers for its activation events and commits by itself when that scene is
 * deactivated offscreen.
 */
using System;
using System.Text;

public class CustomDataManager<T>: ISceneActivationEventsReceiver where T: class
{
	private LogicalUnit unit;
	private GameScene master;
	private T dataStorage;

	private CustomDataManager(string unitName, GameScene owner)
	{
		// The unit is looked up by its lower-cased name. If there is no processor or no such unit,
		// unit stays null, reads return null and writes are dropped.
		unitName = unitName.ToLower();
		if(LogicalUnitProcessor.Instance != null && LogicalUnitProcessor.Instance.units.ContainsKey(unitName))
		{
			unit = LogicalUnitProcessor.Instance.units[unitName];
		}
		else
		{
			unit = null;
		}

		dataStorage = null;

		if(owner == null)
		{
			master = null;
		}
		else
		{
			master = owner;
			master.AddActivationEventsReceiver(this);
		}
	}

	private string SerializedData
	{
		get
		{
			if(unit == null) return null;
			return unit.extraSaveData;
		}
		set
		{
			if(unit == null) return;
			unit.extraSaveData = value;
		}
	}

	public void OnSceneActivated(bool isOffscreen)
	{
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		if(isOffscreen) CommitData();
	}

	public static CustomDataManager<T> Create(string unitName, GameScene owner)
	{
		return new CustomDataManager<T>(unitName, owner);
	}
	
	public bool InitNewData(T dataStorageObject)
	{
		if(dataStorageObject == null) return false;
		dataStorage = dataStorageObject;
		return true;
	}

	public T LoadData()
	{
		if(string.IsNullOrEmpty(SerializedData)) return null;
		// dataStorage is the out argument, so an object set earlier by InitNewData is replaced
		// even when deserialization fails.
		if(!DataSerializer.Deserialize(out dataStorage, SerializedData))
			return null;
		return dataStorage;
	}

	public bool CommitData()
	{
		// Returns false, and writes nothing, until InitNewData or a successful LoadData has set an
		// object.
		if(dataStorage == null) return false;
		StringBuilder stringWriter = new StringBuilder(100);
		if(!DataSerializer.Serialize<T>(dataStorage, stringWriter)) return false;
		SerializedData = stringWriter.ToString();
		return true;
	}
}
