using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene objects that Unity's asset database would hold, built in code and registered as
/// prefabs at the resource names the game loads: only the objects and fields the scripts look up,
/// blank placeholders for the art. Scenes are seen by ortho cameras at (0, 0, -10) looking along +z;
/// the interface lies apart at x = InterfaceX, so no camera's ray reaches the other's colliders.
/// </summary>
public static class Prefabs {
	public const float InterfaceX = 100f;

	/// <summary> The interface, the chapter 1 inventory, and the launcher, loader, menu and chapter 1 scenes. </summary>
	public static void RegisterAll() {
		Hud();
		ChapterInventory();
		Launcher();
		Loader();
		Menu();
		Scene0101();
		Scene0102();
	}

	#region Building blocks

	/// <summary> An empty root registered at the prefab resource name; what is built under it is part of the prefab. </summary>
	public static GameObject Root(string name) {
		GameObject go = new GameObject(name);
		StandInDriver.RegisterPrefab(GameDataGlobals.GetPrefabResourceName(name), go);
		return go;
	}

	public static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static T Add<T>(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f) where T : Component {
		return Child(parent, name, x, y, z).AddComponent<T>();
	}

	/// <summary> A box of w x h on the object (enabled unless said). </summary>
	public static BoxCollider Box(GameObject go, float w, float h, bool enabled = true) {
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(w, h, 0.01f);
		box.enabled = enabled;
		return box;
	}

	/// <summary> A blank placeholder for art: an object with a renderer. </summary>
	public static MeshRenderer Plane(GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f) {
		return Add<MeshRenderer>(parent, name, x, y, z);
	}

	/// <summary> A text with its renderer (the scripts measure it), clickable when w > 0. </summary>
	public static TextMesh Text(GameObject parent, string name, float x = 0f, float y = 0f, float w = 0f, float z = 0f) {
		GameObject go = Child(parent, name, x, y, z);
		go.AddComponent<MeshRenderer>();
		if(w > 0f)
			Box(go, w, 0.05f);
		return go.AddComponent<TextMesh>();
	}

	static HLMNode Node(GameObject parent, string name) {
		return Add<HLMNode>(parent, name);
	}

	static T Button<T>(GameObject parent, string name, int id, float x, float y) where T : ButtonBase {
		T b = Add<T>(parent, name, x, y);
		b.id = id;
		b.hideShift = new Vector3(0f, y > 0f ? 0.2f : -0.2f, 0f);
		return b;
	}

	static CheckBox Check(GameObject parent, string name, float x, float y) {
		CheckBox c = Add<CheckBox>(parent, name, x, y);
		Box(c.gameObject, 0.3f, 0.05f);
		c.enabledGraphics = Plane(c.gameObject, name + "Mark", -0.12f).transform;
		c.caption = Text(c.gameObject, name + "Caption");
		return c;
	}

	static Slider Slide(GameObject parent, string name, float y) {
		Slider s = Add<Slider>(parent, name, 0f, y);
		Box(s.gameObject, 0.6f, 0.04f);
		s.pin = Plane(s.gameObject, name + "Pin", 0f, 0f, -0.01f).transform;
		Box(s.pin.gameObject, 0.03f, 0.05f);
		s.caption = Text(s.gameObject, name + "Caption", -0.45f);
		return s;
	}

	/// <summary>
	/// The popup's background, whose collider keeps a click inside the popup from counting as
	/// one outside, and its fade plane, shown while the popup is.
	/// </summary>
	static GameObject Fade(GameObject popup, float w = 1.2f, float h = 0.9f) {
		MeshRenderer bg = Plane(popup, popup.name + "Background", 0f, 0f, 0.05f);
		bg.transform.localScale = new Vector3(w, h, 1f);
		Box(bg.gameObject, 1f, 1f);
		GameObject fade = Plane(popup, popup.name + "Fade", 0f, 0f, 0.1f).gameObject;
		fade.SetActive(false);
		return fade;
	}

	#endregion

	#region Interface

