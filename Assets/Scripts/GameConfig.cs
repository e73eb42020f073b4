using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's settings and its start. On Awake it loads the settings file, creates the logic and
/// the managers, loads the global XML, strings and sounds, the interface, and then the launcher
/// scene 00_00_00, whose ChapterLauncher goes on from its entry_point. It loads chapters and saves
/// (LoadAutosave), preloads scenes (ScenePreloadRoutine), writes a save on the arrival in a chapter
/// scene, and keeps the player's profiles and settings.
/// </summary>
public class GameConfig : MonoBehaviour, ISceneEventsReceiver {
	public static GameConfig Instance = null;

	[HideInInspector]
	public ConfigParams configParams;
	[HideInInspector]
	public ChapterConfig globalChapterConfig;
	[HideInInspector]
	public ChapterConfig currentChapterConfig;
	/// <summary> Set while saving must wait, from a return to the menu until the menu shows. </summary>
	[HideInInspector]
	public bool skipSave;

	public int newGameChapter = 1;
	public int saveBakCount = 3;
	public int hashSeed = 144;
	public int cachedScenesLimit = 6;
	public int hintPrioritySearchDepth = 3;
	public bool lowVPQuality = false;
	public float lowQualityVideoFpsLimit = 20f;

	// Messages and tooltips
	public float infoMsgSceneDelay = 3f;
	public float popUpMsgDelay = 2f;
	public float toolTipSceneDelay = 0.5f;
	public float toolTipInterfaceDelay = 0.5f;
	public float toolTipLifeTime = 3f;
	public float toolTipFadeTime = 0.3f;
	public bool tooltipFade = true;
	public Vector2 toolTipOffset = new Vector2(0f, 0.05f);
	public float toolTipSizeMultiplier = 1f;
	public StringsHelper currentSceneHintMessage = StringsHelper.Create(0, 30);

	// Scenes
	public float portalHoverInEffectTime = 0.3f;
	public float portalHoverOutEffectTime = 0.3f;
	public float sceneAutoCloseDelay = 1f;
	public float objectFadeTime = 0.5f;

	// Interface; zones in its virtual coordinates (interface camera units from the view's centre,
	// for a view 1 unit high)
	public float interfaceAutoHideDelay = 3f;
	public float interfaceManualHideDelay = 1f;
	public float buttonsShowHideTime = 0.3f;
	public float inventoryReleaseZone = -0.3f;
	public float inventoryActivateZone = -0.42f;
	public float topActivateZone = 0.42f;
	public float backActivateZone = -0.42f;
	public float inventoryZoneLength = 1f;
	/// <summary> One per GameDataGlobals.sourceAspects entry. </summary>
	public float[] backZoneLengthAspects = { 1.7777778f, 1.6f, 1.5f, 1.3333333f };
	public float inventoryObjScaleFactor = 1.3f;
	public float inventoryObjScaleTime = 0.2f;
	public float inventoryObjMoveTime = 0.4f;

	// Puzzles
	public float miniGameSkipChargeTime = 30f;
	public float iSpySkipChargeTime = 60f;
	public float iSpyHopEffectSpeed = 1f;
	public float iSpySkipFadeInterval = 0.3f;
	public float iSpyAfterSkipWaitDelay = 1f;
	public bool iSpyFastSkip = false;

	// Sound
	public float audioEffectVolume = 1f;
	public float audioEnvVolume = 0.7f;
	public float audioOvVolume = 1f;
	public float audioLoopVolume = 0.8f;
	public float audioMuteTime = 0.5f;
	public float dialogMusicTargetCoeff = 0.3f;
	public float dialogMusicFadeTime = 0.5f;
	public SoundID buttonPushSound = SoundID.Create(0, 5);
	public SoundID hintSound = SoundID.Create(0, 6);
	public SoundID iSpyActionSound = SoundID.Create(0, 7);
	public SoundID iSpyPickupSound = SoundID.Create(0, 8);

	private string interfaceBundle = GameDataGlobals.interfaceSceneNamePattern;
	private string inventoryBundle = GameDataGlobals.inventorySceneNamePattern;
	private string startTrigger;

