/// <summary> One entry of a sounds XML: the file's base name and how it plays. </summary>
public class SoundFileDesc {
	public enum SndType {
		Effect,
		Loop,
		Ambient,
		Overlay
	}

	public string filename;
	public SndType type;

	public static SoundFileDesc Create(string filename, SndType type) {
		SoundFileDesc desc = new SoundFileDesc();
		desc.filename = filename;
		desc.type = type;
		return desc;
	}
}
