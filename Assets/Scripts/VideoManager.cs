using System;
using UnityEngine;

/// <summary>
/// Shows a cached video on a screen under this object: once the clip is ready it plays on the
/// screen's material while the screen fades in over the start fade, and it fades out over the end
/// fade. The four callbacks of Init are called once each, in the order playback start, start fade
/// complete, end fade begin, playback end (the callers hide the interface at the start and show
/// the skip button once the video covers the scene), also when the clip fails to load or the
/// playback is cancelled, because the callers hold locks and the cursor until the last one.
/// </summary>
public class VideoManager : MonoBehaviour
{
	public static VideoManager Instance = null;

	const string screenShader =
		"Shader \"VideoScreen\" { Properties { _Color (\"Color\", Color) = (1,1,1,1) _MainTex (\"Base\", 2D) = \"black\" {} }" +
		" SubShader { Tags { \"Queue\"=\"Overlay\" } ZTest Always ZWrite Off Blend SrcAlpha OneMinusSrcAlpha" +
		" Pass { SetTexture [_MainTex] { constantColor [_Color] combine texture * constant } } } }";

	// 0 waiting for the clip, 1 start fade, 2 playing, 3 end fade, 4 idle. The stage is also the
	// number of callbacks already called.
	private int stage = 4;
	private VideoObject video;
	private float time;
	private float playedTime;
	private float endFadeTime;
	private float fadeTime;
	private float fadeLeft;
	private bool useGameAspect;
	private Action[] callbacks;

	private GameObject screen;
	private Material screenMaterial;
	private TextMesh subtitle;

	void Awake()
	{
		Instance = this;

		screen = new GameObject("VideoScreen");
		screen.transform.parent = transform;
		screen.transform.localPosition = Vector3.zero;
		screenMaterial = new Material(screenShader);
		screen.AddComponent<MeshRenderer>().material = screenMaterial;

		GameObject text = new GameObject("VideoSubtitle");
		text.transform.parent = transform;
		text.transform.localPosition = new Vector3(0, -0.4f, -0.01f);
		subtitle = text.AddComponent<TextMesh>();
		subtitle.text = "";

		screen.SetActive(false);
	}

	void OnDestroy()
	{
		if(Instance == this) Instance = null;
	}

	public bool IsPlaying
	{
		get { return stage < 4; }
	}

	/// <summary>
	/// A time above zero cuts the playback after that many seconds.
	/// </summary>
	public void Init(string videoID, float time, float startFadeTime, float endFadeTime,
		Action onPlaybackStart, Action onPlaybackEnd, Action onStartFadeComplete, Action onEndFadeBegin,
		bool useGameAspect)
	{
		// A playback still running is ended first, so its callers get their callbacks too.
		if(stage < 4) End();

		video = VideoCachingManager.Instance.GetObject(videoID);
		this.time = time;
		this.endFadeTime = endFadeTime;
		this.useGameAspect = useGameAspect;
		callbacks = new Action[] { onPlaybackStart, onStartFadeComplete, onEndFadeBegin, onPlaybackEnd };

		stage = 0;
		fadeTime = startFadeTime;
		SetAlpha(0);
		ShowSubtitle(null);
		screen.SetActive(true);
	}

	/// <summary>
	/// Ends the playback now, fading out over fadeTime.
	/// </summary>
	public void Cancel(float fadeTime)
	{
		if(stage < 3) BeginEndFade(fadeTime);
	}

	public void ShowSubtitle(string text)
	{
		subtitle.text = text == null ? "" : text;
	}

	void Update()
	{
		if(stage == 4) return;
		float dt = Time.deltaTime;

		if(stage == 0)
		{
			if(video.Status == VideoObject.ObjectStatus.Ready)
			{
				SetupScreen();
				((TheoraPluginVideoObject)video).SetupMaterial(screenMaterial);
				video.Play();
				playedTime = 0;
				fadeLeft = fadeTime;
				Call(1);
			}
			else if(video.Status > VideoObject.ObjectStatus.Ready)
			{
				// The clip failed to load.
				BeginEndFade(endFadeTime);
			}
		}
		else if(stage < 3)
		{
			if(stage == 1)
			{
				fadeLeft -= dt;
				SetAlpha(fadeLeft > 0 ? 1 - fadeLeft / fadeTime : 1);
				if(fadeLeft <= 0) Call(2);
			}
			playedTime += dt;
			if(video.Status != VideoObject.ObjectStatus.Playing || video.TimeLeft <= endFadeTime || (time > 0 && playedTime >= time))
				BeginEndFade(endFadeTime);
		}
		else
		{
			fadeLeft -= dt;
			SetAlpha(Mathf.Min(screenMaterial.color.a, fadeLeft > 0 ? fadeLeft / fadeTime : 0));
			if(fadeLeft <= 0) End();
		}
	}

	void BeginEndFade(float fade)
	{
		Call(3);
		fadeTime = fadeLeft = fade;
	}

	void End()
	{
		// Destroy unloads the clip, gives the material its own texture back and clears the subtitle.
		video.Destroy();
		video = null;
		ShowSubtitle(null);
		screen.SetActive(false);
		Call(4);
	}

	void Call(int upTo)
	{
		while(stage < upTo)
		{
			Action callback = callbacks[stage++];
			if(callback != null) callback();
		}
	}

	void SetAlpha(float alpha)
	{
		screenMaterial.color = new Color(1, 1, 1, alpha);
	}

	/// <summary>
	/// The screen is one unit high at the screen's aspect. With useGameAspect the picture keeps
	/// the game's video aspect inside it. The decoder writes the top row first, so the screen is
	/// flipped upside down.
	/// </summary>
	void SetupScreen()
	{
		float screenAspect = (float)Screen.width / Screen.height;
		float aspect = useGameAspect ? GameDataGlobals.videoCamAspects[GameDataGlobals.GetNearestAspectIndex(screenAspect)] : screenAspect;
		screen.transform.localScale = aspect > screenAspect ? new Vector3(screenAspect, -screenAspect / aspect, 1) : new Vector3(aspect, -1, 1);
	}
}
