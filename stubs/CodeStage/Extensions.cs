// Replacement of the CodeStage helpers: extension methods for transforms, bounds, arrays, lists and floats.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CodeStage.Tools.Extensions
{
	public static class UnityExtensions
	{
		public static void SetLocalPositionX(this Transform transform, float x)
		{
			Vector3 p = transform.localPosition;
			p.x = x;
			transform.localPosition = p;
		}

		public static void SetLocalPositionY(this Transform transform, float y)
		{
			Vector3 p = transform.localPosition;
			p.y = y;
			transform.localPosition = p;
		}

		public static void SetLocalPositionZ(this Transform transform, float z)
		{
			Vector3 p = transform.localPosition;
			p.z = z;
			transform.localPosition = p;
		}

		public static void SetPositionZ(this Transform transform, float z)
		{
			Vector3 p = transform.position;
			p.z = z;
			transform.position = p;
		}

		/// <summary>True when content lies wholly inside container.</summary>
		public static bool Contains(this Bounds container, Bounds content)
		{
			return container.Contains(content.min) && container.Contains(content.max);
		}
	}

	public static class ArrayExtensions
	{
		/// <summary>Shuffles an array or a list in place.</summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T t = list[i];
				list[i] = list[j];
				list[j] = t;
			}
		}

		/// <summary>Returns the first element and moves the others one place forward, leaving default in the last place.</summary>
		public static T Shift<T>(this T[] array)
		{
			if (array.Length == 0)
				return default(T);
			T first = array[0];
			Array.Copy(array, 1, array, 0, array.Length - 1);
			array[array.Length - 1] = default(T);
			return first;
		}
	}

	public static class ListExtensions
	{
		public static T RemoveLastAndReturn<T>(this List<T> list)
		{
			T last = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return last;
		}

		/// <summary>Removes the last count elements and returns them in list order.</summary>
		public static T[] RemoveLastItemsAndReturn<T>(this List<T> list, int count)
		{
			T[] items = list.GetRange(list.Count - count, count).ToArray();
			list.RemoveRange(list.Count - count, count);
			return items;
		}
	}

	public static class FloatExtensions
	{
		/// <summary>Equal within 0.001.</summary>
		public static bool EqualsInaccurate(this float value, float other)
		{
			return Math.Abs(value - other) < 0.001f;
		}
	}
}