	/// <summary>
	/// The HUD: the four cameras and the HLM tree first (they must be awake before the Interface),
	/// the back glow, effect templates, the buttons (ids as Interface's fields), tooltip, info bar,
	/// popups, managers, and the Interface last.
	/// </summary>
	public static GameObject Hud() {
		GameObject root = Root(GameDataGlobals.interfaceSceneNamePattern);
		root.transform.position = new Vector3(InterfaceX, 0f, 0f);

		Camera sceneCam = Add<Camera>(root, "SceneCamera");
		sceneCam.gameObject.AddComponent<SceneCamera>();
		sceneCam.gameObject.tag = "MainCamera";
		Camera closeupCam = Add<Camera>(root, "CloseupCamera");
		closeupCam.gameObject.AddComponent<CloseupCamera>();
		closeupCam.rect = new Rect(0.1f, 0.1f, 0.8f, 0.8f);
		closeupCam.depth = 1;
		Camera back = Add<Camera>(root, "InterfaceBack", 0f, 0f, -10f);
		back.gameObject.AddComponent<InterfaceBack>();
		back.depth = 2;
		Camera ifaceCam = Add<Camera>(root, "InterfaceCamera", 0f, 0f, -10f);
		ifaceCam.gameObject.AddComponent<InterfaceCamera>();
		ifaceCam.orthographic = true;
		ifaceCam.orthographicSize = 0.5f;
		ifaceCam.depth = 3;

		// Locks: PopUp and Settings lock the input gate; the scenes' locks attach to the GameScene port.
		GameObject hlm = Node(root, "HLM").gameObject;
		HLMNode gate = Node(hlm, "InputHelper");
		Node(gate.gameObject, "PopUp");
		HLMNode settings = Node(gate.gameObject, "Settings");
		Add<HLMPort>(hlm, "GameScene").targetID = "GameScene";
		Node(hlm, "GameEventsCounter");
		Node(hlm, "VideoFallback");
		HLMNode interfaceLock = Node(hlm, "Interface");
		HLMNode inventoryLock = Node(hlm, "Inventory");
		HLMNode videoLoading = Node(hlm, "VideoLoading");
		HLMNode videoInit = Node(hlm, "VideoInit");

		Plane(root, "BackGlowZone", 0f, -0.46f).gameObject.AddComponent<BackGlowZone>();

		GameObject effects = Child(root, "Effects");
		effects.SetActive(false);
		GameObject hop = Add<ISpyHopEffect>(effects, "ISpyHopEffect").gameObject;
		GameObject puff = Add<ISpyPuffEffect>(effects, "ISpyPuffEffect").gameObject;
		GameObject hint = Add<HintEffect>(effects, "HintEffect").gameObject;
		GameObject ispyText = Text(effects, "ISpyText").gameObject;

		GameObject buttons = Child(root, "Buttons");
		Button<SimpleButton>(buttons, "BackButton", 0, -0.6f, -0.44f);
		Button<SimpleButton>(buttons, "ScrollRight", 1, 0.48f, -0.44f);
		Button<SimpleButton>(buttons, "ScrollLeft", 2, -0.48f, -0.44f);
		Button<SimpleButton>(buttons, "MapButton", 3, -0.45f, 0.44f);
		Button<SimpleButton>(buttons, "MenuButton", 4, -0.6f, 0.44f);
		Button<SimpleButton>(buttons, "NavButton", 5, 0.45f, 0.44f);
		Button<SimpleButton>(buttons, "ShowHideButton", 6, 0.6f, -0.44f);
		Button<HintButton>(buttons, "HintButton", 7, 0.6f, 0.44f);
		Button<SkipButton>(buttons, "SkipButton", 8, 0.45f, 0.44f);
		Button<SimpleButton>(buttons, "CloseupBackButton", 9, 0.35f, 0.36f);

		ToolTip tip = Add<ToolTip>(root, "ToolTip", 0f, 0f, -0.5f);
		tip.leftCorner = Plane(tip.gameObject, "ToolTipLeft").transform;
		tip.rightCorner = Plane(tip.gameObject, "ToolTipRight").transform;
		tip.middle = Plane(tip.gameObject, "ToolTipMiddle").transform;
		tip.textMesh = Text(tip.gameObject, "ToolTipText", 0f, 0f, 0f, -0.01f);

		InfoBar bar = Add<InfoBar>(root, "InfoBar", 0f, 0.3f);
		bar.messageText = Text(bar.gameObject, "InfoBarText");
		InfoPopUp info = Add<InfoPopUp>(root, "InfoPopUp", 0f, 0f, -0.4f);
		info.panel = Plane(info.gameObject, "InfoPanel").transform;
		info.messageText = Text(info.panel.gameObject, "InfoText", 0f, 0f, 0f, -0.01f);
		PopUp item = Add<PopUp>(root, "ItemPopUp", 0f, 0f, -0.4f);
		item.panel = Plane(item.gameObject, "ItemPanel").transform;
		item.messageText = Text(item.panel.gameObject, "ItemText", 0f, 0f, 0f, -0.01f);

		Popups(root, settings);
		Tutorials(root);
		Add<TutorialManager>(root, "TutorialManager");
		Add<HintManager>(root, "HintManager");
		VideoCachingManager video = Add<VideoCachingManager>(root, "VideoCachingManager");
		video.videoLoadingLock = videoLoading;
		video.videoInitLock = videoInit;

		Interface hud = Add<Interface>(root, "HUD");
		hud.interfaceLock = interfaceLock;
		hud.inventoryLock = inventoryLock;
		hud.cameraIsOrtho = true;
		hud.cameraFov = 0.5f;
		hud.cameraNearPlane = 0.3f;
		hud.cameraFarPlane = 100f;
		hud.cameraPos = new Vector3(InterfaceX, 0f, -10f);
		hud.nOfSlots = 5;
		hud.leftSlotMark = Child(hud.gameObject, "LeftSlotMark", -0.36f, -0.44f).transform;
		hud.rightSlotMark = Child(hud.gameObject, "RightSlotMark", 0.36f, -0.44f).transform;
		hud.inventoryPanelTr = Plane(hud.gameObject, "InventoryPanel", 0f, -0.44f, 0.05f).transform;
		hud.ispyPanelTr = Plane(hud.gameObject, "ISpyPanel", 0f, -0.42f, 0.05f).transform;
		hud.inventoryDisableYShift = -0.25f;
		hud.inventoryHideYShift = -0.2f;
		hud.ispyDisableYShift = -0.3f;
		hud.ispyReachableColor = Color.white;
		hud.ispyNotReahableColor = Color.gray;
		hud.ISpyHopEffectPrefab = hop;
		hud.ISpyPuffEffectPrefab = puff;
		hud.HintEffectPrefab = hint;
		hud.ISpyTextMeshPrefab = ispyText;
		return root;
	}

