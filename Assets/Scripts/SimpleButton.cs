/// <summary>
/// A plain interface button: it only reports its hits. The charge buttons (hint, skip) build on
/// it, so Interface.ReInitializeInterface lays them out again with the others on a screen change.
/// </summary>
public class SimpleButton : ButtonBase
{
}
