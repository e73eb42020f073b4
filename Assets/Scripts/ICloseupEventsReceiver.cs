/// <summary>
/// Receives the closeup transition events of CloseupEventProcessor: isPopIn is true while a closeup
/// opens, false while it closes.
/// </summary>
public interface ICloseupEventsReceiver {
    void OnCloseupTransitionBegin(bool isPopIn);
    void OnCloseupTransitionComplete(bool isPopIn);
}
