using System.Collections.Generic;

/// <summary>
/// Sends the scene transition events to its receivers, in the order they registered. Receivers
/// may add or remove receivers from inside a callback.
/// </summary>
public class SceneEventProcessor {
    public static SceneEventProcessor Instance = null;

    List<ISceneEventsReceiver> receivers = new List<ISceneEventsReceiver>();

    public SceneEventProcessor() {
        Instance = this;
    }

    /// <summary>
    /// Receivers are told apart by reference (a GameScene equals any instance of the same scene).
    /// </summary>
    public void AddEventsReceiver(ISceneEventsReceiver receiver) {
        if (!receivers.Exists(r => r == receiver)) receivers.Add(receiver);
    }

    public void RemoveEventsReceiver(ISceneEventsReceiver receiver) {
        receivers.RemoveAll(r => r == receiver);
    }

    /// <summary>
    /// SceneActivator, a receiver too, starts the fade on this event.
    /// </summary>
    public void TriggerTransitionBeginEvent(bool isFadeIn) {
        foreach (ISceneEventsReceiver receiver in receivers.ToArray()) {
            receiver.OnSceneTransitionBegin(isFadeIn);
        }
    }

    /// <summary>
    /// Sent by SceneActivator when the fade is over.
    /// </summary>
    public void TriggerTransitionCompleteEvent(bool isFadeIn) {
        foreach (ISceneEventsReceiver receiver in receivers.ToArray()) {
            receiver.OnSceneTransitionComplete(isFadeIn);
        }
    }
}
