using System;

/// <summary>
/// A sound of the sound tables: id0 the table row (0 global, n chapter n), id1 the sound. The
/// default (0,0) is the silence slot.
/// </summary>
[Serializable]
public struct SoundID {
	public int id0;
	public int id1;

	public static SoundID Create(int id0, int id1) {
		SoundID id = new SoundID();
		id.id0 = id0;
		id.id1 = id1;
		return id;
	}

	public static SoundID Create(SoundType type) {
		return Create(0, (int)type);
	}

	public static SoundID Silence() {
		return Create(0, 0);
	}
}
