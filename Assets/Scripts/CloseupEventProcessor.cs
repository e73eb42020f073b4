using System.Collections.Generic;

/// <summary>
/// Sends the closeup transition events to its receivers, in the order they registered. Receivers
/// may add or remove receivers from inside a callback.
/// </summary>
public class CloseupEventProcessor {
    public static CloseupEventProcessor Instance = null;

    List<ICloseupEventsReceiver> receivers = new List<ICloseupEventsReceiver>();

    public CloseupEventProcessor() {
        Instance = this;
    }

    public static void InvokeAddEventsReceiver(ICloseupEventsReceiver receiver) {
        if (Instance != null) Instance.AddEventsReceiver(receiver);
    }

    public static void InvokeRemoveEventsReceiver(ICloseupEventsReceiver receiver) {
        if (Instance != null) Instance.RemoveEventsReceiver(receiver);
    }

    /// <summary>
    /// Receivers are told apart by reference (a GameScene equals any instance of the same scene).
    /// </summary>
    public void AddEventsReceiver(ICloseupEventsReceiver receiver) {
        if (!receivers.Exists(r => r == receiver)) receivers.Add(receiver);
    }

    public void RemoveEventsReceiver(ICloseupEventsReceiver receiver) {
        receivers.RemoveAll(r => r == receiver);
    }

    /// <summary>
    /// CloseupActivator, a receiver too, starts the pop-out on the closing event.
    /// </summary>
    public void TriggerTransitionBeginEvent(bool isPopIn) {
        foreach (ICloseupEventsReceiver receiver in receivers.ToArray()) {
            receiver.OnCloseupTransitionBegin(isPopIn);
        }
    }

    /// <summary>
    /// Sent by CloseupActivator when the pop animation is over.
    /// </summary>
    public void TriggerTransitionCompleteEvent(bool isPopIn) {
        foreach (ICloseupEventsReceiver receiver in receivers.ToArray()) {
            receiver.OnCloseupTransitionComplete(isPopIn);
        }
    }
}