	public Vector2 ToolTipOffset {
		get { return toolTipOffset; }
	}

	public float ToolTipSizeMultiplier {
		get { return toolTipSizeMultiplier; }
	}

	void Awake() {
		Instance = this;
		DontDestroyOnLoad(gameObject);

		configParams = GameDataManager.LoadConfigParams();

		new LogicalUnitProcessor();
		new PlayerSettings();
		new AssetLoader();
		new SceneEventProcessor();
		new CloseupEventProcessor();
		new NavManager();
		new CursorManager();
		new FontManager();
		CreateManager<PerformanceManager>();
		CreateManager<SimpleTweener>();
		CreateManager<ObjectFader>();
		CreateManager<ExtDataLoadManager>();
		CreateManager<TheoraPlugin>();
		CreateManager<VideoManager>();
		CreateManager<SceneActivator>();
		CreateManager<CloseupActivator>();

		globalChapterConfig = new ChapterConfig();
		string inventory = null;
		LoadXmlData(0, globalChapterConfig, true, ref interfaceBundle, ref inventory, ref startTrigger);
		startTrigger = null;

		ApplyScreen();
		ChangeCursor(configParams.systemCursor);
		ApplyVolume(configParams.musicVolume, configParams.sfxVolume);
		UpdateSaveFound();

		LoadInterface();
		if(HintManager.Instance != null)
			HintManager.Instance.Reactivate();

		SceneEventProcessor.Instance.AddEventsReceiver(this);
		AssetLoader.Instance.LoadScene(new HogScene(0, 0, 0), false, false);
	}

	private T CreateManager<T>() where T : Component {
		GameObject go = new GameObject(typeof(T).Name);
		DontDestroyOnLoad(go);
		return go.AddComponent<T>();
	}

	#region Data

	private KeyValuePair<string, Guid> CurrentProfile {
		get { return configParams.profiles[configParams.currentProfile]; }
	}

	/// <summary> A text file of StreamingAssets, or null. </summary>
	private static string ReadText(string url) {
		StAsTextItem item = new StAsTextItem(url, string.Empty);
		string text = item.Text;
		item.Flush();
		return text;
	}

	/// <summary>
	/// Loads the XML of chapter index (0 global) into the logic and config, and the global and this
	/// chapter's strings into TextMessageDB. The sound table is returned for AudioManager.DoCache.
	/// </summary>
	private bool LoadXmlData(int index, ChapterConfig config, bool isGlobal, ref string ifaceBundle, ref string invBundle, ref string trigger,
		out SoundFileDesc[][] sounds) {

		LogicalUnitProcessor lup = LogicalUnitProcessor.Instance;
		string xml = ReadText(GameDataGlobals.GetChapterXmlUrl(index));
		bool result = xml != null && GameDataManager.LoadChapter(xml, ReadText(GameDataGlobals.ChapterXsdUrl), config, lup.units,
			lup.standaloneUnitChanges, lup.chainedUnitChanges, ref ifaceBundle, ref invBundle, ref trigger, isGlobal);

		List<List<string>> strings = new List<List<string>>();
		foreach(int i in index > 0 ? new int[] { 0, index } : new int[] { 0 }) {
			xml = ReadText(GameDataGlobals.GetStringsXmlUrl(i, lup.langCode));
			result &= xml != null && GameDataManager.LoadStrings(xml, ReadText(GameDataGlobals.StringsXsdUrl), strings);
		}
		TextMessageDB.strings = GameDataManager.SetStrings(strings);

		List<List<SoundFileDesc>> soundList = new List<List<SoundFileDesc>>();
		xml = ReadText(GameDataGlobals.GetSoundsXmlUrl(index));
		result &= xml != null && GameDataManager.LoadSounds(xml, ReadText(GameDataGlobals.SoundsXsdUrl), soundList);
		sounds = GameDataManager.SetSounds(soundList, lup.langCode);
		return result;
	}