	/// <summary> The service popups, each with its fade plane and the named parts it clicks through. </summary>
	static void Popups(GameObject root, HLMNode settings) {
		ServicePopups sp = Add<ServicePopups>(root, "ServicePopups", 0f, 0f, -1f);
		GameObject go = sp.gameObject;

		SettingsPopup s = Add<SettingsPopup>(go, "SettingsPopup");
		s.fadeEffectPlane = Fade(s.gameObject);
		s.settingsLockNode = settings;
		s.popupCaption = Text(s.gameObject, "SettingsCaption", 0f, 0.4f);
		s.sfxSlider = Slide(s.gameObject, "SfxSlider", 0.25f);
		s.musicSlider = Slide(s.gameObject, "MusicSlider", 0.15f);
		s.fullScreenCheck = Check(s.gameObject, "FullScreenCheck", 0f, 0.05f);
		s.wideScreenCheck = Check(s.gameObject, "WideScreenCheck", 0f, -0.02f);
		s.systemCursorCheck = Check(s.gameObject, "SystemCursorCheck", 0f, -0.09f);
		s.tutorialCheck = Check(s.gameObject, "TutorialCheck", 0f, -0.16f);
		s.advancedCheck = Check(s.gameObject, "AdvancedCheck", 0f, -0.23f);
		s.closeCaption = Text(s.gameObject, "SettingsClose", 0f, -0.38f, 0.25f);
		s.returnToMenuCaption = Text(s.gameObject, "ReturnToMenu", -0.35f, -0.38f, 0.25f);
		sp.settingsPopup = s;

		PlayerNamePopup n = Add<PlayerNamePopup>(go, "PlayerNamePopup", 0f, 0f, -0.5f);
		n.fadeEffectPlane = Fade(n.gameObject, 0.8f, 0.5f);
		n.settingsLockNode = settings;
		n.popupCaption = Text(n.gameObject, "NameCaption", 0f, 0.15f);
		n.okText = Text(n.gameObject, "NameOk", -0.2f, -0.15f, 0.2f);
		n.cancelText = Text(n.gameObject, "NameCancel", 0.2f, -0.15f, 0.2f);
		n.playerNameTextField = Add<OnGUITextForTextMesh>(n.gameObject, "NameField");
		n.playerNameTextField.targetText = Text(n.gameObject, "NameText", 0f, 0f, 0.4f);
		sp.playerNamePopup = n;

		ProfilesPopup p = Add<ProfilesPopup>(go, "ProfilesPopup");
		p.fadeEffectPlane = Fade(p.gameObject);
		p.settingsLockNode = settings;
		p.popupCaption = Text(p.gameObject, "ProfilesCaption", 0f, 0.4f);
		p.profileSlotsTexts = new TextMesh[5];
		p.profileSlotsTextsGlows = new Transform[5];
		for(int i = 0; i < 5; i++) {
			p.profileSlotsTexts[i] = Text(p.gameObject, "ProfileSlot" + i, 0f, 0.25f - 0.08f * i, 0.4f);
			p.profileSlotsTextsGlows[i] = Plane(p.gameObject, "ProfileGlow" + i, 0f, 0.25f - 0.08f * i, 0.01f).transform;
		}
		p.selectText = Text(p.gameObject, "ProfileSelect", -0.45f, -0.25f, 0.25f);
		p.renameText = Text(p.gameObject, "ProfileRename", -0.15f, -0.25f, 0.25f);
		p.newText = Text(p.gameObject, "ProfileNew", 0.15f, -0.25f, 0.25f);
		p.deleteText = Text(p.gameObject, "ProfileDelete", 0.45f, -0.25f, 0.25f);
		p.okText = Text(p.gameObject, "ProfilesOk", 0f, -0.4f, 0.25f);
		sp.profilesPopup = p;

		DifficultyPopup d = Add<DifficultyPopup>(go, "DifficultyPopup", 0f, 0f, -0.3f);
		d.fadeEffectPlane = Fade(d.gameObject);
		d.settingsLockNode = settings;
		d.bgPlane = d.transform.Find("DifficultyPopupBackground").renderer;
		d.popupCaption = Text(d.gameObject, "DifficultyCaption", 0f, 0.38f);
		d.casual = Check(d.gameObject, "Casual", -0.3f, 0.25f);
		d.advanced = Check(d.gameObject, "Advanced", 0.3f, 0.25f);
		d.casualText1 = Text(d.gameObject, "CasualText1", -0.3f, 0.15f);
		d.casualText2 = Text(d.gameObject, "CasualText2", -0.3f, 0.08f);
		d.casualText3 = Text(d.gameObject, "CasualText3", -0.3f, 0.01f);
		d.advancedText1 = Text(d.gameObject, "AdvancedText1", 0.3f, 0.15f);
		d.advancedText2 = Text(d.gameObject, "AdvancedText2", 0.3f, 0.08f);
		d.advancedText3 = Text(d.gameObject, "AdvancedText3", 0.3f, 0.01f);
		d.backText = Text(d.gameObject, "DifficultyBack", -0.3f, -0.35f, 0.25f);
		d.okText = Text(d.gameObject, "DifficultyOk", 0.3f, -0.35f, 0.25f);
		sp.difficultyPopup = d;

		SimplePopup q = Add<SimplePopup>(go, "SimplePopup", 0f, 0f, -0.6f);
		q.fadeEffectPlane = Fade(q.gameObject, 0.8f, 0.4f);
		q.messageText = Text(q.gameObject, "SimpleText", 0f, 0.1f);
		q.yesText = Text(q.gameObject, "Yes", -0.2f, -0.1f, 0.2f);
		q.noText = Text(q.gameObject, "No", 0.2f, -0.1f, 0.2f);
		sp.simplePopup = q;

		PromoPopup m = Add<PromoPopup>(go, "PromoPopup");
		m.fadeEffectPlane = Fade(m.gameObject);
		m.settingsLockNode = settings;
		m.popupCaption = Text(m.gameObject, "PromoCaption", 0f, 0.4f);
		m.closeCaption = Text(m.gameObject, "PromoClose", 0f, -0.4f, 0.25f);
		m.promoObjectsBind = Child(m.gameObject, "PromoIcons").transform;
		m.promoObjectsBind.localScale = new Vector3(0.2f, 0.2f, 1f);
		sp.promoPopup = m;
	}

