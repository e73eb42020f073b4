// Stand-in for the Unity engine: audio sources and clips that keep play state and time (no sound is output).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float clipLength;

		// The driver sets the length of a clip it makes (StandInDriver.SetLength).
		public float length { get { return clipLength; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, clipLength = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool playing;
		[NonSerialized] bool paused;
		[NonSerialized] float playTime;
		[NonSerialized] internal readonly List<KeyValuePair<AudioClip, float>> oneShots = new List<KeyValuePair<AudioClip, float>>();

		public AudioClip clip { get; set; }
		float vol = 1f;

		public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public bool bypassEffects { get; set; }
		public bool bypassListenerEffects { get; set; }
		public bool bypassReverbZones { get; set; }

		public bool isPlaying { get { return playing && !paused; } }

		public float time
		{
			get { return playTime; }
			set { playTime = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
		}

		// Like Unity, a source on an inactive object or disabled does not play.
		public void Play()
		{
			if (!live)
			{
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (clip == null) return;
			if (!playing) playTime = 0f;
			playing = true;
			paused = false;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			playTime = 0f;
		}

		public void Pause() { if (playing) paused = true; }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null) oneShots.Add(new KeyValuePair<AudioClip, float>(clip, 0f));
		}

		internal override void EngineEnable()
		{
			if (playOnAwake && clip != null) Play();
		}

		internal override void EngineDisable()
		{
			Stop();
			oneShots.Clear();
		}

		// The clip ends when its length is over, unless it loops.
		internal override void EngineTick(float deltaTime)
		{
			float dt = deltaTime * Math.Abs(pitch);
			for (int i = oneShots.Count - 1; i >= 0; i--)
			{
				float t = oneShots[i].Value + dt;
				if (t >= oneShots[i].Key.length) oneShots.RemoveAt(i);
				else oneShots[i] = new KeyValuePair<AudioClip, float>(oneShots[i].Key, t);
			}
			if (!playing || paused) return;
			if (clip == null) { Stop(); return; }
			playTime += dt;
			if (playTime < clip.length) return;
			if (loop && clip.length > 0f) playTime %= clip.length;
			else Stop();
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
