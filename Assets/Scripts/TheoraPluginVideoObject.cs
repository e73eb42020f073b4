/*
 * Wraps one video loaded through the Theora plugin in a status machine that the caching manager
 * advances by calling Tick each frame. The constructor starts loading and holds the manager's
 * loading lock. Once the data arrives, Tick releases that lock and calls Init, which builds the
 * clip and subtitle reader, drops the raw data and takes the init lock. The next Tick marks the
 * object Ready and releases the init lock. Play moves Ready to Playing, where Tick watches for the
 * end and passes subtitle changes to the video manager, and Destroy unloads everything and
 * releases both locks.
 */
using UnityEngine;

public class TheoraPluginVideoObject : VideoObject {
	private TheoraPluginVideoObject () {}
	public TheoraPluginVideoObject (string idString) {
		if (TheoraPlugin.Instance == null) {
			status = ObjectStatus.Error;
			return;
		}

		clip = null;
		dataItem = new TheoraPluginVideoItem(idString);
		status = ObjectStatus.PreInit;
		VideoCachingManager.Instance.videoLoadingLock.LockObject(this);
	}

	private	TheoraPlugin.Clip clip;
	private ObjectStatus status;
	private TheoraPluginVideoItem dataItem;

	private SrtProcessor srtReader;
	private SubPhrase lastPhrase;

	public override ObjectStatus Status {
		get {
			return status;
		}
	}

	public override float Duration {
		get {
			// Only statuses from Ready to Finished have a loaded clip; outside that range -1000 is
			// returned instead.
			if (status < ObjectStatus.Ready || status > ObjectStatus.Finished) {
				return -1000.0f;
			} else {
				return clip.GetDuration ();
			}
		}
	}

	public override float TimeLeft {
		get {
			if (status < ObjectStatus.Ready || status > ObjectStatus.Finished) {
				return -1000.0f;
			}
			else {
				return clip.GetDuration () - clip.GetTimePos ();
			}
		}
	}

	public override Texture VideoTexture {
		get {
			return null;
		}
	}

	public void SetupMaterial (Material mat) {
		// Uses the clip created in Init, so it is only valid once Init has run.
		clip.SetupMaterial(mat, "_MainTex");
	}

	public override void Init () {
		// Only Tick sets AwaitingInit, so Init runs once, after the data has loaded.
		if (status != ObjectStatus.AwaitingInit) {
			return;
		}
		status = ObjectStatus.Init;
		clip = new TheoraPlugin.Clip(dataItem.dataBytes, TheoraPlugin.TheoraOutputMode.TH_RGBX, true);
		
		if (clip.Error) {
			Destroy();
			status = ObjectStatus.Error;
			return;
		}

		if (dataItem.subtitle != null) {
			srtReader = new SrtProcessor(dataItem.subtitle);
		} else {
			srtReader = null;
		}

		// The clip has been built from the bytes, so the loaded data is released here.
		dataItem.Flush();
		dataItem = null;

		VideoCachingManager.Instance.videoInitLock.LockObject(this);
	}
	
	public override void Play () {
		if (status != ObjectStatus.Ready) {
			return;
		}
		
		clip.Play ();
		status = ObjectStatus.Playing;
	}
	
	public override void Destroy () {
		// Dump and any status ordered after it count as already torn down.
		if (status >= ObjectStatus.Dump) {
			return;
		}
		
		if (clip != null) {
			clip.Unload ();
		}
		clip = null;

		if (dataItem != null) {
			dataItem.Flush();
		}
		dataItem = null;

		if (lastPhrase != null) {
			VideoManager.Instance.ShowSubtitle(null);
		}

		status = ObjectStatus.Dump;
		VideoCachingManager.Instance.videoInitLock.UnlockObject(this);
		VideoCachingManager.Instance.videoLoadingLock.UnlockObject(this);
	}

	public override void Tick (float dtime) {
		switch (status) {
		case ObjectStatus.PreInit: {
				if (dataItem.Status == DataItem.DataStatus.Loaded) {
					status = ObjectStatus.AwaitingInit;
					VideoCachingManager.Instance.videoLoadingLock.UnlockObject(this);
					Init ();
				} else if (dataItem.Status == DataItem.DataStatus.Error) {
					Destroy();
					status = ObjectStatus.Error;
				}
			}
			break;
		case ObjectStatus.Init: {
				if (!clip.Error) {
					lastPhrase = null;
					status = ObjectStatus.Ready;
					VideoCachingManager.Instance.videoInitLock.UnlockObject(this);
				}
			}
			break;
		case ObjectStatus.Playing: {
				// A 10 s clip is marked Finished once its position passes 9.9 s.
				if (TimeLeft <= 0.1f) {
					status = ObjectStatus.Finished;
				}
				else {
					if (srtReader != null) {
						srtReader.Tick(dtime);
						SubPhrase newPh = srtReader.GetPhrase();
						// The video manager is only told when the phrase changes, including null
						// when a phrase ends.
						if (newPh != lastPhrase) {
							lastPhrase = newPh;
							if (lastPhrase != null) {
								VideoManager.Instance.ShowSubtitle(lastPhrase.phrase);
							} else {
								VideoManager.Instance.ShowSubtitle(null);
							}
						}
					}
				}
			}
			break;
		default:
			break;
		}
	}
}
