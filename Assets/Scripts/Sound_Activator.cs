/*
 * Plays a sound when its scene is activated offscreen. It plays it again on a closeup transition
 * that matches the scene: a pop-in when the master is a closeup, or a pop-out when it is not. It
 * listens for closeup events only while its scene is active.
 */
using UnityEngine;

public class Sound_Activator: GameSceneBaseComponent, ICloseupEventsReceiver, ISceneActivationEventsReceiver {

	public SoundID sound;

	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
	}

	public void OnSceneActivated(bool isOffscreen)
	{
		if(isOffscreen)
		{
			CloseupEventProcessor.InvokeAddEventsReceiver(this);
			AudioManager.InvokePlay(sound, null);
		}
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		if(isOffscreen)
		{
			CloseupEventProcessor.InvokeRemoveEventsReceiver(this);
		}
	}

	public void OnCloseupTransitionBegin(bool isPopIn)
	{
		if(isPopIn && master.isCloseup)
		{
			AudioManager.InvokePlay(sound, null);
		}
		if(!isPopIn && !master.isCloseup)
		{
			AudioManager.InvokePlay(sound, null);
		}

	}

	public void OnCloseupTransitionComplete(bool isPopIn)
	{
	}
}
