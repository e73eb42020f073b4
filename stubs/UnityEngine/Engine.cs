// Stand-in for the Unity engine: the object registry, the messages found by name, invokes, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static GameObject hovered;

		class InvokeEntry
		{
			public MonoBehaviour target;
			public MethodInfo method;
			public float time;
		}

		enum Phase { Fixed, Normal, End }

		// ---- messages ----

		// The parameterless method of that name, private or public, declared by the script or a base of it.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			methods[key] = m;
			return m;
		}

		static object Call(Object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}

		// Sends a message; an IEnumerator result runs as a coroutine when asked (Start, Main, OnMouse*).
		internal static void Send(MonoBehaviour mb, string name, bool coroutine)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return;
			IEnumerator e = Call(mb, m, null) as IEnumerator;
			if (coroutine && e != null && !mb.destroyed) StartCoroutine(mb, e);
		}

		// ---- activity ----

		static bool ShouldLive(Behaviour b)
		{
			GameObject go = b.go;
			return !b.destroyed && b.awoken && b.enabledFlag && !go.isAsset && !go.dying && go.activeInHierarchy;
		}

		internal static void UpdateLive(Behaviour b)
		{
			if (b.go == null) return;
			bool should = ShouldLive(b);
			if (should == b.live) return;
			b.live = should;
			MonoBehaviour mb = b as MonoBehaviour;
			if (should)
			{
				b.EngineEnable();
				if (mb != null) Send(mb, "OnEnable", false);
			}
			else
			{
				b.EngineDisable();
				if (mb != null) Send(mb, "OnDisable", false);
			}
		}

		// Awake once (when the object is active in the scene), then OnEnable.
		internal static void Wake(Component c)
		{
			GameObject go = c.go;
			if (c.destroyed || go.isAsset || go.dying || !go.activeInHierarchy) return;
			if (!c.awoken)
			{
				c.awoken = true;
				c.EngineAwake();
				if (c is MonoBehaviour) Send((MonoBehaviour)c, "Awake", false);
			}
			if (c is Behaviour) UpdateLive((Behaviour)c);
		}

		internal static void ActivityChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was == now) return;
			if (now) Activate(go);
			else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			if (go.destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) Wake(c);
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelfFlag) Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is Behaviour) UpdateLive((Behaviour)c);
				if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, co => true);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelfFlag) Deactivate(child.gameObject);
		}

		// ---- destruction ----

		internal static void DestroyLater(Object obj)
		{
			if ((object)obj == null) return;
			pendingDestroy.Add(obj);
		}

		static void FlushDestroyed()
		{
			Object[] due = pendingDestroy.ToArray();
			pendingDestroy.Clear();
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject) DestroyObject((GameObject)obj);
			else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
			else if (obj is Component) DestroyComponent((Component)obj);
			else
			{
				obj.destroyed = true;
				Resources.Forget(obj);
			}
		}

		static void DestroyComponent(Component c)
		{
			c.destroyed = true;
			if (c is Behaviour && ((Behaviour)c).live)
			{
				Behaviour b = (Behaviour)c;
				b.live = false;
				b.EngineDisable();
				if (b is MonoBehaviour) Send((MonoBehaviour)b, "OnDisable", false);
			}
			if (c is MonoBehaviour && c.awoken) Send((MonoBehaviour)c, "OnDestroy", false);
			c.go.components.Remove(c);
		}

		static void DestroyObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Subtree(go, tree, true);
			foreach (GameObject g in tree) g.dying = true;
			foreach (GameObject g in tree)
				foreach (Component c in g.components.ToArray())
					if (c is Behaviour) UpdateLive((Behaviour)c);
			foreach (GameObject g in tree)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour && c.awoken && !c.destroyed) Send((MonoBehaviour)c, "OnDestroy", false);
			foreach (GameObject g in tree)
			{
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
			Transform p = go.transform.parentTransform;
			if (p != null) p.children.Remove(go.transform);
			go.transform.parentTransform = null;
			if (go == hovered) hovered = null;
		}

		internal static void Subtree(GameObject go, List<GameObject> into, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			into.Add(go);
			foreach (Transform child in go.transform.children) Subtree(child.gameObject, into, includeInactive);
		}

		// ---- queries ----

		internal static T[] Collect<T>(GameObject go, Type type, bool children, bool includeInactive, bool parents) where T : Component
		{
			List<GameObject> list = new List<GameObject>();
			if (children) Subtree(go, list, includeInactive);
			else if (parents)
			{
				for (Transform t = go.transform; t != null; t = t.parentTransform)
					if (includeInactive || t.gameObject.activeInHierarchy) list.Add(t.gameObject);
			}
			else list.Add(go);
			List<T> found = new List<T>();
			foreach (GameObject g in list)
				foreach (Component c in g.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add((T)c);
			return found.ToArray();
		}

		internal static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && !go.isAsset && go.activeInHierarchy) yield return go;
		}

		internal static IEnumerable<Object> SceneObjects(Type type)
		{
			foreach (GameObject go in ActiveObjects())
			{
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static IEnumerable<T> Live<T>() where T : Component
		{
			foreach (Component c in components.ToArray())
			{
				T t = c as T;
				if (t == null || c.destroyed || c.go.isAsset || c.go.dying || !c.go.activeInHierarchy) continue;
				if (c is Behaviour && !((Behaviour)c).enabledFlag) continue;
				yield return t;
			}
		}

		// ---- invokes ----

		internal static void AddInvoke(MonoBehaviour mb, string name, float time)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			invokes.Add(new InvokeEntry { target = mb, method = m, time = Time.time + time });
		}

		static void RunInvokes()
		{
			List<InvokeEntry> due = invokes.FindAll(e => e.time <= Time.time);
			invokes.RemoveAll(e => e.time <= Time.time);
			due.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (InvokeEntry e in due)
				if (!e.target.destroyed) Call(e.target, e.method, null);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.destroyed || !mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = mb };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		// Runs the coroutine up to its next yield.
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.done) return;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.wait = y;
				co.waitFrame = Time.frameCount;
				if (y is WaitForSeconds) co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			if (co.done) return;
			co.done = true;
			co.stack.Clear();
			coroutines.Remove(co);
			foreach (Coroutine w in coroutines.ToArray())
				if (!w.done && w.wait == co && Running(w)) Step(w);
		}

		static bool Running(Coroutine co)
		{
			return !co.owner.destroyed && co.owner.go.activeInHierarchy && !co.owner.go.dying;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.owner == (object)mb && !co.done && match(co)) Finish(co);
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.wait;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed && Time.frameCount > co.waitFrame;
			if (w is WaitForEndOfFrame) return phase == Phase.End;
			if (phase != Phase.Normal) return false;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (Time.frameCount <= co.waitFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.waitUntil;
			return true;
		}

		static void RunCoroutines(Phase phase)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!Running(co)) { Finish(co); continue; }
				if (Ready(co, phase)) Step(co);
			}
		}

		// ---- the frame ----

		static void ForLive(string message, Func<MonoBehaviour, bool> extra)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.live && !mb.destroyed && (extra == null || extra(mb))) Send(mb, message, false);
		}

		internal static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.NextFrame();
			GL.batches.Clear();
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.live || mb.started || mb.destroyed) continue;
				mb.started = true;
				Send(mb, "Start", true);
				if (!mb.destroyed) Send(mb, "Main", true);
			}
			RunCoroutines(Phase.Fixed);
			MouseEvents();
			ForLive("Update", mb => mb.started);
			RunInvokes();
			RunCoroutines(Phase.Normal);
			foreach (Component c in components.ToArray())
				if (!c.destroyed && c.awoken && (c is Behaviour ? ((Behaviour)c).live : c.go.activeInHierarchy && !c.go.dying)) c.EngineTick(Time.deltaTime);
			ForLive("LateUpdate", mb => mb.started);
			FlushDestroyed();
			List<Camera> cams = new List<Camera>(Live<Camera>());
			cams.Sort((a, b) => a.depth.CompareTo(b.depth));
			foreach (Camera cam in cams)
				ForLive("OnPostRender", mb => mb.go == cam.go);
			ForLive("OnGUI", null);
			RunCoroutines(Phase.End);
			FlushDestroyed();
			objects.RemoveAll(o => o.destroyed);
			components.RemoveAll(c => c.destroyed);
			behaviours.RemoveAll(c => c.destroyed);
		}

		// OnMouseEnter/OnMouseExit for the collider under the mouse, through the main camera.
		static void MouseEvents()
		{
			Camera cam = Camera.main;
			GameObject hit = null;
			RaycastHit h;
			if (cam != null && cam.pixelRect.Contains(Input.mousePosition)
				&& Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out h, cam.farClipPlane - cam.nearClipPlane, Physics.DefaultRaycastLayers))
				hit = h.collider.go;
			if (hit == hovered) return;
			GameObject old = hovered;
			hovered = hit;
			if (old != null)
				foreach (MonoBehaviour mb in old.GetComponents<MonoBehaviour>())
					if (mb.live) Send(mb, "OnMouseExit", true);
			if (hit != null)
				foreach (MonoBehaviour mb in hit.GetComponents<MonoBehaviour>())
					if (mb.live) Send(mb, "OnMouseEnter", true);
		}

		internal static void Reset()
		{
			// Teardown callbacks may create objects; those go too.
			for (int i = 0; i < 5; i++)
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && go.transform.parentTransform == null) DestroyNow(go);
			foreach (Component c in components) c.destroyed = true;
			foreach (GameObject go in objects) go.destroyed = true;
			foreach (Object o in pendingDestroy) o.destroyed = true;
			pendingDestroy.Clear();
			objects.Clear();
			components.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			hovered = null;
		}
	}
}