	private bool LoadXmlData(int index, ChapterConfig config, bool isGlobal, ref string ifaceBundle, ref string invBundle, ref string trigger) {
		SoundFileDesc[][] sounds;
		bool result = LoadXmlData(index, config, isGlobal, ref ifaceBundle, ref invBundle, ref trigger, out sounds);
		AudioManager audio = DynamicManager<AudioManager>.Instance;
		audio.StartCoroutine(audio.DoCache(isGlobal, sounds));
		return result;
	}

	/// <summary>
	/// Loads chapter N, or the chapter of the current profile's save unless ignoreSaves, in place of
	/// the previous chapter's units, strings and sounds; user_progress is set to it. Then it applies
	/// the save: unit states and data, the scene to start in, the inventory layout and the tutorial
	/// progress. The callback gets whether the data loaded.
	/// </summary>
	public IEnumerator LoadAutosave(int chapter, Action<bool> onLoaded, bool ignoreSaves) {
		SaveGame save = ignoreSaves ? null : GameDataManager.LoadSave(CurrentProfile, 1);
		if(save != null && save.lastChapter > 0)
			chapter = save.lastChapter;
		yield return null;

		LogicalUnitProcessor lup = LogicalUnitProcessor.Instance;
		foreach(LogicalUnit unit in new List<LogicalUnit>(lup.units.Values)) {
			if(!unit.isGlobal) {
				lup.units.Remove(unit.name);
				lup.standaloneUnitChanges.Remove(unit);
				lup.chainedUnitChanges.Remove(unit);
			}
		}
		lup.ClearRecords();

		currentChapterConfig = new ChapterConfig();
		string iface = null;
		SoundFileDesc[][] sounds;
		bool result = LoadXmlData(chapter, currentChapterConfig, false, ref iface, ref inventoryBundle, ref startTrigger, out sounds);
		lup.units["user_progress"].currentStateNum = chapter - 1;

		if(save != null) {
			foreach(KeyValuePair<string, int> state in save.unitStates) {
				LogicalUnit unit;
				if(lup.units.TryGetValue(state.Key, out unit) && state.Value < unit.states.Length)
					unit.currentStateNum = state.Value;
			}
			foreach(KeyValuePair<string, string> data in save.extraSaveData) {
				LogicalUnit unit;
				if(lup.units.TryGetValue(data.Key, out unit))
					unit.extraSaveData = data.Value;
			}
			if(save.lastChapter > 0)
				currentChapterConfig.startupScene = new HogScene(save.lastChapter, save.lastScene, save.lastSuffix);
			startTrigger = null;
		}
		Interface.ApplySnapshot(save);
		TutorialManager.Instance.ApplySnapshot(save);
		if(HintManager.Instance != null)
			HintManager.Instance.Reactivate();

		yield return DynamicManager<AudioManager>.Instance.DoCache(false, sounds);
		onLoaded(result);
	}

	/// <summary>
	/// Loads the interface when asked and it is not there, the chapter's inventory into it when
	/// asked, and then each scene of the preload list, frameSkip frames apart. A fresh chapter's
	/// start trigger fires once its inventory is in. Stepped once a frame with MoveNext.
	/// </summary>
	public IEnumerator ScenePreloadRoutine(int frameSkip, bool loadInterface, bool loadInventory, ChapterConfig chapterConfig) {
		if(loadInterface)
			LoadInterface();
		if(loadInventory) {
			GameObject go = (GameObject)Instantiate(Resources.Load(GameDataGlobals.GetPrefabResourceName(inventoryBundle)));
			Interface.Instance.LoadInventory(go.GetComponent<Inventory>());
			if(startTrigger != null) {
				StringsHelper msg;
				string missing;
				LogicalUnitProcessor.Instance.ActivateUnit(startTrigger, out msg, -1, out missing);
				startTrigger = null;
			}
		}
		yield return null;

		foreach(HogScene scene in chapterConfig.preloadList) {
			for(int i = 0; i < frameSkip; i++)
				yield return null;
			if(AssetLoader.Instance.GetCachedScene(scene) == null)
				AssetLoader.Instance.LoadScene(scene, true, false);
			yield return null;
		}
	}

