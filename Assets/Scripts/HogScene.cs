/*
 * Names a scene by chapter, scene and suffix, with value equality, null-safe == and != operators,
 * text such as 03_12_01, and parsing from that text. HogSceneDefinition is the serializable form
 * and converts to it when used.
 */
using UnityEngine;

using System;

[Serializable]
public class HogSceneDefinition
{
	public int chapter;
	public int scene;
	public int suffix;

	public HogScene Scene
	{get{return new HogScene(chapter, scene, suffix);}}

	public static implicit operator  HogScene(HogSceneDefinition def)
	{
		return new HogScene(def.chapter, def.scene, def.suffix);
	}
}

public class HogScene
{
	public readonly int chapter;
	public readonly int scene;
	public readonly int suffix;

	public HogScene(HogScene other)
	{
		this.chapter = other.chapter;
		this.scene = other.scene;
		this.suffix = other.suffix;
	}

	public HogScene(int _chapter, int _scene, int _suffix)
	{
		this.chapter = _chapter;
		this.scene = _scene;
		this.suffix = _suffix;
	}

	/// <summary>
	/// Packs the fields, so 1, 2, 3 gives 0x010203, then XORs SessionId. Equal scenes match within
	/// a run.
	/// </summary>
	public override int GetHashCode ()
	{
		return ((chapter << 16) | (scene << 8) | suffix) ^ HelperFuncs.SessionId;
	}

	public override bool Equals (object obj)
	{
		HogScene other = obj as HogScene;
		if (other == null)
		{
			return false;
		}

		return this.chapter == other.chapter && this.scene == other.scene && this.suffix == other.suffix;
	}

	/// <summary>
	/// Reads characters 0-1, 3-4 and 6-7 as numbers, so 03_12_01 gives 3, 12, 1. Separators are not
	/// checked, a non-number returns null, and fewer than eight characters throws.
	/// </summary>
	public static HogScene Parse(string str)
	{
		str = str.ToLower();
		int temp;

		int chapter, scene, suffix;
		if (Int32.TryParse(str.Substring(0, 2), out temp))
		{
			chapter = temp;
		}
		else
		{
			return null;
		}
		if (Int32.TryParse(str.Substring(3, 2), out temp))
		{
			scene = temp;
		}
		else
		{
			return null;
		}
		if (Int32.TryParse(str.Substring(6, 2), out temp))
		{
			suffix = temp;
		}
		else
		{
			return null;
		}

		return new HogScene(chapter, scene, suffix);
	}

	public override string ToString ()
	{
		return string.Format("{0:00}_{1:00}_{2:00}", chapter, scene, suffix);
	}

	public static bool operator == (HogScene a, HogScene b)
	{
		if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
		{
			return true;
		}
		if (!ReferenceEquals(a, null))
		{
			return a.Equals(b);
		}
		return b.Equals(a);
	}

	public static bool operator != (HogScene a, HogScene b)
	{
		if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
		{
			return false;
		}
		if (!ReferenceEquals(a, null))
		{
			return !a.Equals(b);
		}
		return !b.Equals(a);
	}
}
