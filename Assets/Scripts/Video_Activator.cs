/*
 * Plays a video when its scene is activated offscreen, then goes to a target scene. Play locks a
 * fallback node and caches the video. After that the phase counter drives playback through Update
 * and the VideoManager callbacks. Other sounds are stopped or muted, and the fade callbacks hide
 * and restore the interface and cameras.
 */
using UnityEngine;
using System;

public class Video_Activator: GameSceneBaseComponent, ISceneActivationEventsReceiver {
	

	public string videoID;
	public SoundID sound;
	public float startFadeTime = 0.25f;
	public float endFadeTime = 0.25f;
	public float time;
	public bool useGameAspect;
	public bool fadeOnStart;
	public bool fadeOnEnd;
	public bool hideInterface = true;
	public bool restoreInterface = true;
	public bool useSceneFade = true;
	public bool skipAvailable = true;
	public bool stopOtherSounds = true;

	public GoToType target;
	public int targetChapter;
	public int targetScene;
	public int targetSuffix;

	public CachingMode caching;
	
	public enum GoToType {
		CurrentChapter, NextChapter, Menu,
	}

	public enum CachingMode {
		Normal, NoCache
	}

	/// <summary>
	/// The phases are -1 idle, 1 start requested, 2 waiting for playback, 3 playing and 4 finished;
	/// Update disables the component at 0 or below.
	/// </summary>
	int phase = -1;

	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
	}

	public void OnSceneActivated(bool isOffscreen)
	{
		if(isOffscreen)
		{
			// Muted channels are unmuted when the scene is deactivated while visible; stopped
			// channels are not restarted here.
			if(stopOtherSounds)
			{
				AudioManager.Instance.StopEnv();
				AudioManager.Instance.StopLoop();
				AudioManager.Instance.StopOv();
			}
			else
			{
				AudioManager.Instance.MuteEnv();
				AudioManager.Instance.MuteLoop();
				AudioManager.Instance.MuteOv();
			}

			Play();
		}
		else
		{
			// With scene fading, skip is armed as soon as the scene is visible; otherwise
			// OnStartFadeComplete arms it.
			if(useSceneFade)
			{
				SkipButton.Instance.SetState(true);
				SkipButton.Instance.Rearm(SkipCallback, 0.0f);
			}
		}
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		if(!isOffscreen)
		{
			if(!stopOtherSounds)
			{
				AudioManager.Instance.UnmuteEnv();
				AudioManager.Instance.UnmuteLoop();
				AudioManager.Instance.UnmuteOv();
			}
		}
	}

	private HLMNodeBase fallbackLockNode;

	public void Play()
	{
		// The node is found once by name and reused on later calls to Play.
		if(fallbackLockNode == null) fallbackLockNode = HLMNodeBase.FindNode("VideoFallback");
		fallbackLockNode.LockObject(this);
		VideoCachingManager.Instance.DoCache(videoID);
		ActivateVideoPlayback(FallbackUnlockCallback);
	}

	void FallbackUnlockCallback()
	{
		fallbackLockNode.UnlockObject(this);
	}

	System.Action unrefLockAction;
	public void ActivateVideoPlayback(System.Action unrefLock)
	{
		phase = 1;
		enabled = true;
		unrefLockAction = unrefLock;
	}

	void OnPlaybackStart()
	{
		if(hideInterface && Interface.Instance.curState != Interface.State.Hidden)
		{
			// Remembers whether the interface was in ISpy so that OnPlaybackEnd can return to it;
			// an interface that is already Hidden is left alone.
			lastStateIsISpy = (Interface.Instance.curState == Interface.State.ISpy);
			Interface.Instance.pendState = Interface.State.Disabled;
			Interface.Instance.pendTopState = Interface.TopState.Disabled;
		}

		AudioManager.Instance.Play(sound, this);
		phase++;
	}

	bool lastStateIsISpy;

	bool SkipCallback()
	{
		SkipButton.Instance.Unarm();
		SkipButton.Instance.SetState(false);
		// The end fade is used only when fadeOnEnd is set, the same value passed to Init.
		VideoManager.Instance.Cancel(fadeOnEnd ? endFadeTime : 0);
		return true;
	}

	void OnPlaybackEnd()
	{
		if(restoreInterface && hideInterface)
		{
			if(lastStateIsISpy)
			{
				Interface.Instance.pendState = Interface.State.ISpy;
				Interface.Instance.pendTopState = Interface.TopState.Regular;
				Interface.Instance.DisableAutoHideTop();
			}
			else
			{
				Interface.Instance.pendState = Interface.State.Hidden;
				Interface.Instance.pendTopState = Interface.TopState.Hidden;
			}
		}

		AudioManager.Instance.Play(SoundID.Silence(), this);
		phase++;
	}

	bool enableSceneCameraTriggered;
	void OnStartFadeComplete()
	{
		InterfaceBack.Instance.DisableCamera();
		CloseupCamera.Instance.DisableCamera();
		// The scene camera is re-enabled in OnEndFadeBegin only if it was disabled here.
		if(SceneCamera.Instance.IsEnabled())
		{
			SceneCamera.Instance.DisableCamera();
			enableSceneCameraTriggered = true;
		}
		
		if(!useSceneFade)
		{
			SkipButton.Instance.SetState(true);
			SkipButton.Instance.Rearm(SkipCallback, 0.0f);
		}
	}

	void OnEndFadeBegin()
	{
		InterfaceBack.Instance.EnableCamera();
		CloseupCamera.Instance.EnableCamera();
		SkipButton.Instance.Unarm();
		SkipButton.Instance.SetState(false);
		if(enableSceneCameraTriggered)
		{
			enableSceneCameraTriggered = false;
			SceneCamera.Instance.EnableCamera();
		}
	}

	void Update()
	{
		if(phase <= 0)
		{
			enabled = false;
			return;
		}
		if(phase == 1)
		{
			// phase is raised to 2 before Init, so the increments in OnPlaybackStart and
			// OnPlaybackEnd step it to 3 and then to 4.
			phase++;
			VideoManager.Instance.Init(videoID, time,
				fadeOnStart ? startFadeTime : 0,
				fadeOnEnd ? endFadeTime : 0,
				OnPlaybackStart, OnPlaybackEnd, OnStartFadeComplete, OnEndFadeBegin,
				useGameAspect);
		}
		if(phase == 2 || phase == 3)
		{
			return;
		}
		if(phase == 4)
		{
			CompleteUpdatePhase();
			return;
		}
	}

	private void CompleteUpdatePhase()
	{
		phase = -1;
		enabled = false;
		if(unrefLockAction != null) unrefLockAction();
		// Cleared after one call, so the lock is released only once.
		unrefLockAction = null;
		// A Menu target changes no scene here. NextChapter sets the entry_point unit to state 1
		// before going to scene 0, 0, 0.
		if(target == GoToType.CurrentChapter)
		{
			master.GoTo(new HogScene(targetChapter, targetScene, targetSuffix));
		}
		else if(target == GoToType.NextChapter)
		{
			LogicalUnitProcessor.Instance.units["entry_point"].currentStateNum = 1;
			master.GoTo(new HogScene(0,0,0));
		}
	}
}