	private void LoadInterface() {
		if(Interface.Instance == null)
			DontDestroyOnLoad(Instantiate(Resources.Load(GameDataGlobals.GetPrefabResourceName(interfaceBundle))));
	}

	#endregion

	#region Saves

	private void UpdateSaveFound() {
		LogicalUnitProcessor.Instance.units["save_found"].currentStateNum = GameDataManager.LoadSave(CurrentProfile, 1) != null ? 1 : 0;
	}

	/// <summary>
	/// Writes the current profile's save of the chapter's units, the older saves moving back, while
	/// the player is in a chapter's scene and saving is not skipped. The settings are written with it
	/// (the menu's difficulty choice sets advancedMode without saving).
	/// </summary>
	private void WriteSave() {
		GameScene scene = Interface.Instance.currentScene;
		if(skipSave || scene == null || scene.chapter <= 0 || scene.isCloseup)
			return;

		SaveSettings();

		SaveGame save = new SaveGame();
		save.unitStates = new Dictionary<string, int>();
		save.extraSaveData = new Dictionary<string, string>();
		foreach(LogicalUnit unit in LogicalUnitProcessor.Instance.units.Values) {
			if(unit.isGlobal)
				continue;
			save.unitStates.Add(unit.name, unit.currentStateNum);
			if(unit.extraSaveData != null)
				save.extraSaveData.Add(unit.name, unit.extraSaveData);
		}
		Interface.Instance.TakeSnapshot(save);
		TutorialManager.Instance.TakeSnapshot(save);
		if(GameDataManager.WriteSave(CurrentProfile, save, saveBakCount))
			LogicalUnitProcessor.Instance.units["save_found"].currentStateNum = 1;
	}

	public void OnSceneTransitionBegin(bool isFadeIn) {
	}

	/// <summary> A scene has come on screen: the game is saved there. </summary>
	public void OnSceneTransitionComplete(bool isFadeIn) {
		if(!isFadeIn)
			WriteSave();
	}

	#endregion

	#region Menu and settings

	/// <summary> Saves, then goes to the launcher with entry_point "menu". </summary>
	public void ReturnToMainMenu() {
		WriteSave();
		skipSave = true;
		LogicalUnit entry = LogicalUnitProcessor.Instance.units["entry_point"];
		for(int i = 0; i < entry.states.Length; i++) {
			if(entry.states[i].name == "menu")
				entry.currentStateNum = i;
		}
		Interface.Instance.currentScene.GoTo(new HogScene(0, 0, 0), null, true);
	}

	/// <summary> Saves, opens the data folder's URL if one is given (url.txt), and quits. </summary>
	public void PerformQuit() {
		WriteSave();
		HelperFuncs.TryOpenUrl();
		Application.Quit();
	}

	public void SaveSettings() {
		GameDataManager.WriteConfigParams(configParams);
	}

	/// <summary> Slider values 0-100; AudioManager takes the effects coefficient first. </summary>
	public void ApplyVolume(int musicVolume, int sfxVolume) {
		configParams.musicVolume = musicVolume;
		configParams.sfxVolume = sfxVolume;
		AudioManager.InvokeSetVolumeCoeffs(sfxVolume / 100f, musicVolume / 100f);
	}

	public void SetFullScreen(bool value) {
		configParams.fullScreen = value;
		ApplyScreen();
	}

	public void SetWideScreen(bool value) {
		configParams.wideScreen = value;
		ApplyScreen();
	}

	/// <summary>
	/// Full screen takes the largest mode; a window keeps its height and is 16:9 when wide, else
	/// 4:3. The interface is laid out again for the new aspect.
	/// </summary>
	private void ApplyScreen() {
		if(configParams.fullScreen) {
			Resolution[] modes = Screen.resolutions;
			Screen.SetResolution(modes[modes.Length - 1].width, modes[modes.Length - 1].height, true);
		} else {
			Screen.SetResolution(Mathf.RoundToInt(Screen.height * (configParams.wideScreen ? 16f / 9f : 4f / 3f)), Screen.height, false);
		}
		ScreenConfig.currentResolution = Screen.currentResolution;
		ScreenConfig.screenAspect = (float)Screen.width / Screen.height;
		Interface.InvokeReInitializeInterface();
	}

