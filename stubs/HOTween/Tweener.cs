// Replacement of the HOTween tweening library: the tween base class and the tweener that moves a target's fields and properties.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween
{
	/// <summary>Shared part of Tweener and Sequence: play state, time, callbacks.</summary>
	public abstract class ABSTweenComponent
	{
		internal bool autoKill = true;
		internal bool isComplete;
		internal float elapsed;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;
		internal TweenDelegate.TweenCallback onUpdate;

		public bool isPaused { get; internal set; }

		public void Play()
		{
			isPaused = false;
		}

		public void Pause()
		{
			isPaused = true;
		}

		/// <summary>Length from start to end, delay and loops included.</summary>
		internal abstract float FullDuration { get; }

		/// <summary>Moves to the given time since the start.</summary>
		internal abstract void Goto(float p_time);

		internal void Step(float dt)
		{
			Goto(elapsed + dt);
		}

		internal void Complete()
		{
			if (onComplete != null)
				onComplete();
			if (onCompleteWParms != null)
				onCompleteWParms(new TweenEvent(onCompleteParms));
		}

		internal virtual bool HasTarget(object p_target)
		{
			return false;
		}

		internal virtual bool IsTweening(object p_target)
		{
			return HasTarget(p_target);
		}

		internal virtual int KillChildren(object p_target)
		{
			return 0;
		}

		internal virtual bool TargetDestroyed()
		{
			return false;
		}
	}

	public class Tweener : ABSTweenComponent
	{
		class PropTween
		{
			public PropertyInfo property;
			public FieldInfo field;
			public ABSTweenPlugin plugin;
			public bool relative;
			public object from, to;
		}

		readonly object target;
		readonly float duration;
		readonly float delay;
		readonly int loops;
		readonly LoopType loopType;
		readonly bool easeSet;
		readonly EaseType easeType;
		readonly List<PropTween> props = new List<PropTween>();
		bool started;

		internal Tweener(object p_target, float p_duration, TweenParms p)
		{
			target = p_target;
			duration = p_duration;
			delay = p.delay;
			loops = p.loops;
			loopType = p.loopType;
			easeSet = p.easeSet;
			easeType = p.easeType;
			autoKill = p.autoKill;
			onComplete = p.onComplete;
			onCompleteWParms = p.onCompleteWParms;
			onCompleteParms = p.onCompleteParms;
			onUpdate = p.onUpdate;
			Type type = target.GetType();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (TweenParms.PropParm prop in p.props)
			{
				PropTween pt = new PropTween();
				pt.property = type.GetProperty(prop.name, flags);
				if (pt.property == null)
					pt.field = type.GetField(prop.name, flags);
				pt.plugin = prop.plugin;
				pt.relative = prop.relative;
				props.Add(pt);
			}
		}

		internal override float FullDuration
		{
			get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; }
		}

		internal override void Goto(float p_time)
		{
			elapsed = p_time;
			if (elapsed < delay)
				return;
			if (!started)
			{
				started = true;
				foreach (PropTween pt in props)
					pt.plugin.Begin(pt.property != null ? pt.property.GetValue(target) : pt.field.GetValue(target), pt.relative, out pt.from, out pt.to);
			}
			float time = elapsed - delay;
			int loop;
			float t;
			if (duration <= 0 || (loops >= 0 && time >= duration * loops))
			{
				isComplete = true;
				loop = Math.Max(loops, 1) - 1;
				t = 1;
			}
			else
			{
				loop = (int)(time / duration);
				t = (time - loop * duration) / duration;
			}
			float offset = 0;
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
				t = 1 - t;
			else if (loopType == LoopType.Incremental)
				offset = loop;
			float e = Ease(t) + offset;
			foreach (PropTween pt in props)
			{
				if (pt.property != null)
					pt.property.SetValue(target, pt.plugin.Value(pt.property.GetValue(target), pt.from, pt.to, e));
				else
					pt.field.SetValue(target, pt.plugin.Value(pt.field.GetValue(target), pt.from, pt.to, e));
			}
			if (onUpdate != null)
				onUpdate();
		}

		float Ease(float t)
		{
			if (!easeSet)
				return 1 - (1 - t) * (1 - t);
			switch (easeType)
			{
				case EaseType.EaseInQuad:
					return t * t;
				case EaseType.EaseInOutQuad:
					return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
				case EaseType.EaseInCubic:
					return t * t * t;
				case EaseType.EaseOutCubic:
					return 1 - (1 - t) * (1 - t) * (1 - t);
				case EaseType.EaseInOutCubic:
					return t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
				case EaseType.EaseInBack:
					return t * t * (2.70158f * t - 1.70158f);
				default:
					return t;
			}
		}

		internal override bool HasTarget(object p_target)
		{
			return ReferenceEquals(target, p_target);
		}

		internal override bool TargetDestroyed()
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return !ReferenceEquals(o, null) && o == null;
		}
	}
}
