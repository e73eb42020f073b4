// Replacement of the HOTween tweening library: the static entry points and the frame loop that steps every tween.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public class HOTween
	{
		static readonly List<ABSTweenComponent> tweens = new List<ABSTweenComponent>();
		static Core.HOTweenRunner runner;

		/// <summary>Tweens and sequences that are playing.</summary>
		public static int totTweens
		{
			get
			{
				int n = 0;
				foreach (ABSTweenComponent c in tweens)
					if (!c.isPaused && !c.isComplete)
						n++;
				return n;
			}
		}

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener t = new Tweener(p_target, p_duration, p_parms);
			Add(t);
			return t;
		}

		/// <summary>Removes every tween of the target, also from sequences, without calling OnComplete.</summary>
		public static int Kill(object p_target)
		{
			int n = 0;
			foreach (ABSTweenComponent c in tweens.ToArray())
			{
				if (c.HasTarget(p_target))
				{
					tweens.Remove(c);
					n++;
				}
				else
				{
					n += c.KillChildren(p_target);
				}
			}
			return n;
		}

		public static bool IsTweening(object p_target)
		{
			foreach (ABSTweenComponent c in tweens)
				if (!c.isPaused && !c.isComplete && c.IsTweening(p_target))
					return true;
			return false;
		}

		internal static void Add(ABSTweenComponent c)
		{
			if (runner == null)
			{
				// A destroyed runner means the engine was reset, and its tweens went with it.
				tweens.Clear();
				GameObject go = new GameObject();
				go.name = "HOTween";
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Core.HOTweenRunner>();
			}
			tweens.Add(c);
		}

		internal static void Remove(ABSTweenComponent c)
		{
			tweens.Remove(c);
		}

		// Steps every playing tween, drops the finished ones, then calls their OnComplete.
		internal static void Update(float dt)
		{
			List<ABSTweenComponent> done = new List<ABSTweenComponent>();
			foreach (ABSTweenComponent c in tweens.ToArray())
			{
				if (!tweens.Contains(c))
					continue;
				if (c.TargetDestroyed())
				{
					tweens.Remove(c);
					continue;
				}
				if (c.isPaused || c.isComplete)
					continue;
				c.Step(dt);
				if (c.isComplete)
				{
					done.Add(c);
					if (c.autoKill)
						tweens.Remove(c);
				}
			}
			foreach (ABSTweenComponent c in done)
				c.Complete();
		}
	}
}

namespace Holoville.HOTween.Core
{
	/// <summary>Hidden object whose Update advances all tweens by the frame time.</summary>
	internal class HOTweenRunner : MonoBehaviour
	{
		void Update()
		{
			HOTween.Update(Time.deltaTime);
		}
	}
}
