using System.Collections.Generic;

/// <summary>
/// Runs the game logic: the units by lower-case name, their state changes and the receivers told
/// of them.
///
/// A unit leaves its current state when that state's required symbols hold. A symbol "unit.state"
/// holds while that unit is in that state (by name or index), as the counter requirements
/// "unit_counter.n" read; any other symbol holds while some unit's current state provides it. The
/// symbols of a state of type Inventory are given only by using that unit as the activator, which
/// then moves on to its own next state. A change fires the triggers of the state left and of the
/// state entered: each trigger names a unit that moves to its next state when it can. After a change,
/// a unit whose current state has an automatic next state, or whose next state is registered as an
/// automatic one (auto_this_state, portal_this), moves on by itself when it can: a chained change
/// in the same chain, a standalone one as a chain of its own.
///
/// Every change is recorded. Each receiver key (a scene, the interface, the hint manager's code)
/// reads the records from its own position, which is set when the key first reads: at the first
/// record of the chain being told, or at the end outside one. So a scene that is away still finds
/// the changes made meanwhile when it comes back.
/// </summary>
public class LogicalUnitProcessor {
	public static LogicalUnitProcessor Instance = null;

	public Dictionary<string, LogicalUnit> units = new Dictionary<string, LogicalUnit>();
	public Dictionary<LogicalUnit, int> standaloneUnitChanges = new Dictionary<LogicalUnit, int>();
	public Dictionary<LogicalUnit, int> chainedUnitChanges = new Dictionary<LogicalUnit, int>();
	public string langCode = "en";
	public string lastAppliedActivator;

	private List<StateChangeRecord> records = new List<StateChangeRecord>();
	private Dictionary<object, ulong> positions = new Dictionary<object, ulong>();
	private List<ILogicalChangeReceiver> receivers = new List<ILogicalChangeReceiver>();
	private List<ILogicalChangeReceiver> delayedReceivers = new List<ILogicalChangeReceiver>();
	private Queue<LogicalUnit> standalonePending = new Queue<LogicalUnit>();
	private ulong chainStart;
	private int chainDepth;
	private bool notifying;

	public LogicalUnitProcessor() {
		Instance = this;
	}

	#region Receivers and records

	/// <summary> Receivers are told apart by reference; their records by key equality (a scene's code). </summary>
	public void AddEventsReceiver(ILogicalChangeReceiver receiver) {
		if(!receivers.Exists(r => r == receiver))
			receivers.Add(receiver);
	}

	/// <summary> The receiver is told from the next chain on; it may be added while the current one is told. </summary>
	public void AddEventsReceiverDelayed(ILogicalChangeReceiver receiver) {
		if(!receivers.Exists(r => r == receiver) && !delayedReceivers.Exists(r => r == receiver))
			delayedReceivers.Add(receiver);
	}

	public void RemoveEventsReceiver(ILogicalChangeReceiver receiver) {
		receivers.RemoveAll(r => r == receiver);
		delayedReceivers.RemoveAll(r => r == receiver);
	}

	private ulong Position(object key) {
		ulong pos;
		if(!positions.TryGetValue(key, out pos)) {
			pos = notifying ? chainStart : (ulong)records.Count;
			positions.Add(key, pos);
		}
		return pos;
	}

	/// <summary> The next record for the key, which is then consumed; null when there is none. </summary>
	public StateChangeRecord GetNextRecord(object key) {
		ulong pos = Position(key);
		if(pos >= (ulong)records.Count)
			return null;
		positions[key] = pos + 1;
		return records[(int)pos];
	}

	/// <summary> The record page places after the key's next one, without consuming; page moves on. </summary>
	public StateChangeRecord PeekNextRecord(object key, ref ulong page) {
		ulong pos = Position(key) + page;
		if(pos >= (ulong)records.Count)
			return null;
		++page;
		return records[(int)pos];
	}

	/// <summary> Drops every record and read position, for a newly loaded set of units. </summary>
	public void ClearRecords() {
		records.Clear();
		positions.Clear();
		standalonePending.Clear();
	}

