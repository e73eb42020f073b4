/// <summary>
/// Receives the lock events of an HLM node.
/// </summary>
public interface IHLMEventsReceiver {
    void OnNodeEvent(HLMNodeBase hlmNode, HLMNodeBase.NodeEventType eventType, object info);
}
