/// <summary> Named global sounds; the value is the id1 of the sound in file 0. </summary>
public enum SoundType {
	MENU_CLICK = 5
}