	/// <summary> Tells every receiver, again while the receivers themselves add records. </summary>
	private void Notify() {
		if(notifying)
			return;
		notifying = true;
		int seen;
		do {
			seen = records.Count;
			receivers.AddRange(delayedReceivers);
			delayedReceivers.Clear();
			foreach(ILogicalChangeReceiver receiver in receivers.ToArray())
				receiver.OnLogicalStateChanged();
		} while(records.Count != seen);
		notifying = false;
		receivers.AddRange(delayedReceivers);
		delayedReceivers.Clear();
	}

	#endregion

	#region Symbols

	public bool CheckSymbol(string sym) {
		int dot = sym.LastIndexOf('.');
		LogicalUnit unit;
		if(dot > 0 && units.TryGetValue(sym.Substring(0, dot), out unit)) {
			string state = sym.Substring(dot + 1);
			int stateNum;
			if(int.TryParse(state, out stateNum))
				return unit.currentStateNum == stateNum;
			return unit.CurrentState.name == state;
		}
		foreach(LogicalUnit u in units.Values) {
			LogicalUnit.State st = u.CurrentState;
			if(st.stateType != LogicalUnit.StateType.Inventory && st.providedSymbols != null && System.Array.IndexOf(st.providedSymbols, sym) >= 0)
				return true;
		}
		return false;
	}

	/// <summary> The symbols the unit gives as an activator while in that state. </summary>
	public HashSet<string> GetUnitStateChangeSymbols(LogicalUnit unit, int state) {
		string[] syms = unit.states[state].providedSymbols;
		return syms != null ? new HashSet<string>(syms) : new HashSet<string>();
	}

	/// <summary>
	/// Whether the unit may leave its current state, used by the activator if one is given: every
	/// required symbol must hold, and an activator must give one of them. On failure, missing is the
	/// first symbol that does not hold and msg the message for it and the activator.
	/// </summary>
	private bool CheckRequirements(LogicalUnit unit, LogicalUnit activator, out StringsHelper msg, out string missing) {
		LogicalUnit.State state = unit.CurrentState;
		string activatorName = activator != null ? activator.name : null;
		string[] given = activator != null ? activator.CurrentState.providedSymbols : null;
		bool used = false;
		msg = StringsHelper.Create(-1, -1);
		missing = null;
		if(state.requiredSymbols != null) {
			int first = state.requiredSymbols.Length - (state.reqErrors != null ? state.reqErrors.Length : 0);
			for(int i = 0; i < state.requiredSymbols.Length; i++) {
				string sym = state.requiredSymbols[i];
				if(given != null && System.Array.IndexOf(given, sym) >= 0) {
					used = true;
					continue;
				}
				if(CheckSymbol(sym))
					continue;
				missing = sym;
				if(i >= first)
					msg = state.reqErrors[i - first].GetMessage(activatorName);
				if(!msg.IsValid)
					msg = state.errors.GetMessage(activatorName);
				return false;
			}
		}
		if(activator != null && !used) {
			msg = state.errors.GetMessage(activatorName);
			return false;
		}
		return true;
	}

	#endregion

	#region Activation

	public bool CheckActivation(string unitName, string activatorName, int toState, out string activatorSymbol) {
		StringsHelper msg;
		LogicalUnit unit, activator;
		int target;
		return Check(unitName, activatorName, toState, out unit, out activator, out target, out msg, out activatorSymbol);
	}

	private bool Check(string unitName, string activatorName, int toState, out LogicalUnit unit, out LogicalUnit activator, out int target,
		out StringsHelper msg, out string missing) {

		msg = StringsHelper.Create(-1, -1);
		missing = null;
		activator = null;
		target = -1;
		if(!units.TryGetValue(unitName, out unit))
			return false;
		if(activatorName != null && !units.TryGetValue(activatorName, out activator))
			return false;
		target = toState < 0 ? unit.CurrentState.nextStateNum : toState;
		if(!CheckRequirements(unit, activator, out msg, out missing))
			return false;
		return target != unit.currentStateNum;
	}

	public bool ActivateUnit(string unitName, out StringsHelper failEvent, int toState, out string context) {
		return ActivateUnit(unitName, null, out failEvent, toState, out context);
	}

