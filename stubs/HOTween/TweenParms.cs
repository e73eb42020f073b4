// Replacement of the HOTween tweening library: tween and sequence parameters, ease and loop types, callbacks.
using System.Collections.Generic;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInQuad,
		EaseInOutQuad,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInBack
	}

	public enum LoopType
	{
		Yoyo,
		Incremental
	}

	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}

	public class TweenEvent
	{
		public object[] parms { get; private set; }

		internal TweenEvent(object[] p_parms)
		{
			parms = p_parms;
		}
	}

	/// <summary>Settings of a tween; HOTween.To copies them, so one instance can be changed and reused.</summary>
	public class TweenParms
	{
		internal class PropParm
		{
			public string name;
			public ABSTweenPlugin plugin;
			public bool relative;
		}

		internal List<PropParm> props = new List<PropParm>();
		internal bool autoKill = true;
		internal bool easeSet;
		internal EaseType easeType;
		internal int loops = 1;
		internal LoopType loopType;
		internal float delay;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;
		internal TweenDelegate.TweenCallback onUpdate;

		public TweenParms AutoKill(bool p_active)
		{
			autoKill = p_active;
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeSet = true;
			easeType = p_easeType;
			return this;
		}

		/// <summary>-1 loops forever.</summary>
		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			loops = p_loops;
			loopType = p_loopType;
			return this;
		}

		public TweenParms Delay(float p_delay)
		{
			delay = p_delay;
			return this;
		}

		public TweenParms Prop(string p_propName, object p_endValOrPlugin)
		{
			return Prop(p_propName, p_endValOrPlugin, false);
		}

		/// <summary>Adds a field or property to tween, to a plugin or a plain Vector3 end value.</summary>
		public TweenParms Prop(string p_propName, object p_endValOrPlugin, bool p_isRelative)
		{
			ABSTweenPlugin plugin = p_endValOrPlugin as ABSTweenPlugin;
			if (plugin == null)
				plugin = new PlugVector3((Vector3)p_endValOrPlugin);
			PropParm p = new PropParm();
			p.name = p_propName;
			p.plugin = plugin;
			p.relative = p_isRelative || plugin.isRelative;
			props.Add(p);
			return this;
		}

		/// <summary>Replaces the tweened fields and properties; the other settings stay.</summary>
		public TweenParms NewProp(string p_propName, object p_endValOrPlugin)
		{
			props = new List<PropParm>();
			return Prop(p_propName, p_endValOrPlugin);
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			onCompleteWParms = null;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			onComplete = null;
			onCompleteWParms = p_function;
			onCompleteParms = p_funcParms;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
		{
			onUpdate = p_function;
			return this;
		}
	}

	public class SequenceParms
	{
		internal bool autoKill = true;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;
		internal TweenDelegate.TweenCallback onUpdate;

		public SequenceParms AutoKill(bool p_active)
		{
			autoKill = p_active;
			return this;
		}

		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			onCompleteWParms = null;
			return this;
		}

		public SequenceParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			onComplete = null;
			onCompleteWParms = p_function;
			onCompleteParms = p_funcParms;
			return this;
		}

		public SequenceParms OnUpdate(TweenDelegate.TweenCallback p_function)
		{
			onUpdate = p_function;
			return this;
		}
	}
}
