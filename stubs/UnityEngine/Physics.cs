// Stand-in for the Unity engine: Physics ray casts and overlap tests against box and sphere colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }

		// The nearest hit among enabled colliders on active objects in the mask's layers.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool any = false;
			foreach (Collider c in Colliders(layerMask))
			{
				RaycastHit h;
				if (c.Cast(ray, out h, distance) && (!any || h.distance < hitInfo.distance))
				{
					hitInfo = h;
					any = true;
				}
			}
			return any;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				RaycastHit h;
				if (c.Cast(ray, out h, distance)) hits.Add(h);
			}
			// Hits are sorted nearest first here, so hits at 5 and 2 come back as 2 then 5, while
			// Unity returns RaycastAll's hits in no defined order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			foreach (Collider c in Colliders(layerMask))
				if (c.Overlaps(position, radius)) return true;
			return false;
		}

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (Collider c in Engine.Live<Collider>())
				if (c.enabled && (layerMask & (1 << c.go.layer)) != 0) yield return c;
		}

		// Slab test of a ray against an axis-aligned box; an origin inside the box is no hit.
		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
		{
			double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity;
			t = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				double t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { double s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmin < 0) return false;
			t = (float)tmin;
			return true;
		}
	}

	public class Collider : Component
	{
		bool enabledFlag = true;

		public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }

		// World-space box around the collider (scale and rotation applied).
		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds() { return ToWorld(LocalBox(), transform.localToWorldMatrix); }

		// The axis-aligned box around a local box's eight corners in world space.
		internal static Bounds ToWorld(Bounds local, Matrix4x4 m)
		{
			Vector3 lo = local.min, hi = local.max;
			Bounds b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
			return b;
		}

		internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.zero); }
		internal virtual bool Cast(Ray ray, out RaycastHit hit, float distance) { hit = new RaycastHit(); return false; }
		internal virtual bool Overlaps(Vector3 point, float radius) { return false; }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBox() { return new Bounds(center, size); }

		internal override bool Cast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit();
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
			Bounds b = LocalBox();
			float t;
			if (!Physics.RayBox(o, d, b.min, b.max, out t) || t > distance) return false;
			hit.m_collider = this;
			hit.distance = t;
			hit.point = ray.GetPoint(t);
			return true;
		}

		internal override bool Overlaps(Vector3 point, float radius)
		{
			Bounds b = LocalBox();
			Vector3 local = transform.InverseTransformPoint(point);
			Vector3 closest = Vector3.Min(Vector3.Max(local, b.min), b.max);
			return (transform.TransformPoint(closest) - point).sqrMagnitude <= radius * radius;
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * radius * 2f); }

		internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius() * 2f); }

		internal override bool Cast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit();
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius();
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
			if (cc <= 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f || t > distance) return false;
			hit.m_collider = this;
			hit.distance = t;
			hit.point = ray.GetPoint(t);
			return true;
		}

		internal override bool Overlaps(Vector3 point, float r)
		{
			float sum = WorldRadius() + r;
			return (transform.TransformPoint(center) - point).sqrMagnitude <= sum * sum;
		}
	}
}
