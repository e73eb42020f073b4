using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base of the components that show a logical unit's state. State changes of all visualizers run
/// through one global queue, one at a time: QueueStateChange takes the lock and queues the change,
/// TryProcessQueue starts the head when nothing runs, and CompleteStateChange (or ProcessQueue for
/// a noBlock change) moves on to the next.
/// </summary>
public abstract class UnitVisualizer : GameSceneBaseComponent {
    protected static Queue<Action> execQueue = new Queue<Action>();
    static bool queueRunning = false;

    public abstract string UnitName { get; }

    /// <summary>
    /// null when the processor has no unit of this name.
    /// </summary>
    public LogicalUnit Unit {
        get {
            LogicalUnit unit;
            LogicalUnitProcessor.Instance.units.TryGetValue(UnitName, out unit);
            return unit;
        }
    }

    public abstract int GetPriority(int fromState, int toState);

    public virtual int GetStateSetPriority() {
        return 0;
    }

    public abstract FromStateMapElement[] GetStateChangeMap();
    public abstract Collider InitiateStateChange(int fromState, int toState);
    public abstract void PerformStateChange(int fromState, int toState, Action unrefLock);
    public abstract Collider SetCurrentState(int toState, bool instant);

    /// <summary>
    /// A plain restore: no video plays, sounds play selectively.
    /// </summary>
    public Collider SetCurrentState(int toState) {
        return SetCurrentState(toState, false);
    }

    public virtual bool CheckInstantState(int fromState, int toState) {
        return false;
    }

    public void QueueStateChange(int fromState, int toState, Action lockCallback, Action unlockCallback) {
        lockCallback();
        execQueue.Enqueue(delegate { PerformStateChange(fromState, toState, unlockCallback); });
    }

    public static void TryProcessQueue() {
        if (!queueRunning) ProcessQueue();
    }

    /// <summary>
    /// Starts the next queued change, or marks the queue idle when none is left.
    /// </summary>
    protected static void ProcessQueue() {
        queueRunning = execQueue.Count > 0;
        if (queueRunning) execQueue.Dequeue()();
    }

    protected virtual void CompleteStateChange(Action unrefLock) {
        if (unrefLock != null) unrefLock();
        ProcessQueue();
    }

    public static List<GameObject> GetTopChildren(Transform parent) {
        List<GameObject> children = new List<GameObject>(parent.childCount);
        for (int i = 0; i < parent.childCount; ++i) {
            children.Add(parent.GetChild(i).gameObject);
        }
        return children;
    }
}
