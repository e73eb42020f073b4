using System;

/// <summary>
/// Names one string of the strings tables: id0 is the file (0 global, n chapter n) and id1 the
/// string in it. (0,0) names no string.
/// </summary>
[Serializable]
public class StringID {
	public int id0;
	public int id1;

	public static StringID Create(int id0, int id1) {
		StringID id = new StringID();
		id.id0 = id0;
		id.id1 = id1;
		return id;
	}
}
