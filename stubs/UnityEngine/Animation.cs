// Stand-in for the Unity engine: legacy Animation that keeps play state and time (no curves are applied), and ParticleSystem.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public sealed class AnimationClip : Object
	{
		// The driver sets the length (StandInDriver.SetLength); there are no curves.
		internal float clipLength;

		public float length { get { return clipLength; } }
	}

	public sealed class AnimationState
	{
		internal bool playing;
		internal bool queued;
		float wrapTime;

		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public float time { get { return wrapTime; } set { wrapTime = value; } }
		public float weight { get; set; } = 1f;
		public int layer { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { return length > 0f ? wrapTime / length : 0f; }
			set { wrapTime = value * length; }
		}

		public bool enabled
		{
			get { return playing; }
			set { playing = value; }
		}

		// There are no curves to mix.
		public void AddMixingTransform(Transform mix) { }

		// Advances the time; the clip plays once, then stops and rewinds at its end.
		internal void Advance(float dt)
		{
			wrapTime += dt;
			if (wrapTime >= length || wrapTime < 0f)
			{
				playing = false;
				wrapTime = 0f;
			}
		}
	}

	public sealed class Animation : Behaviour
	{
		[NonSerialized] List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states)
					if (s.name == name && !s.queued) return s;
				return null;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states) if (s.playing) return true;
				return false;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { clip = clip, name = newName });
		}

		public bool IsPlaying(string name)
		{
			foreach (AnimationState s in states)
				if (s.playing && (s.name == name || s.queued && s.clip != null && s.clip.name == name)) return true;
			return false;
		}

		public bool Play() { return clip != null && Play(DefaultName(), PlayMode.StopSameLayer); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// Stops the others (same layer or all) and plays from the state's current time.
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState o in states.ToArray())
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) StopState(o);
			s.playing = true;
			return true;
		}

		// A copy of the state that starts when the others have finished (or now if none plays).
		public AnimationState CrossFadeQueued(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return null;
			if (!isPlaying)
			{
				Play(animation, PlayMode.StopAll);
				return s;
			}
			AnimationState q = new AnimationState { clip = s.clip, name = s.name + " - Queued Clone", queued = true, layer = s.layer };
			states.Add(q);
			return q;
		}

		public void Stop()
		{
			foreach (AnimationState s in states.ToArray()) StopState(s);
		}

		// There are no curves to apply: the states' times are the pose.
		public void Sample() { }

		void StopState(AnimationState s)
		{
			s.playing = false;
			s.time = 0f;
			if (s.queued) states.Remove(s);
		}

		string DefaultName()
		{
			foreach (AnimationState s in states)
				if (s.clip == clip && !s.queued) return s.name;
			AddClip(clip, clip.name);
			return clip.name;
		}

		internal override void EngineAwake()
		{
			if (clip != null && this[clip.name] == null) AddClip(clip, clip.name);
		}

		internal override void EngineEnable()
		{
			if (playAutomatically && clip != null) Play();
		}

		internal override void EngineTick(float deltaTime)
		{
			bool wasPlaying = false;
			foreach (AnimationState s in states.ToArray())
			{
				if (!s.playing) continue;
				wasPlaying = true;
				s.Advance(deltaTime);
				if (!s.playing && s.queued) states.Remove(s);
			}
			if (wasPlaying && !isPlaying)
			{
				AnimationState next = states.Find(s => s.queued);
				if (next != null) next.playing = true;
			}
		}

		internal override void AfterClone(Component original)
		{
			states = new List<AnimationState>();
			foreach (AnimationState s in ((Animation)original).states)
				if (!s.queued) states.Add(new AnimationState { clip = s.clip, name = s.name, layer = s.layer, weight = s.weight });
		}
	}

	public sealed class ParticleSystem : Component
	{
		[NonSerialized] bool playing;

		public float time { get; set; }
		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			playing = true;
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true;
		}

		// There are no particles to clear.
		public void Clear() { }

		internal override void EngineTick(float deltaTime)
		{
			if (playing) time += deltaTime;
		}
	}
}
