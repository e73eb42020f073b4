/// <summary>
/// Holds the unit state a solved examine puzzle reaches.
/// </summary>
public class MiniGameExamineMenu {
	public enum UnitState {
		Solved = 1,
	}
}
