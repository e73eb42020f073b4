// Replacement of the HOTween tweening library: sequences of tweens, intervals and callbacks on one timeline.
using System.Collections.Generic;
using System.Linq;

namespace Holoville.HOTween
{
	public class Sequence : ABSTweenComponent
	{
		class Item
		{
			public float time;
			public ABSTweenComponent tween;
			public TweenDelegate.TweenCallback callback;
			public TweenDelegate.TweenCallbackWParms callbackWParms;
			public object[] parms;
			public bool done;
		}

		readonly List<Item> items = new List<Item>();
		float duration;

		/// <summary>A new sequence is paused until Play.</summary>
		public Sequence(SequenceParms p_parms)
		{
			Apply(p_parms);
			HOTween.Add(this);
		}

		void Apply(SequenceParms p)
		{
			isPaused = true;
			autoKill = p.autoKill;
			onComplete = p.onComplete;
			onCompleteWParms = p.onCompleteWParms;
			onCompleteParms = p.onCompleteParms;
			onUpdate = p.onUpdate;
		}

		/// <summary>Empties the sequence and applies the parameters again.</summary>
		public void Clear(SequenceParms p_parms)
		{
			items.Clear();
			duration = 0;
			elapsed = 0;
			isComplete = false;
			Apply(p_parms);
		}

		/// <summary>Runs the tween inside this sequence from the given time on.</summary>
		public float Insert(float p_time, ABSTweenComponent p_twMember)
		{
			HOTween.Remove(p_twMember);
			Item it = new Item();
			it.time = p_time;
			it.tween = p_twMember;
			items.Add(it);
			if (p_time + p_twMember.FullDuration > duration)
				duration = p_time + p_twMember.FullDuration;
			return duration;
		}

		public void InsertCallback(float p_time, TweenDelegate.TweenCallbackWParms p_callback, params object[] p_callbackParms)
		{
			Item it = new Item();
			it.time = p_time;
			it.callbackWParms = p_callback;
			it.parms = p_callbackParms;
			items.Add(it);
		}

		public float AppendCallback(TweenDelegate.TweenCallback p_callback)
		{
			Item it = new Item();
			it.time = duration;
			it.callback = p_callback;
			items.Add(it);
			return duration;
		}

		public float AppendInterval(float p_duration)
		{
			duration += p_duration;
			return duration;
		}

		internal override float FullDuration
		{
			get { return duration; }
		}

		internal override void Goto(float p_time)
		{
			elapsed = p_time < duration ? p_time : duration;
			foreach (Item it in items.OrderBy(i => i.time).ToList())
			{
				if (it.done || elapsed < it.time || !items.Contains(it))
					continue;
				if (it.tween == null)
				{
					it.done = true;
					if (it.callback != null)
						it.callback();
					else
						it.callbackWParms(new TweenEvent(it.parms));
				}
				else if (it.tween.TargetDestroyed())
				{
					it.done = true;
				}
				else
				{
					it.tween.Goto(elapsed - it.time);
					if (it.tween.isComplete)
					{
						it.done = true;
						it.tween.Complete();
					}
				}
			}
			if (onUpdate != null)
				onUpdate();
			if (elapsed >= duration)
				isComplete = true;
		}

		internal override bool IsTweening(object p_target)
		{
			foreach (Item it in items)
				if (!it.done && it.tween != null && it.tween.IsTweening(p_target))
					return true;
			return false;
		}

		internal override int KillChildren(object p_target)
		{
			return items.RemoveAll(it => it.tween != null && it.tween.HasTarget(p_target));
		}
	}
}