	/// <summary>
	/// The tutorial popups, built inactive: Show activates them. They place themselves with offsets
	/// of about a hundred pixels (TutorialPopupAdvanced), so a unit of theirs is 100 of the 768 pixels.
	/// </summary>
	static void Tutorials(GameObject root) {
		TutorialPopups tp = Add<TutorialPopups>(root, "TutorialPopups", 0f, 0f, -0.8f);
		tp.transform.localScale = Vector3.one / 7.68f;
		tp.tutorialPopupSimple = TutorialPopup<TutorialPopupSimple>(tp.gameObject, "TutorialSimple");
		tp.tutorialPopupAdvancedSmall = TutorialPopup<TutorialPopupAdvanced>(tp.gameObject, "TutorialSmall");
		tp.tutorialPopupAdvancedMedium = TutorialPopup<TutorialPopupAdvanced>(tp.gameObject, "TutorialMedium");
		tp.tutorialPopupAdvancedBig = TutorialPopup<TutorialPopupAdvanced>(tp.gameObject, "TutorialBig");
		tp.tutorialPopupAdvancedMedium.popupSize = TutorialPopupAdvancedSize.Medium;
		tp.tutorialPopupAdvancedBig.popupSize = TutorialPopupAdvancedSize.Big;
	}

	static T TutorialPopup<T>(GameObject parent, string name) where T : TutorialPopupSimple {
		T t = Add<T>(parent, name);
		t.gameObject.SetActive(false);
		t.background = Plane(t.gameObject, name + "Background", 0f, 0f, 0.05f);
		t.messageText = Text(t.gameObject, name + "Text", 0f, 0.05f);
		t.disableTutorialCheck = Check(t.gameObject, name + "Disable", 0f, -0.1f);
		TutorialPopupAdvanced a = t as TutorialPopupAdvanced;
		if(a != null) {
			a.arrowTopLeft = Plane(t.gameObject, name + "ArrowTL", -0.3f, 0.2f).gameObject;
			a.arrowTopRight = Plane(t.gameObject, name + "ArrowTR", 0.3f, 0.2f).gameObject;
			a.arrowBottomLeft = Plane(t.gameObject, name + "ArrowBL", -0.3f, -0.2f).gameObject;
			a.arrowBottomRight = Plane(t.gameObject, name + "ArrowBR", 0.3f, -0.2f).gameObject;
		}
		return t;
	}

