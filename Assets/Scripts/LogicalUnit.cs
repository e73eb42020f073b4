using System.Collections.Generic;

/// <summary>
/// A unit of the game logic, parsed from the chapter XML: its states and the one it is in.
/// </summary>
public class LogicalUnit {
	/// <summary> Action is the name the hints use for the parser's regular states. </summary>
	public enum StateType {
		Regular,
		Action = Regular,
		Inventory,
		Internal,
		Portal
	}

	public enum AutoChangeType {
		Disabled,
		Chained,
		Standalone
	}

	public class State {
		/// <summary> Messages keyed by the name of the activator they apply to; null is the default. </summary>
		public class Errors {
			private Dictionary<string, StringsHelper> messages = new Dictionary<string, StringsHelper>();

			public void AddMessage(string activator, StringsHelper msg) {
				messages[activator ?? string.Empty] = msg;
			}

			/// <summary> The activator's message, else the default one, else an invalid one. </summary>
			public StringsHelper GetMessage(string activator) {
				StringsHelper msg;
				if(activator != null && messages.TryGetValue(activator, out msg))
					return msg;
				messages.TryGetValue(string.Empty, out msg);
				return msg;
			}
		}

		public string name;
		public StateType stateType;
		public HogScene stateSceneHint;
		public bool stateHintHighPrio;
		public string[] requiredSymbols;
		public string[] providedSymbols;
		public string[] onThisTriggers;
		public string[] onChangeTriggers;
		/// <summary> One per symbol named in required_symbols; a counter requirement, which comes first, has none. </summary>
		public Errors[] reqErrors;
		public Errors errors = new Errors();
		public StringsHelper contextMsgId;
		public int nextStateNum;
		public AutoChangeType autoChangeNext;
	}

	public string name;
	public State[] states;
	public int currentStateNum;
	public bool isGlobal;
	/// <summary> A puzzle's own data, kept with the unit so that it is saved with it. </summary>
	public string extraSaveData;

	public LogicalUnit(string name) {
		this.name = name;
	}

	public State CurrentState {
		get { return states[currentStateNum]; }
	}

	public State NextState {
		get { return states[CurrentState.nextStateNum]; }
	}
}
