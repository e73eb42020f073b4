using UnityEngine;

/// <summary>
/// A cached video. Status runs PreInit, AwaitingInit, Init, Ready, Playing, Finished; Dump and
/// Error come after them, so the callers compare statuses by order.
/// </summary>
public abstract class VideoObject {
	public enum ObjectStatus {
		PreInit,
		AwaitingInit,
		Init,
		Ready,
		Playing,
		Finished,
		Dump,
		Error,
	}

	public abstract ObjectStatus Status { get; }
	public abstract float Duration { get; }
	public abstract float TimeLeft { get; }
	public abstract Texture VideoTexture { get; }

	public abstract void Init ();
	public abstract void Play ();
	public abstract void Destroy ();
	public abstract void Tick (float dtime);
}