	#endregion

	#region Inventory

	/// <summary> The chapter's inventory: one InterfaceState_Visualizer per inventory unit, named after it. </summary>
	public static GameObject ChapterInventory() {
		GameObject root = Root(GameDataGlobals.inventorySceneNamePattern);
		root.transform.position = new Vector3(InterfaceX, 0f, 0f);
		List<UnitVisualizer> vis = new List<UnitVisualizer>();
		vis.Add(InventoryItem(root, "key", "", "in_inventory", ""));
		root.AddComponent<Inventory>().visualizers = vis.ToArray();
		return root;
	}

	/// <summary> An inventory item; a non-empty state name marks the states it is held in. </summary>
	public static InterfaceState_Visualizer InventoryItem(GameObject inventory, string unit, params string[] states) {
		GameObject go = Child(inventory, unit);
		go.transform.localScale = new Vector3(0.08f, 0.08f, 0.08f);
		go.AddComponent<MeshRenderer>();
		InterfaceState_Visualizer v = go.AddComponent<InterfaceState_Visualizer>();
		v.stateName = states;
		v.defByStateNum = new bool[states.Length];
		for(int i = 0; i < states.Length; i++)
			v.defByStateNum[i] = states[i] != "";
		v.stateChangeMap = new FromStateMapElement[0];
		return v;
	}

	#endregion

	#region Scenes

