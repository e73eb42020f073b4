// Stand-in for the Unity engine: audio sources and clips that keep play state and time (no sound is output).
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal float clipLength;

		// The length of the samples it was made with.
		public float length { get { return clipLength; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { name = name, clipLength = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool playing;
		[NonSerialized] float playTime;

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

		public bool isPlaying { get { return playing; } }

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
		}

		public void Stop()
		{
			playing = false;
			playTime = 0f;
		}

		internal override void EngineEnable()
		{
			if (playOnAwake && clip != null) Play();
		}

		internal override void EngineDisable()
		{
			Stop();
		}

		// The clip ends when its length is over, unless it loops.
		internal override void EngineTick(float deltaTime)
		{
			if (!playing) return;
			if (clip == null) { Stop(); return; }
			playTime += deltaTime * Math.Abs(pitch);
			if (playTime < clip.length) return;
			if (loop && clip.length > 0f) playTime %= clip.length;
			else Stop();
		}
	}

	public sealed class AudioListener : Behaviour
	{
	}
}
