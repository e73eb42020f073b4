// Stand-in for the Unity engine: Instantiate's deep copy of an object tree with its components and field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly object Skip = new object();

		internal static Object Instantiate(Object original)
		{
			if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).go : null);
			if (src == null) return original.CloneAsset();

			// Objects first, then the field values, so references inside the tree point at the copies.
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			Transform ct = copy.transform;
			ct.lpos = src.transform.position;
			ct.lrot = src.transform.rotation;
			foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
			{
				Component from = p.Key as Component;
				if (from == null || from is Transform) continue;
				Component to = (Component)p.Value;
				if (from is Behaviour) ((Behaviour)to).enabledFlag = ((Behaviour)from).enabledFlag;
				CopyFields(from, to, from.GetType(), map);
				to.AfterClone(from);
			}
			if (copy.activeInHierarchy) ActivateTree(copy);
			return (Object)map[original];
		}

		static void ActivateTree(GameObject go)
		{
			Engine.ActivityChanged(go, false);
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			go.activeSelfFlag = src.activeSelfFlag;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.lpos = src.transform.lpos;
			go.transform.lrot = src.transform.lrot;
			go.transform.lscale = src.transform.lscale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.parentTransform = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}

		// The instance fields a copy takes: the script's own and its bases' (private ones too), not the
		// engine's bookkeeping, not readonly or [NonSerialized] ones.
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			if (fieldCache.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			// Unity's Instantiate copies only public fields and fields marked SerializeField, so a
			// plain private field there comes out at its initial value. This copies it too.
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) list.Add(f);
			result = list.ToArray();
			fieldCache[type] = result;
			return result;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(type))
			{
				object v = CopyValue(f.GetValue(from), map);
				if (v != Skip) f.SetValue(to, v);
			}
		}

		// Engine objects are remapped into the copy when they belong to the copied tree; arrays, lists,
		// structs and [Serializable] classes of the game are copied; anything else keeps the copy's own value.
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object)
			{
				object m;
				return map.TryGetValue(v, out m) ? m : v;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			object done;
			if (!t.IsValueType && map.TryGetValue(v, out done)) return done;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array c = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = c;
				for (int i = 0; i < a.Length; i++)
				{
					object e = CopyValue(a.GetValue(i), map);
					c.SetValue(e == Skip ? null : e, i);
				}
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				map[v] = l;
				foreach (object e in (IList)v)
				{
					object ce = CopyValue(e, map);
					l.Add(ce == Skip ? null : ce);
				}
				return l;
			}
			if (t.IsValueType)
			{
				if (t.Namespace == "UnityEngine" || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
				object boxed = RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, boxed, t, map);
				return boxed;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System")))
			{
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				// The copy is registered before its fields are filled. An object shared by two
				// fields, or one that refers back to itself, is therefore copied once and stays
				// shared. Unity's serializer instead writes a separate copy for each field and
				// keeps no shared references.
				map[v] = copy;
				CopyFields(v, copy, t, map);
				return copy;
			}
			return Skip;
		}
	}
}