	/// <summary> A scene root with its GameScene (numbers from the name, an ortho camera) and its lock node. </summary>
	public static GameScene Scene(string name, float cameraSize = 0.5f) {
		GameObject root = Root(name);
		HogScene hs = HogScene.Parse(name);
		GameScene gs = root.AddComponent<GameScene>();
		gs.chapter = hs.chapter;
		gs.scene = hs.scene;
		gs.suffix = hs.suffix;
		gs.requireInterface = hs.chapter > 0;
		gs.cameraIsOrtho = true;
		gs.cameraFov = cameraSize;
		gs.cameraNearPlane = 0.3f;
		gs.cameraFarPlane = 100f;
		gs.cameraPos = new Vector3(0f, 0f, -10f);
		HLMNode sceneLock = Node(root, "GameScene");
		// GameScene attaches its lock to the port itself, at its transitions.
		sceneLock.autoConnect = false;
		gs.gameSceneLock = sceneLock;
		return gs;
	}

	/// <summary>
	/// Fills the GameScene's lists from what was built under it. Like a saved prefab, the scene is
	/// active: its scripts wake when it is instantiated, then DeactivateOnLoad hides it until Activate.
	/// </summary>
	public static GameScene Seal(GameScene gs) {
		gs.visualizers = gs.GetComponentsInChildren<UnitVisualizer>(true);
		gs.gameSceneComponents = gs.GetComponentsInChildren<GameSceneRichComponent>(true);
		gs.initialStateHandlers = gs.GetComponentsInChildren<InitialStateHandler>(true);
		List<GameObject> all = new List<GameObject>();
		foreach(Transform t in gs.GetComponentsInChildren<Transform>(true)) {
			if(t != gs.transform)
				all.Add(t.gameObject);
		}
		gs.childrenObj = all.ToArray();
		gs.childrenSt = new bool[all.Count];
		for(int i = 0; i < all.Count; i++)
			gs.childrenSt[i] = true;
		return gs;
	}

	public static ShowHide_Visualizer.StateChangeDef Show(Collider collider, bool hide = false) {
		ShowHide_Visualizer.StateChangeDef def = new ShowHide_Visualizer.StateChangeDef();
		def.operation = hide ? ShowHide_Visualizer.OpType.Hide : ShowHide_Visualizer.OpType.Show;
		def.collider = collider;
		return def;
	}

	public static ShowHide_Visualizer.StateChangeDef Hide() {
		return Show(null, true);
	}

	/// <summary> Shows or hides the object's renderer (and objects) by the unit's state, one def per state. </summary>
	public static ShowHide_Visualizer ShowHide(GameObject go, string unit, params ShowHide_Visualizer.StateChangeDef[] defs) {
		if(go.renderer == null)
			go.AddComponent<MeshRenderer>();
		ShowHide_Visualizer v = go.AddComponent<ShowHide_Visualizer>();
		v.unitName = unit;
		v.objects = new GameObject[0];
		v.handledStates = defs;
		v.defByStateNum = defs;
		v.stateChangeMap = new FromStateMapElement[0];
		return v;
	}

	/// <summary> A state def of a portal: "" is a closed portal, else the target scene's name. </summary>
	public static Portal_Visualizer.StateChangeDef To(string scene) {
		Portal_Visualizer.StateChangeDef def = new Portal_Visualizer.StateChangeDef();
		if(scene != "") {
			HogScene hs = HogScene.Parse(scene);
			def.operation = Portal_Visualizer.OpType.Normal;
			def.chapter = hs.chapter;
			def.scene = hs.scene;
			def.suffix = hs.suffix;
		}
		return def;
	}

	/// <summary> A portal hotspot: Portal_Visualizer and Portal_Activator with its collider and glow plane. </summary>
	public static Portal_Visualizer Portal(GameObject parent, string unit, float x, float y, float w, float h, params Portal_Visualizer.StateChangeDef[] defs) {
		GameObject go = Child(parent, unit, x, y);
		Box(go, w, h);
		Portal_Activator pa = go.AddComponent<Portal_Activator>();
		pa.clickEffectPlane = Plane(go, unit + "Glow").gameObject;
		Portal_Visualizer pv = go.AddComponent<Portal_Visualizer>();
		pv.unitName = unit;
		pv.portalActivator = pa;
		pv.handledStates = defs;
		pv.defByStateNum = defs;
		pv.stateChangeMap = new FromStateMapElement[0];
		return pv;
	}

	/// <summary> 00_00_00: the launcher. </summary>
	public static GameScene Launcher() {
		GameScene gs = Scene("00_00_00");
		Add<ChapterLauncher>(gs.gameObject, "ChapterLauncher");
		return Seal(gs);
	}