	/// <summary>
	/// Moves the unit to toState, or to its next state for -1, when its requirements hold; an
	/// activator moves on to its own next state too. failEvent is the message for a failure.
	/// </summary>
	public bool ActivateUnit(string unitName, string activatorName, out StringsHelper failEvent, int toState, out string context) {
		LogicalUnit unit, activator;
		int target;
		if(!Check(unitName, activatorName, toState, out unit, out activator, out target, out failEvent, out context))
			return false;

		lastAppliedActivator = activatorName;
		BeginChain();
		Change(unit, target);
		if(activator != null)
			Change(activator, activator.CurrentState.nextStateNum);
		EndChain();
		return true;
	}

	private void BeginChain() {
		if(chainDepth++ == 0 && !notifying)
			chainStart = (ulong)records.Count;
	}

	/// <summary> Runs the chained automatic changes, tells the receivers, then runs each standalone change as a chain of its own. </summary>
	private void EndChain() {
		if(--chainDepth > 0)
			return;
		RunAutoChanges();
		Notify();
		while(standalonePending.Count > 0 && !notifying) {
			LogicalUnit unit = standalonePending.Dequeue();
			if(AutoChangeOf(unit) != LogicalUnit.AutoChangeType.Standalone)
				continue;
			BeginChain();
			Change(unit, unit.CurrentState.nextStateNum);
			EndChain();
		}
	}

	private void Change(LogicalUnit unit, int to) {
		int from = unit.currentStateNum;
		if(from == to)
			return;
		unit.currentStateNum = to;
		StateChangeRecord record = new StateChangeRecord();
		record.unitName = unit.name;
		record.fromState = from;
		record.toState = to;
		records.Add(record);
		FireTriggers(unit.states[from].onChangeTriggers);
		FireTriggers(unit.states[to].onThisTriggers);
	}

	private void FireTriggers(string[] triggers) {
		if(triggers == null)
			return;
		foreach(string trigger in triggers) {
			LogicalUnit unit;
			StringsHelper msg;
			string missing;
			if(units.TryGetValue(trigger, out unit) && CheckRequirements(unit, null, out msg, out missing))
				Change(unit, unit.CurrentState.nextStateNum);
		}
	}

	/// <summary>
	/// How the unit moves on by itself now: the automatic next state of its current state, else the
	/// registered automatic change into its next state; Disabled when there is none or it cannot.
	/// </summary>
	private LogicalUnit.AutoChangeType AutoChangeOf(LogicalUnit unit) {
		LogicalUnit.State state = unit.CurrentState;
		LogicalUnit.AutoChangeType type = state.autoChangeNext;
		int autoState;
		if(type == LogicalUnit.AutoChangeType.Disabled && chainedUnitChanges.TryGetValue(unit, out autoState) && autoState == state.nextStateNum)
			type = LogicalUnit.AutoChangeType.Chained;
		if(type == LogicalUnit.AutoChangeType.Disabled && standaloneUnitChanges.TryGetValue(unit, out autoState) && autoState == state.nextStateNum)
			type = LogicalUnit.AutoChangeType.Standalone;
		StringsHelper msg;
		string missing;
		if(state.nextStateNum == unit.currentStateNum || !CheckRequirements(unit, null, out msg, out missing))
			return LogicalUnit.AutoChangeType.Disabled;
		return type;
	}

	/// <summary> Applies the chained automatic changes until none is left and queues the standalone ones. </summary>
	private void RunAutoChanges() {
		bool changed = true;
		while(changed) {
			changed = false;
			foreach(LogicalUnit unit in new List<LogicalUnit>(units.Values)) {
				LogicalUnit.AutoChangeType type = AutoChangeOf(unit);
				if(type == LogicalUnit.AutoChangeType.Chained) {
					Change(unit, unit.CurrentState.nextStateNum);
					changed = true;
				} else if(type == LogicalUnit.AutoChangeType.Standalone && !standalonePending.Contains(unit)) {
					standalonePending.Enqueue(unit);
				}
			}
		}
	}

	#endregion
}
