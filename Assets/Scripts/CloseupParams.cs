using System;

/// <summary>
/// Set on a portal state that opens a closeup; a portal with none switches scenes instead.
/// </summary>
[Serializable]
public class CloseupParams {
}
