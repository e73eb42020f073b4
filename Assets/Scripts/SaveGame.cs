using System.Collections.Generic;

/// <summary>
/// One save: the state and puzzle data of each chapter unit, the scene the player was in, the inventory
/// layout (Interface.TakeSnapshot) and the tutorial progress (TutorialManager.TakeSnapshot).
/// </summary>
public class SaveGame {
	public int lastChapter;
	public int lastScene;
	public int lastSuffix;
	public Dictionary<string, int> invLBVisSlots;
	public Dictionary<string, int> invVisSlots;
	public Dictionary<string, int> invRBVisSlots;
	public string[] finishedPages;
	public bool tutorialEnabled;
	public Dictionary<string, int> unitStates;
	public Dictionary<string, string> extraSaveData;
}
