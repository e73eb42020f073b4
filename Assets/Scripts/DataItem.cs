/// <summary>
/// A piece of external data (a sound, a text or a texture from StreamingAssets, a video). Status is
/// Null while it loads, then Loaded or Error; Flush releases it.
/// </summary>
public abstract class DataItem
{
	public enum DataStatus
	{
		Null,
		Loaded,
		Error,
		Dump,
	}

	public abstract DataStatus Status {get;}
	public abstract void Flush();
	public abstract void Tick(float dtime);
}