	/// <summary> 00_02_00: the loader, held by the splash until it has shown. </summary>
	public static GameScene Loader() {
		GameScene gs = Scene("00_02_00");
		LoaderScene loader = Add<LoaderScene>(gs.gameObject, "Loader");
		loader.waitForProceed = true;
		SplashScreen_Animator splash = Add<SplashScreen_Animator>(gs.gameObject, "Splash");
		splash.loader = loader;
		splash.splashTime = 1f;
		splash.fadeTime = 0.5f;
		splash.deltaZ = 1;
		splash.splashMaterial = new Material(Shader.Find("Unlit/Transparent"));
		splash.splashPlane = Plane(gs.gameObject, "SplashPlane").gameObject;
		return Seal(gs);
	}

	/// <summary> 00_01_00: the main menu, its buttons clicked through its own raycast from the scene camera. </summary>
	public static GameScene Menu() {
		GameScene gs = Scene("00_01_00", 0.2f);
		MainMenu menu = Add<MainMenu>(gs.gameObject, "MainMenu");
		GameObject go = menu.gameObject;
		menu.dynamicSample = new Material(Shader.Find("Unlit/Transparent"));
		menu.logoRenderer = Plane(go, "Logo", 0f, 0.12f);
		menu.playerNameText = Text(go, "PlayerName", 0f, 0.06f);
		menu.clickToChangeName = Text(go, "ClickToChange", 0f, 0.045f);
		menu.manageProfilesBtn = MenuBtn(go, "ManageProfiles", 0f, 0.055f);
		menu.playBtn = MenuBtn(go, "Play", 0f, -0.04f);
		menu.newGameBtn = MenuBtn(go, "NewGame", 0f, -0.07f);
		menu.optionsBtn = MenuBtn(go, "Options", 0f, -0.1f);
		menu.quitBtn = MenuBtn(go, "Quit", 0f, -0.13f);
		menu.promoBtn = MenuBtn(go, "Promo", 0.2f, -0.15f);
		menu.playRenderer = menu.playBtn.renderer;
		menu.newGameRenderer = menu.newGameBtn.renderer;
		menu.optionsRenderer = menu.optionsBtn.renderer;
		menu.quitRenderer = menu.quitBtn.renderer;
		menu.promoRenderer = menu.promoBtn.renderer;
		menu.globalGlow = Plane(go, "GlobalGlow", 0f, 0f, 0.05f).transform;
		return Seal(gs);
	}

	static MenuButton MenuBtn(GameObject parent, string name, float x, float y) {
		MenuButton b = Add<MenuButton>(parent, name, x, y);
		b.gameObject.AddComponent<MeshRenderer>();
		Box(b.gameObject, 0.12f, 0.025f);
		b.glow = Plane(b.gameObject, name + "Glow", 0f, 0f, 0.01f).transform;
		return b;
	}

	/// <summary> 01_01_00: the key on the floor, the lock, the door to 01_02_00, the lamp. </summary>
	public static GameScene Scene0101() {
		GameScene gs = Scene("01_01_00");
		GameObject go = gs.gameObject;
		GameObject key = Child(go, "key", -0.3f, -0.35f);
		ShowHide(key, "key", Show(Box(key, 0.08f, 0.04f, false)), Hide(), Hide());
		GameObject doorLock = Child(go, "door_lock", 0.2f, 0f, -0.05f);
		ShowHide(doorLock, "door_lock", Show(Box(doorLock, 0.05f, 0.05f, false)), Hide());
		Portal(go, "door", 0.3f, 0.05f, 0.25f, 0.5f, To(""), To("01_02_00"));
		GameObject lamp = Child(go, "lamp", -0.4f, 0.2f);
		lamp.AddComponent<MeshRenderer>();
		BoxCollider lampBox = Box(lamp, 0.1f, 0.2f, false);
		ShowHide(Child(lamp, "lamp_light"), "lamp", Show(lampBox, true), Show(lampBox));
		return Seal(gs);
	}

	/// <summary> 01_02_00: the way back to 01_01_00 (also the Back button's target). </summary>
	public static GameScene Scene0102() {
		GameScene gs = Scene("01_02_00");
		gs.prevScene = 1;
		Portal(gs.gameObject, "way_back", 0f, -0.3f, 0.6f, 0.1f, To("01_01_00"));
		return Seal(gs);
	}

	#endregion
}
