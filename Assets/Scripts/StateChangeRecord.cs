/// <summary> One unit state change, as LogicalUnitProcessor hands it to its receivers. </summary>
public class StateChangeRecord {
	public string unitName;
	public int fromState;
	public int toState;
}