	public void ChangeCursor(bool systemCursor) {
		configParams.systemCursor = systemCursor;
		Screen.showCursor = systemCursor;
	}

	public void SetTutorial(bool value) {
		TutorialManager.Instance.tutorialEnabled = value;
	}

	public void SetAdvancedMode(bool value) {
		configParams.advancedMode = value;
	}

	#endregion

	#region Profiles

	public int FindFreeProfileSlot() {
		for(int i = 0; i < configParams.profiles.Length; i++) {
			if(string.IsNullOrEmpty(configParams.profiles[i].Key))
				return i;
		}
		return -1;
	}

	/// <summary> A profile may be deleted while another one is left. </summary>
	public bool CanDeleteProfile(int index) {
		if(string.IsNullOrEmpty(configParams.profiles[index].Key))
			return false;
		for(int i = 0; i < configParams.profiles.Length; i++) {
			if(i != index && !string.IsNullOrEmpty(configParams.profiles[i].Key))
				return true;
		}
		return false;
	}

	/// <summary> The new profile takes the first free slot and becomes the current one. </summary>
	public void CreateProfile(string name) {
		int slot = FindFreeProfileSlot();
		configParams.profiles[slot] = new KeyValuePair<string, Guid>(name, HelperFuncs.GenerateGuid());
		SelectProfile(slot);
	}

	/// <summary> A deleted current profile hands over to the first one left. </summary>
	public void DeleteProfile(int index) {
		configParams.profiles[index] = new KeyValuePair<string, Guid>(null, Guid.Empty);
		int current = configParams.currentProfile;
		for(int i = configParams.profiles.Length - 1; i >= 0; i--) {
			if(current == index && !string.IsNullOrEmpty(configParams.profiles[i].Key))
				configParams.currentProfile = i;
		}
		SelectProfile(configParams.currentProfile);
	}

	/// <summary> The name changes; the saves stay with the profile's Guid. </summary>
	public void RenameProfile(string name, int index) {
		configParams.profiles[index] = new KeyValuePair<string, Guid>(name, configParams.profiles[index].Value);
		SaveSettings();
	}

	/// <summary> The profile becomes current; save_found follows its saves. </summary>
	public void SelectProfile(int index) {
		configParams.currentProfile = index;
		SaveSettings();
		UpdateSaveFound();
	}

	#endregion

	#region Positions

	public int GetNearestAspectIndex() {
		return GameDataGlobals.GetNearestAspectIndex(ScreenConfig.screenAspect);
	}

	/// <summary> Interface camera units from the centre of its view. </summary>
	public Vector2 GetVirtualPos_Interface(Vector2 screenPos) {
		Camera cam = InterfaceCamera.Instance.Cam;
		return cam.ScreenToWorldPoint(screenPos) - cam.transform.position;
	}

	public Vector2 GetScreenPos_Interface(Vector2 virtualPos) {
		Camera cam = InterfaceCamera.Instance.Cam;
		return cam.WorldToScreenPoint(cam.transform.position + (Vector3)virtualPos);
	}

	/// <summary> Scene (or closeup) camera view heights from the centre of its view. </summary>
	public Vector2 GetVirtualPos_GameScene(Vector2 screenPos, bool isCloseup) {
		Rect r = (isCloseup ? CloseupCamera.Instance.Cam : SceneCamera.Instance.Cam).pixelRect;
		return new Vector2((screenPos.x - r.x - r.width / 2) / r.height, (screenPos.y - r.y - r.height / 2) / r.height);
	}

	public Vector2 GetScreenPos_GameScene(Vector2 virtualPos, bool isCloseup) {
		Rect r = (isCloseup ? CloseupCamera.Instance.Cam : SceneCamera.Instance.Cam).pixelRect;
		return new Vector2(r.x + r.width / 2 + virtualPos.x * r.height, r.y + r.height / 2 + virtualPos.y * r.height);
	}

	#endregion
}
