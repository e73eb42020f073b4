/*
 * Holds the player's saved settings (cursor, screen, volumes and profiles); NewConfigParams builds
 * the first-run defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ConfigParams
{
	public bool systemCursor;
	public bool fullScreen = true;
	public bool wideScreen = true;
	public int sfxVolume = 75;
	public int musicVolume = 75;
	public bool advancedMode;
	public int currentProfile = -1;
	public KeyValuePair<string, Guid>[] profiles;
	public bool firstTime = false;
	public static ConfigParams NewConfigParams()
	{
		var ret = new ConfigParams();
		ret.profiles = new KeyValuePair<string, Guid>[GameDataGlobals.profilesCount];
		// Every slot starts with a null name and Guid.Empty; slot 0 is then given a name and a
		// fresh Guid and selected. GameDataGlobals.profilesCount must be at least 1, or the write
		// to slot 0 throws.
		for(int i = 0; i < GameDataGlobals.profilesCount; i++) ret.profiles[i] = new KeyValuePair<string, Guid>(null, Guid.Empty);
		ret.profiles[0] = new KeyValuePair<string, Guid>("Player 1", HelperFuncs.GenerateGuid());
		ret.currentProfile = 0;
		ret.firstTime = true;
		return ret;
	}
}
