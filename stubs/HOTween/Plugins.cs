// Replacement of the HOTween tweening library: the plugins that tween Vector3, one Vector3 axis, Color and Quaternion values.
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	/// <summary>An end value and the way to tween towards it.</summary>
	public abstract class ABSTweenPlugin
	{
		internal readonly object endVal;
		internal readonly bool isRelative;

		protected ABSTweenPlugin(object p_endVal, bool p_isRelative)
		{
			endVal = p_endVal;
			isRelative = p_isRelative;
		}

		/// <summary>From the current value, the values to tween from and to (relative: the end value is added).</summary>
		internal abstract void Begin(object current, bool relative, out object from, out object to);

		/// <summary>The value at eased position e (0 = from, 1 = to; below 0 or above 1 overshoots), given the current one.</summary>
		internal abstract object Value(object current, object from, object to, float e);

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float e)
		{
			return a + (b - a) * e;
		}
	}

	public class PlugVector3 : ABSTweenPlugin
	{
		public PlugVector3(Vector3 p_endVal) : base(p_endVal, false)
		{
		}

		internal override void Begin(object current, bool relative, out object from, out object to)
		{
			Vector3 s = (Vector3)current;
			from = s;
			to = relative ? s + (Vector3)endVal : (Vector3)endVal;
		}

		internal override object Value(object current, object from, object to, float e)
		{
			return Lerp((Vector3)from, (Vector3)to, e);
		}
	}

	public class PlugColor : ABSTweenPlugin
	{
		public PlugColor(Color p_endVal) : base(p_endVal, false)
		{
		}

		internal override void Begin(object current, bool relative, out object from, out object to)
		{
			Color s = (Color)current;
			Color v = (Color)endVal;
			from = s;
			to = relative ? new Color(s.r + v.r, s.g + v.g, s.b + v.b, s.a + v.a) : v;
		}

		internal override object Value(object current, object from, object to, float e)
		{
			Color a = (Color)from;
			Color b = (Color)to;
			return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	using Holoville.HOTween.Plugins.Core;

	/// <summary>
	/// Tweens a Quaternion through its Euler angles: a Vector3 end value turns by exactly those
	/// angles (so 0 to 360 is a full turn), a Quaternion end value by the shorter way on each axis.
	/// </summary>
	public class PlugQuaternion : ABSTweenPlugin
	{
		public PlugQuaternion(Quaternion p_endVal) : base(p_endVal, false)
		{
		}

		public PlugQuaternion(Vector3 p_endVal) : base(p_endVal, false)
		{
		}

		public PlugQuaternion(Vector3 p_endVal, bool p_isRelative) : base(p_endVal, p_isRelative)
		{
		}

		internal override void Begin(object current, bool relative, out object from, out object to)
		{
			Vector3 s = ((Quaternion)current).eulerAngles;
			from = s;
			if (endVal is Vector3)
			{
				to = relative ? s + (Vector3)endVal : (Vector3)endVal;
			}
			else
			{
				Vector3 d = ((Quaternion)endVal).eulerAngles - s;
				to = s + new Vector3(Shorter(d.x), Shorter(d.y), Shorter(d.z));
			}
		}

		static float Shorter(float angle)
		{
			angle %= 360;
			if (angle > 180)
				return angle - 360;
			if (angle <= -180)
				return angle + 360;
			return angle;
		}

		internal override object Value(object current, object from, object to, float e)
		{
			return Quaternion.Euler(Lerp((Vector3)from, (Vector3)to, e));
		}
	}

	/// <summary>Tweens only one axis of a Vector3 (PlugVector3Y, PlugVector3Z).</summary>
	public abstract class PlugVector3Axis : ABSTweenPlugin
	{
		readonly int axis;

		internal PlugVector3Axis(float p_endVal, int p_axis) : base(p_endVal, false)
		{
			axis = p_axis;
		}

		internal override void Begin(object current, bool relative, out object from, out object to)
		{
			float s = ((Vector3)current)[axis];
			from = s;
			to = relative ? s + (float)endVal : (float)endVal;
		}

		internal override object Value(object current, object from, object to, float e)
		{
			Vector3 v = (Vector3)current;
			v[axis] = (float)from + ((float)to - (float)from) * e;
			return v;
		}
	}

	/// <summary>Tweens only the y of a Vector3.</summary>
	public class PlugVector3Y : PlugVector3Axis
	{
		public PlugVector3Y(float p_endVal) : base(p_endVal, 1)
		{
		}
	}

	/// <summary>Tweens only the z of a Vector3.</summary>
	public class PlugVector3Z : PlugVector3Axis
	{
		public PlugVector3Z(float p_endVal) : base(p_endVal, 2)
		{
		}
	}
}
