/// <summary>
/// The loaded strings, indexed [file][string] as StringsHelper reads them, and the ids of the
/// global strings that the service popups draw.
/// </summary>
public static class TextMessageDB {
	public static string[][] strings = new string[0][];

	public static class IDs {
		public const int Yes = 10;
		public const int No = 11;
		public const int SETTINGS_CAPTION = 12;
		public const int SFX_VOLUME = 13;
		public const int MUSIC_VOLUME = 14;
		public const int FULLSCREEN = 15;
		public const int WIDESCREEN = 16;
		public const int SYSTEM_CURSOR = 17;
		public const int TUTORIAL = 18;
		public const int ADVANCED_MODE = 19;
		public const int RETURN_TO_MENU = 20;
		public const int SETTINGS_PLAY = 21;
		public const int CLOSE_POPUP = 22;
		public const int PROMO_CAPTION = 23;
	}
}
