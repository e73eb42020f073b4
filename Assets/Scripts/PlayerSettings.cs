/// <summary> The player's sound settings as the sound channels read them; GameConfig creates it. </summary>
public class PlayerSettings {
	public static PlayerSettings Instance = null;

	public PlayerSettings() {
		Instance = this;
	}

	/// <summary> The same effect volume that AudioManager re-applies, so a new effect starts at it. </summary>
	public float EffectsVolume {
		get { return GameConfig.Instance.audioEffectVolume; }
	}
}
