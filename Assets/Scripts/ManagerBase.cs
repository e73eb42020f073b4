using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the single-instance managers. Awake makes the object the live instance, written into
/// the concrete class's public static Instance field; a second copy removes itself and returns
/// false. OnDisable clears the field, and returns false for an object that is not the live one.
/// </summary>
public abstract class ManagerBase : MonoBehaviour {
	private FieldInfo InstanceField {
		get { return GetType().GetField("Instance", BindingFlags.Public | BindingFlags.Static); }
	}

	protected virtual bool Awake() {
		Object live = InstanceField.GetValue(null) as Object;
		if(live != null && !ReferenceEquals(live, this)) {
			DestroyImmediate(this);
			return false;
		}
		InstanceField.SetValue(null, this);
		return true;
	}

	protected virtual bool OnDisable() {
		if(!ReferenceEquals(InstanceField.GetValue(null), this))
			return false;
		InstanceField.SetValue(null, null);
		return true;
	}
}
