/// <summary>
/// A plain interface button: it only reports its hits.
/// </summary>
public class SimpleButton : ButtonBase
{
}
