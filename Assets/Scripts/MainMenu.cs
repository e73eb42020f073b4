/*
 * Drives the main menu scene: buttons, hover glow, profile name, popups and the per-language menu
 * images. Offscreen activation loads the images, lays out the buttons by save state and re-enables
 * their colliders. Onscreen activation turns on Update and, the first time the game runs, asks for
 * a profile name while the Settings lock is held. Update raycasts each left click and sends it to
 * the matching button handler. Play or New Game may first show a difficulty popup, then sets
 * entry_point and goes to scene 0,0,0. Offscreen deactivation clears the renderers' materials and
 * disposes the loaded images.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.IO;

using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

using CodeStage.Tools.Extensions;

//==============================================================================
public class MainMenu : GameSceneBaseComponent, ISceneActivationEventsReceiver
{
	//config
	public MenuButton promoBtn;
	public MenuButton playBtn;
	public MenuButton newGameBtn;
	public MenuButton optionsBtn;
	public MenuButton quitBtn;
	public MenuButton manageProfilesBtn;

	public TextMesh playerNameText;

	public StringID clickToChangeText;
	public TextMesh clickToChangeName;

	public Transform globalGlow;

	/// <summary>
	/// Created once in Awake with AutoKill and reused for every glow tween.
	/// </summary>
	TweenParms glowTweenParams;

	/// <summary>
	/// Looked up in OnEnable; while it is locked, Update ignores clicks.
	/// </summary>
	HLMNodeBase settingsLock;

	//global materials
	public Material dynamicSample;


	/// <summary>
	/// Created on offscreen activation and disposed on offscreen deactivation.
	/// </summary>
	private ImageLoader promoImage;
	private ImageLoader logoImage;
	private ImageLoader playImage;
	private ImageLoader newGameImage;
	private ImageLoader optionsImage;
	private ImageLoader quitImage;

	public Renderer promoRenderer;
	public Renderer logoRenderer;
	public Renderer playRenderer;
	public Renderer newGameRenderer;
	public Renderer optionsRenderer;
	public Renderer quitRenderer;

	//==============================================================================
	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
		enabled = false;

		// Only these four buttons drive the glow; the promo and profile buttons have no hover
		// hooks.
		playBtn.onEnter = OnMenuItemEnter;
		playBtn.onExit = OnMenuItemExit;

		newGameBtn.onEnter = OnMenuItemEnter;
		newGameBtn.onExit = OnMenuItemExit;

		optionsBtn.onEnter = OnMenuItemEnter;
		optionsBtn.onExit = OnMenuItemExit;

		quitBtn.onEnter = OnMenuItemEnter;
		quitBtn.onExit = OnMenuItemExit;

		glowTweenParams = new TweenParms().AutoKill(true);

		// This label is rendered once, at Awake.
		FontManager.Instance.RenderTextMesh(clickToChangeName, clickToChangeText);
	}

	void OnEnable()
	{
		settingsLock = HLMNodeBase.FindNode("Settings");
	}

	//button events
	void OnMenuItemEnter()
	{
		// Killing the running tween first stops a fade-out and a fade-in from fighting over the
		// same material.
		HOTween.Kill(globalGlow.renderer.material);
		// Fades the glow to full alpha over 0.3 seconds.
		HOTween.To(globalGlow.renderer.material, 0.3f, glowTweenParams.NewProp("color", new PlugColor(new Color32(176, 209, 255, 255))).Delay(0f));
	}
	void OnMenuItemExit()
	{
		HOTween.Kill(globalGlow.renderer.material);
		// Fades the glow to zero alpha over 0.5 seconds, after a 0.15 second delay.
		HOTween.To(globalGlow.renderer.material, 0.5f, glowTweenParams.NewProp("color", new PlugColor(new Color32(176, 209, 255, 0))).Delay(0.15f));
	}

	void OnPlay()
	{
		DynamicManager<AudioManager>.Instance.Play(SoundID.Create(SoundType.MENU_CLICK));

		// A MenuState of 0 asks for difficulty before starting.
		if(MenuState == 0) //FIRST TIME START
		{
			ServicePopups.Instance.ShowDifficultyPopup(OnPlayDifficultySelected);
		}

		else
		{
			ContinueGame();
		}
	}

	void OnPlayDifficultySelected(int difficulty)		///awkward and cumbrous, preserve backwards compat
	{
		// A difficulty of 0 returns without changing any setting or starting the game.
		if(difficulty == 0) {return;}

		// Only 2 turns advanced mode on; any other non-zero value turns it off.
		GameConfig.Instance.configParams.advancedMode = difficulty == 2 ? true : false;
		ContinueGame();
	}

	void OnNewGame()
	{
		DynamicManager<AudioManager>.Instance.Play(SoundID.Create(SoundType.MENU_CLICK));
		// Only a YES answer goes on, to the difficulty popup and then NewGame.
		ServicePopups.Instance.ShowSimplePopup(0, 40, SimplePopupType.YESNO, NewGameQuestionResult);
	}

	void OnOptions()
	{
		DynamicManager<AudioManager>.Instance.Play(SoundID.Create(SoundType.MENU_CLICK));

		ServicePopups.Instance.ShowSettingsPopup(false);
	}

	void OnQuit()
	{
		AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK));

		ServicePopups.Instance.ShowSimplePopup(0, 43, SimplePopupType.YESNO, QuitQuestionResult);
	}

	void OnManageProfiles()
	{
		AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK));

		ServicePopups.Instance.ShowProfilesPopup(OnProfilesClose);
	}

	void OnManagePromo()
	{
		AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK));

		ServicePopups.Instance.ShowPromoPopup();
	}

	void OnProfilesClose()
	{
		// Redraws the name in case the popup changed the current profile or its name.
		FontManager.Instance.RenderTextMesh(playerNameText, GameConfig.Instance.configParams.profiles[GameConfig.Instance.configParams.currentProfile].Key);
	}

	private void NewGameQuestionResult(SimplePopupResult result)
	{
		if(result == SimplePopupResult.YES)
		{
			ServicePopups.Instance.ShowDifficultyPopup(OnNewGameDifficultySelected);
		}
	}

	private void OnNewGameDifficultySelected(int difficulty)			///awkward and cumbrous, preserve backwards compat
	{
		if(difficulty == 0) {return;}

		GameConfig.Instance.configParams.advancedMode = difficulty == 2 ? true : false;
		NewGame();
	}

	void QuitQuestionResult(SimplePopupResult result)
	{
		if(result == SimplePopupResult.YES)
		{
			GameConfig.Instance.PerformQuit();
		}
	}

	//==============================================================================
	//scene state callbacks

	public void OnSceneActivated(bool offscreen)
	{
		if(!offscreen)
		{
			enabled = true;

			//passive, call after onSceneDeactvated
			if(GameConfig.Instance.configParams.firstTime)
			{
				ServicePopups.Instance.ShowPlayerNamePopup(GameConfig.Instance.configParams.profiles[GameConfig.Instance.configParams.currentProfile].Key, OnFirstTimeProfileRename);
				settingsLock.IsLocked = true;
			}
		}

		else
		{
			logoImage = new ImageLoader("logo", dynamicSample);
			playImage = new ImageLoader("play", dynamicSample);
			newGameImage = new ImageLoader("new", dynamicSample);
			optionsImage = new ImageLoader("options", dynamicSample);
			quitImage = new ImageLoader("quit", dynamicSample);

			promoImage = new ImageLoader("promo", dynamicSample);

			// Each material comes from ImageLoader.material, which gives null when no texture was
			// found and the sample material while the texture is still loading.
			logoRenderer.material = logoImage.material;
			playRenderer.material = playImage.material;
			newGameRenderer.material = newGameImage.material;
			optionsRenderer.material = optionsImage.material;
			quitRenderer.material = quitImage.material;

			promoRenderer.material = promoImage.material;

			//============
			//disable skipping saving
			GameConfig.Instance.skipSave = false;

			if(MenuState == 0) //FIRST TIME START
			{
				// With no save, New Game is hidden and Options and Quit move up 0.03 to close the
				// gap.
				newGameBtn.gameObject.SetActive(false);

				optionsBtn.transform.SetLocalPositionY(-0.07f);
				quitBtn.transform.SetLocalPositionY(-0.1f);

			} else
			{
				newGameBtn.gameObject.SetActive(true);

				optionsBtn.transform.SetLocalPositionY(-0.1f);
				quitBtn.transform.SetLocalPositionY(-0.13f);
			}

			// The promo button is shown only when the promo loader is ready.
			if(DynamicManager<PromoLoader>.Instance.IsReady)
			{
				promoBtn.gameObject.SetActive(true);				//promo popup
			} else
			{
				promoBtn.gameObject.SetActive(false);				//promo popup
			}

			// The glow starts with zero alpha, so it stays invisible until a hover fades it in.
			globalGlow.renderer.material.color = new Color32(86, 178, 255, 0);

			// These colliders are turned back on because OnSceneDeactivated turns them off.
			playBtn.collider.enabled = true;
			newGameBtn.collider.enabled = true;
			optionsBtn.collider.enabled = true;
			quitBtn.collider.enabled = true;
			manageProfilesBtn.collider.enabled = true;
			promoBtn.collider.enabled = true;							//promo popup

			int profileNum = GameConfig.Instance.configParams.currentProfile;

			FontManager.Instance.RenderTextMesh(playerNameText, GameConfig.Instance.configParams.profiles[profileNum].Key);
		}
	}

	void OnFirstTimeProfileRename(string result)
	{
		// A null or empty answer keeps the existing profile name.
		if(!string.IsNullOrEmpty(result))
		{
			GameConfig.Instance.RenameProfile(result, GameConfig.Instance.configParams.currentProfile);			///preserve backwards compat!
			FontManager.Instance.RenderTextMesh(playerNameText, GameConfig.Instance.configParams.profiles[GameConfig.Instance.configParams.currentProfile].Key);
		}

		// firstTime is cleared and saved whatever the answer, so the name popup is not shown on
		// the next activation.
		GameConfig.Instance.configParams.firstTime = false;
		GameConfig.Instance.SaveSettings();

		settingsLock.IsLocked = false;
	}

	public void OnSceneDeactivated(bool offscreen)
	{
		enabled = false;

		//promo popup, buttons are removed while popup is active for sure!
		playBtn.collider.enabled = false;
		newGameBtn.collider.enabled = false;
		optionsBtn.collider.enabled = false;
		quitBtn.collider.enabled = false;
		manageProfilesBtn.collider.enabled = false;

		if(offscreen)
		{
			// Renderers are cleared before Dispose destroys the generated materials and textures
			// they would otherwise still point to.
			logoRenderer.material = null;
			playRenderer.material = null;
			newGameRenderer.material = null;
			optionsRenderer.material = null;
			quitRenderer.material = null;
			promoRenderer.material = null;
			logoImage.Dispose();
			playImage.Dispose();
			newGameImage.Dispose();
			optionsImage.Dispose();
			quitImage.Dispose();
			promoImage.Dispose();
		}
	}

	//==============================================================================
	//Logic
	private int MenuState
	{
		get
		{
			if(LogicalUnitProcessor.Instance != null)
			{
				// Gives the save_found unit's state number, or 0 when the processor is missing;
				// Play and the button layout treat 0 as a first-time start.
				return LogicalUnitProcessor.Instance.units["save_found"].currentStateNum;
			}

			return 0;
		}
	}

	private void ContinueGame()
	{
		DynamicManager<PromoLoader>.Instance.CancelLoad();
		enabled = false;

		// Continue sets entry_point to state 0 and New Game sets it to 2; both go to scene 0,0,0.
		LogicalUnitProcessor.Instance.units["entry_point"].currentStateNum = 0;
		master.GoTo(new HogScene(0, 0, 0), null, true);
	}

	private void NewGame()
	{
		DynamicManager<PromoLoader>.Instance.CancelLoad();
		enabled = false;

		LogicalUnitProcessor.Instance.units["entry_point"].currentStateNum = 2;
		master.GoTo(new HogScene(0, 0, 0), null, true);
	}

	void Update()
	{
		if(Input.GetMouseButtonDown(0))
		{
			RaycastHit hit = new RaycastHit();
			Ray ray = Master.cam.ScreenPointToRay(Input.mousePosition);

			// The lock is checked after the ray is built, but before any raycast or dispatch.
			if(settingsLock.IsLocked) {return;}

			if(Physics.Raycast(ray, out hit))
			{
				// The first button whose transform matches the hit gets the click; hits on any
				// other object do nothing.
				if(hit.transform == playBtn.transform)
				{
					OnPlay();
				} else if(hit.transform == newGameBtn.transform)
				{
					OnNewGame();
				} else if(hit.transform == optionsBtn.transform)
				{
					OnOptions();
				} else if(hit.transform == quitBtn.transform)
				{
					OnQuit();
				} else if(hit.transform == manageProfilesBtn.transform)
				{
					OnManageProfiles();
				} else if(hit.transform == promoBtn.transform)
				{
					OnManagePromo();
				}
			}
		}
	}

	/// <summary>
	/// Loads one menu image, first from the language folder and then from the global one, and wraps
	/// it in a copy of a sample material. The copy is made lazily once the texture has loaded.
	/// </summary>
	private class ImageLoader : IDisposable
	{
		//private props
		private Material generated;
		private Material sample;

		private string mname;

		private StAsTexture2DItem texReader;

		public Material material
		{
			get
			{
				// The getter gives null if no texture was found and the sample while loading. Once
				// the texture is loaded it clones the sample, assigns the texture, flushes the
				// reader and caches the clone.
				if(generated == null)
				{
					if(texReader == null)
					{
						return null;
					}

					if(texReader.Status != DataItem.DataStatus.Loaded)
					{
						return sample;
					}

					generated = Instantiate(sample) as Material;
					generated.name = mname;

					//upload data
					generated.mainTexture = texReader.TextureData;
					texReader.Flush();
					texReader = null;
				}

				return generated;
			}
		}

		public ImageLoader(string name, Material sample)
		{
			mname = name;
			generated = null;
			this.sample = sample;

			// The language code is tried first, then string.Empty in its place.
			string[] splitSequence = {LogicalUnitProcessor.Instance.langCode, string.Empty};		//try local texture first, then global



			foreach(string splitter in splitSequence)
			{
				string rooturl = "Menu/" + splitter + "/" + name;
				texReader = new StAsTexture2DItem(rooturl, ".png");

				// A reader in Error or Dump status is flushed and dropped so the next folder is
				// tried; if both fail texReader stays null.
				if(texReader.Status == DataItem.DataStatus.Error || texReader.Status == DataItem.DataStatus.Dump)
				{
					texReader.Flush();
					texReader = null;
				} else
				{
					break;
				}
			}
		}

		public void Dispose()
		{
			if(generated != null)
			{
				// The texture is detached, then the texture and the cloned material are both
				// destroyed; the sample is left alone.
				var resultingTexture = generated.mainTexture;
				generated.mainTexture = null;
				Destroy(resultingTexture);
				Destroy(generated);
			}

			generated = null;
		}
	}
}
