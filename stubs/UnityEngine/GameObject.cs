// Stand-in for the Unity engine: GameObject (components, activity, layers, tags, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool isAsset;
		internal bool dying;
		int layerValue;
		string tagValue = "Untagged";
		Transform tr;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			tr = new Transform();
			Attach(tr);
		}

		public Transform transform { get { return tr; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public int layer
		{
			get { return layerValue; }
			set
			{
				if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
				layerValue = value;
			}
		}

		public string tag
		{
			get { return tagValue; }
			set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTransform)
					if (!t.gameObject.activeSelfFlag) return false;
				return true;
			}
		}

		// Awake/OnEnable or OnDisable run at once for the components whose activity changes.
		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			Engine.ActivityChanged(this, was);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			Engine.components.Add(c);
			if (c is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			Engine.Wake(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() where T : Component { return Engine.Collect<T>(this, typeof(T), false, true, false); }

		public T[] GetComponentsInChildren<T>() where T : Component { return Engine.Collect<T>(this, typeof(T), true, false, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return Engine.Collect<T>(this, typeof(T), true, includeInactive, false); }

		public T GetComponentInParent<T>() where T : Component
		{
			T[] all = Engine.Collect<T>(this, typeof(T), false, false, true);
			return all.Length > 0 ? all[0] : null;
		}

		// By name, or by a path of names ("a/b/c"; a leading '/' starts at a root), among active scene objects.
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			bool fromRoot = name.StartsWith("/");
			string last = parts[parts.Length - 1];
			foreach (GameObject go in Engine.ActiveObjects())
			{
				if (go.name != last) continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for (; i >= 0 && parts[i].Length > 0; i--)
				{
					t = t.parentTransform;
					if (t == null || t.name != parts[i]) break;
				}
				if (i >= 0 && parts[i].Length > 0) continue;
				if (fromRoot && t.parentTransform != null) continue;
				return go;
			}
			return null;
		}

	}
}
