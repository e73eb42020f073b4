/*
 * Boots the game to its main menu and clicks through it as a player does: the first-run name
 * popup, profiles, settings in the menu and in the game, difficulty, new game, quit, promo titles,
 * hover glow and clicks outside popups. Settings and profiles are checked in the saved params.conf
 * text, and several tests Reset and Boot again to see them read back. The Settings node's lock is
 * checked to be released once popups close.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary> The main menu, its popups, profiles and settings, clicked through as a player does. </summary>
public class MenuTests : World {
	static MainMenu Menu {
		// Returns null when no MainMenu is in the scene, such as during chapter play.
		get { return Object.FindObjectOfType<MainMenu>(); }
	}

	static ServicePopups Popups {
		get { return ServicePopups.Instance; }
	}

	static bool SettingsLocked {
		get { return HLMNodeBase.FindNode("Settings").IsLocked; }
	}

	string Conf {
		// Reads the whole saved config again on each use, so asserts see what is on disk at that
		// moment. File.ReadAllText throws if the file has not been written.
		get { return File.ReadAllText(Path.Combine(SaveFolder, "params.conf")); }
	}

	/// <summary> The menu, with the first-run name popup answered as it stands. </summary>
	void BootNamed() {
		// A first boot shows the name popup, so it is confirmed with the name it already holds.
		Boot();
		Run(0.5f);
		Click("NameOk");
		Run(0.5f);
	}

	static void Type(string text) {
		StandInDriver.TypeText(text);
		// One frame is run so the text field takes in the typed keys before the next click.
		Run(Host.FrameTime);
	}

	static void Hover(string name) {
		Vector3 p = Vector3.zero;
		// With null, p stays zero and the mouse moves to the screen corner. Otherwise the named
		// object must have a screen point. The 1 s run lets hover effects settle.
		Assert.True(name == null || Host.ScreenPointOf(name, out p));
		StandInDriver.SetMousePosition(p.x, p.y);
		Run(1f);
	}

	static float Coeff(string name) {
		// Reads a private float field of the AudioManager instance through reflection. If the
		// field is renamed, GetField returns null and the call throws.
		return (float)typeof(AudioManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DynamicManager<AudioManager>.Instance);
	}

	[Fact]
	public void SettingsFromTheMenuApplyAtOnceAndAreReadBackAfterARestart() {
		BootNamed();
		Click("Options");
		Run(0.5f);
		SettingsPopup s = Popups.settingsPopup;
		Assert.True(SettingsLocked);
		Assert.False(s.returnToMenuCaption.gameObject.activeSelf);
		// A click 0.05 to the right of the sfx slider's centre sets it to 58. Dragging the music
		// pin onto its caption takes music to 0, and both volume coefficients change at once.
		Host.Click(InterfaceCamera.Instance.Cam.WorldToScreenPoint(s.sfxSlider.transform.TransformPoint(new Vector3(0.05f, 0f, 0f))));
		Assert.True(Host.Drag("MusicSliderPin", "MusicSliderCaption"));
		Assert.Equal(58, s.sfxSlider.Value);
		Assert.Equal(0, s.musicSlider.Value);
		Assert.Equal(0.58f, Coeff("sfxVolCoeff"), 3);
		Assert.Equal(0f, Coeff("musicVolCoeff"), 3);
		Click("FullScreenCheck");
		Assert.True(s.wideScreenCheck.enabled);
		Click("WideScreenCheck");
		Click("SystemCursorCheck");
		Click("AdvancedCheck");
		// After the toggles the screen is 1024 by 768, windowed, with the system cursor shown.
		Assert.Equal(new object[] { 1024, 768, false, true }, new object[] { Screen.width, Screen.height, Screen.fullScreen, Screen.showCursor });
		Click("SettingsClose");
		Run(0.5f);
		Assert.False(s.gameObject.activeSelf);
		Assert.False(SettingsLocked);
		// The saved settings are matched as one string, so field order and separators are part of
		// the check.
		Assert.Contains("systemCursor=true;fullScreen=false;wideScreen=false;sfxVolume=58;musicVolume=0;advancedMode=true;", Conf);

		// After the restart the saved values are applied at boot, before the settings popup is
		// opened.
		Reset();
		Boot();
		Assert.False(Screen.fullScreen);
		Assert.Equal(0.58f, Coeff("sfxVolCoeff"), 3);
		Click("Options");
		Run(0.5f);
		s = Popups.settingsPopup;
		Assert.Equal(new object[] { 58, 0, false, false, true, true }, new object[] { s.sfxSlider.Value, s.musicSlider.Value,
			s.fullScreenCheck.Checked, s.wideScreenCheck.Checked, s.systemCursorCheck.Checked, s.advancedCheck.Checked });
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void SettingsInTheGameKeepTheTutorialChoiceInTheSaveAndReturnToTheMenu() {
		Boot();
		PlayFirstRun();
		Hover("MenuButton");
		// The interface state is taken before the popup opens. The popup sets it to Disabled,
		// which keeps the lamp click from reaching the scene, and closing restores both states.
		Interface.State state = Interface.Instance.curState;
		Interface.TopState top = Interface.Instance.curTopState;
		Click("MenuButton");
		Run(0.5f);
		SettingsPopup s = Popups.settingsPopup;
		Assert.True(s.returnToMenuCaption.gameObject.activeSelf);
		Assert.Equal(Interface.State.Disabled, Interface.Instance.curState);
		Click("lamp");
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Click("TutorialCheck");
		Assert.False(TutorialManager.Instance.tutorialEnabled);
		Click("SettingsClose");
		Run(0.5f);
		Assert.Equal(new object[] { false, state, top }, new object[] { s.gameObject.activeSelf, Interface.Instance.curState, Interface.Instance.curTopState });

		Hover("MenuButton");
		Click("MenuButton");
		Run(0.5f);
		Click("ReturnToMenu");
		// Returning to the menu closes the popup and releases the lock. The tutorial choice made
		// in the game still holds when chapter 1 is played again.
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f), "not in the menu: " + Scene);
		Assert.False(s.gameObject.activeSelf);
		Assert.False(SettingsLocked);
		Click("Play");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f), "not in chapter 1: " + Scene);
		Assert.False(TutorialManager.Instance.tutorialEnabled);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void ProfilesAreCreatedSelectedRenamedAndDeleted() {
		BootNamed();
		Click("ManageProfiles");
		Run(0.5f);
		ProfilesPopup p = Popups.profilesPopup;
		// Fills every profile slot after the first. New names default to "Player i", and slot 1 is
		// typed as Ann. With all slots used, the New button's collider is off, and the last
		// profile created becomes current.
		for(int i = 2; i <= GameDataGlobals.profilesCount; i++) {
			Click("ProfileNew");
			Run(0.5f);
			Assert.Equal("Player " + i, Popups.playerNamePopup.playerNameTextField.text);
			if(i == 2)
				Type("Ann");
			Click("NameOk");
			Run(0.5f);
		}
		Assert.False(p.newText.collider.enabled);
		Click("ProfilesOk");
		Run(0.5f);
		Assert.Equal("Player " + GameDataGlobals.profilesCount, Menu.playerNameText.text);

		Click("ManageProfiles");
		Run(0.5f);
		Click("ProfileSlot1");
		Click("ProfilesOk");
		Run(0.5f);
		Assert.Equal("Ann", Menu.playerNameText.text);
		// Selecting slot 1 makes Ann current and saves index 1.
		Assert.Contains("currentProfile=1;", Conf);

		Click("ManageProfiles");
		Run(0.5f);
		Click("ProfileRename");
		Run(0.5f);
		Type("Bob");
		Click("NameOk");
		Run(0.5f);
		Assert.Equal("Bob", p.profileSlotsTexts[1].text);
		Assert.Contains("Key=\"Bob\"", Conf);
		Click("ProfileDelete");
		Run(0.5f);
		Click("Yes");
		Run(0.5f);
		// Deleting slot 1 after renaming it to Bob shows the empty-slot text in its place, turns
		// New back on and falls back to profile 0.
		Assert.Equal(StringsHelper.Create(0, 67).GetString(), p.profileSlotsTexts[1].text);
		Assert.True(p.newText.collider.enabled);
		Click("ProfilesOk");
		Run(0.5f);
		Assert.Equal("Player 1", Menu.playerNameText.text);
		Assert.Contains("currentProfile=0;", Conf);
		Assert.DoesNotContain("Bob", Conf);
		Assert.False(SettingsLocked);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void FirstRunAsksForTheNameOnce() {
		Boot();
		Run(0.5f);
		Assert.Equal("Player 1", Popups.playerNamePopup.playerNameTextField.text);
		Click("Play");
		// Play is clicked while the name popup is up and must not open the difficulty popup.
		Run(0.5f);
		Assert.False(Popups.difficultyPopup.gameObject.activeSelf);
		Type("Zoe");
		Click("NameOk");
		Run(0.5f);
		Assert.Equal("Zoe", Menu.playerNameText.text);
		Assert.False(SettingsLocked);
		Assert.Contains("firstTime=false", Conf);

		// After a restart the name popup is not shown again, and the typed name is kept.
		Reset();
		Boot();
		Run(0.5f);
		Assert.False(Popups.playerNamePopup.gameObject.activeSelf);
		Assert.Equal("Zoe", Menu.playerNameText.text);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void AnEmptyFirstRunNameKeepsTheProfileName() {
		Boot();
		Run(0.5f);
		// Eight backspaces clear the eight-character default. Confirming an empty name keeps
		// "Player 1" in both the menu and the saved profile.
		Type(new string('\b', 8));
		Assert.Equal("", Popups.playerNamePopup.playerNameTextField.text);
		Click("NameOk");
		Run(0.5f);
		Assert.Equal("Player 1", Menu.playerNameText.text);
		Assert.False(SettingsLocked);
		Assert.Contains("profiles=[{Key=\"Player 1\"", Conf);
		Assert.Contains("firstTime=false", Conf);
	}

	[Fact]
	public void FirstPlayAsksTheDifficultyThenPlayContinues() {
		BootNamed();
		Click("Play");
		Run(0.5f);
		DifficultyPopup d = Popups.difficultyPopup;
		// Casual is the default choice. Back returns to the menu without starting the game.
		Assert.True(d.casual.Checked);
		Click("DifficultyBack");
		Run(0.5f);
		Assert.True(Arrived("00_01_00"));
		Assert.False(d.gameObject.activeSelf);
		Assert.False(SettingsLocked);

		Click("Play");
		Run(0.5f);
		Click("Advanced");
		Click("DifficultyOk");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f), "not in chapter 1: " + Scene);
		Assert.Contains("advancedMode=true;", Conf);
		Click("lamp");
		GameConfig.Instance.ReturnToMainMenu();
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
		// Once a difficulty has been chosen, Play goes straight back into chapter 1 with the lamp
		// still on.
		Click("Play");
		Assert.False(d.gameObject.activeSelf);
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f), "not in chapter 1: " + Scene);
		Assert.Equal("on", Unit("lamp").CurrentState.name);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void NewGameIsOfferedWithASaveCanBeCancelledAndStartsChapterOneOver() {
		Boot();
		Assert.False(Menu.newGameBtn.gameObject.activeSelf);
		PlayFirstRun();
		Assert.Equal("started", Unit("chapter_start").CurrentState.name);
		Click("lamp");
		Assert.Equal("on", Unit("lamp").CurrentState.name);
		GameConfig.Instance.ReturnToMainMenu();
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
		Assert.True(Menu.newGameBtn.gameObject.activeSelf);

		// New Game is shown only once a save exists. It first asks for confirmation, and No does
		// not open the difficulty popup.
		Click("NewGame");
		Run(0.5f);
		Assert.Equal(StringsHelper.Create(0, 40).GetString(), Popups.simplePopup.messageText.text);
		Click("No");
		Run(0.5f);
		Assert.False(Popups.difficultyPopup.gameObject.activeSelf);
		Click("NewGame");
		Run(0.5f);
		Click("Yes");
		Run(0.5f);
		Click("DifficultyBack");
		Run(0.5f);
		Assert.True(Arrived("00_01_00"));
		// Yes followed by Back at the difficulty popup leaves the save untouched. Only Yes then OK
		// starts chapter 1 over, with the lamp back off.
		Assert.NotEqual("new_game", Unit("entry_point").CurrentState.name);
		Assert.False(SettingsLocked);

		Click("NewGame");
		Run(0.5f);
		Click("Yes");
		Run(0.5f);
		Click("DifficultyOk");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f), "not in chapter 1: " + Scene);
		Assert.Equal("off", Unit("lamp").CurrentState.name);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void QuitAsksFirst() {
		BootNamed();
		Assert.False(Menu.promoBtn.gameObject.activeSelf);
		Click("Quit");
		Run(0.5f);
		Assert.Equal(StringsHelper.Create(0, 43).GetString(), Popups.simplePopup.messageText.text);
		Click("No");
		Run(0.5f);
		Assert.False(StandInDriver.QuitRequested);
		Click("Quit");
		Run(0.5f);
		Click("Yes");
		// Yes requests quit at once, without running a frame.
		Assert.True(StandInDriver.QuitRequested);
	}

	[Fact]
	public void PromoTitlesFromThePromoFolderOpenTheirUrls() {
		Host.Start(Host.FindRoot(), Path.Combine(ConfigHome, "persistent"));
		// Each text file in the promo folder becomes a title named after the file, holding the URL
		// it opens. promo.png is copied in as the menu's promo picture.
		Streaming(sa => {
			string promo = Path.Combine(sa, GameDataGlobals.promoDirName);
			Directory.CreateDirectory(promo);
			File.WriteAllText(Path.Combine(promo, "alpha.txt"), "https://example.org/alpha\n");
			File.WriteAllText(Path.Combine(promo, "beta.txt"), "https://example.org/beta");
			Directory.CreateDirectory(Path.Combine(sa, "Menu"));
			File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Data", "pic.png"), Path.Combine(sa, "Menu", "promo.png"));
		});
		Assert.True(RunUntil(() => Arrived("00_01_00"), 30f));
		Run(0.5f);
		Click("NameOk");
		Run(0.5f);

		Assert.True(Menu.promoBtn.gameObject.activeSelf);
		Click("Promo");
		Run(0.5f);
		PromoLoader.PromoObject[] titles = DynamicManager<PromoLoader>.Instance.GameIcons;
		Assert.Equal(new[] { "alpha", "beta" }, titles.Select(t => t.plane.name));
		Assert.Equal(Popups.promoPopup.promoObjectsBind, titles[1].plane.parent);
		// Titles appear in name order under the popup's bind; the second sits at local y = 2/3.
		Assert.True(titles[1].plane.localPosition == new Vector3(0f, 2f / 3f, 0f));
		Click("beta");
		Assert.Equal(new[] { "https://example.org/beta" }, StandInDriver.OpenedUrls);
		Click("PromoClose");
		Run(0.5f);
		Assert.True(titles[1].plane.localScale == Vector3.zero);
		Assert.False(SettingsLocked);

		// Leaving the menu destroys the promo picture's material with the others'.
		Material picture = Menu.promoRenderer.sharedMaterial;
		Assert.NotNull(picture.mainTexture);
		Click("Play");
		Run(0.5f);
		Click("DifficultyOk");
		Assert.True(RunUntil(() => Arrived("01_01_00"), 30f));
		// Unity's overloaded == reports a destroyed Material as null.
		Assert.True(picture == null);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void MenuButtonsGlowOnHoverUnlessAPopupIsUp() {
		Boot();
		MainMenu menu = Menu;
		Hover("Play");
		// While the name popup is up, hovering Play leaves its glow at 0. After the popup closes,
		// hovering gives the button glow alpha 105/255 and the global glow 1, and moving away
		// resets both to 0.
		Assert.Equal(0f, menu.playBtn.glow.renderer.material.color.a);
		Hover(null);
		Click("NameOk");
		Hover("Play");
		Assert.Equal(105f / 255f, menu.playBtn.glow.renderer.material.color.a, 3);
		Assert.Equal(1f, menu.globalGlow.renderer.material.color.a, 3);
		Hover(null);
		Assert.Equal(0f, menu.playBtn.glow.renderer.material.color.a);
		Assert.Equal(0f, menu.globalGlow.renderer.material.color.a);
	}

	[Fact]
	public void ClickOutsideAnswersNoAndCancelsTheDifficulty() {
		BootNamed();
		SimplePopupResult? answer = null;
		Popups.ShowSimplePopup(0, 43, SimplePopupType.YESNO, r => answer = r);
		Run(0.5f);
		Assert.True(SettingsLocked);
		// While the popup is up, Play does nothing: no answer is given and the menu stays.
		Click("Play");
		Assert.Null(answer);
		Assert.True(Arrived("00_01_00"));
		// A click at screen point (5, 5), outside the popup, answers NO.
		Host.Click(new Vector3(5f, 5f, 0f));
		Assert.Equal(SimplePopupResult.NO, answer);
		Run(0.5f);
		Assert.False(Popups.simplePopup.gameObject.activeSelf);

		int difficulty = -1;
		Popups.difficultyPopup.Show(v => difficulty = v);
		Run(0.5f);
		// A click outside the difficulty popup hands 0 to its callback, then closes it and
		// releases the Settings lock.
		Host.Click(new Vector3(5f, 5f, 0f));
		Assert.Equal(0, difficulty);
		Run(0.5f);
		Assert.False(SettingsLocked);
		Assert.Empty(Exceptions);
	}
}
