/// <summary> Told by LogicalUnitProcessor after each chain of unit state changes. </summary>
public interface ILogicalChangeReceiver {
	void OnLogicalStateChanged();
}
