/*
 * Runs a per-frame stage machine that prepares a chapter when its scene is activated onscreen. It
 * purges the asset cache, then reads the entry_point unit to pick the chapter, whether saves are
 * ignored and whether the menu config is used. It loads the autosave through a coroutine unless
 * the entry is menu or current_chapter. Then it either hands off to the config's loader scene or
 * steps the preload routine itself before going to the startup scene. Stage is set to -1 and the
 * component disabled whenever the machine stops, and the default case disables any stage it does
 * not know.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ChapterLauncher : GameSceneBaseComponent, ISceneActivationEventsReceiver
{
	//private props
	private int stage;
	/// <summary>
	/// Set by the save callback, or forced to true when the save load is skipped.
	/// </summary>
	private bool loadResult;
	private bool loadMenu;
	private bool ignoreSaves;

	/// <summary>
	/// The chapter passed to LoadAutosave; each branch of stage 1 overwrites it.
	/// </summary>
	private int startupChapter = 1;

	private ChapterConfig chapterConfig;

	private IEnumerator loadRoutine;

	//event callbacks
	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
		// Starts disabled so Update runs only after OnSceneActivated sets stage 0.
		enabled = false;
	}

	public void OnSceneActivated(bool offscreen)
	{
		if(!offscreen)
		{
			stage = 0;
			enabled = true;
		}
	}

	public void OnSceneDeactivated(bool offscreen)
	{
		stage = -1;
		enabled = false;
	}

	//==============================================================================
	void OnSaveLoadedCallback(bool result)
	{
		loadResult = result;

		// Moves the machine from the waiting stage 3 to 4. If LoadAutosave calls back before its
		// first yield, this increment and the one after StartCoroutine still add up to stage 4.
		++stage;
	}

	//==============================================================================
	void Update()
	{
		switch (stage)
		{
			case 0:			//cleanup after previous scene
				AssetLoader.Instance.PurgeCache();

				++stage;
				break;

			case 1:

				if(LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name == "next_chapter")
				{
					//apply a patch
					LogicalUnitProcessor.Instance.units["user_progress"].currentStateNum = LogicalUnitProcessor.Instance.units["user_progress"].CurrentState.nextStateNum;

					ignoreSaves = true;
					loadMenu = false;

					startupChapter = LogicalUnitProcessor.Instance.units["user_progress"].currentStateNum + 1;

				} else if(LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name == "new_game")
				{
					ignoreSaves = true;
					loadMenu = false;
					startupChapter = GameConfig.Instance.newGameChapter;
				}

				else
				{
					// Any entry other than next_chapter or new_game uses the new-game chapter
					// number with saves honoured, and uses the menu config only when the entry is
					// menu.
					loadMenu = LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name == "menu" ? true : false;

					ignoreSaves = false;
					startupChapter = GameConfig.Instance.newGameChapter;
				}

				++stage;
				break;

			case 2:
				//load scene config
				if(LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name != "menu" && LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name != "current_chapter")
				{
					StartCoroutine(GameConfig.Instance.LoadAutosave(startupChapter, OnSaveLoadedCallback, ignoreSaves));
					++stage;
				} else
				{
					//simulate succeeded load
					loadResult = true;
					// Skips the waiting stage 3 and goes straight to the result check in stage 4.
					stage += 2;
				}

				break;

			case 3:
				//Do nothing, waiting for callback from AssetLoader
				break;

			case 4:
				if(!loadResult)
				{
					Debug.LogWarning("Core chapter data load failed!");
					Application.Quit();
					// The break leaves stage at 4 while the application quits.
					break;
				}

				chapterConfig = loadMenu ? GameConfig.Instance.globalChapterConfig : GameConfig.Instance.currentChapterConfig;

				// Without a loader scene or a non-empty preload list, the config is normalised and
				// preloading is done here in stages 5 to 7.
				if(chapterConfig.loaderScene == null || chapterConfig.preloadList == null || chapterConfig.preloadList.Length == 0)
				{
					chapterConfig.loaderScene = null;
					chapterConfig.preloadList = new HogScene[0];

					++stage;
					break;
				}

				//BAIL OUT
				enabled = false;
				stage = -1;

				// Hands off to the loader scene, and this machine stops.
				master.GoTo(chapterConfig.loaderScene, null, false);
				break;


			case 5:
				// Frame skip 0, with both flags true unless the menu is being loaded.
				loadRoutine = GameConfig.Instance.ScenePreloadRoutine(0, !loadMenu, !loadMenu, chapterConfig);
				++stage;
				break;

			case 6:
				// Steps the routine once per frame, and moves on only when it reports that it has
				// finished.
				if(!loadRoutine.MoveNext())
				{
					++stage;
				}
				break;

			case 7:
				//BAIL OUT
				enabled = false;
				stage = -1;

				//set scene title hint with respect to loaded config
				if(!loadMenu)
				{
					HintButton.Instance.Rearm(true);
				} else
				{
					// On the menu path entry_point is reset to its first state, and no hint is
					// rearmed.
					LogicalUnitProcessor.Instance.units["entry_point"].currentStateNum = 0;
				}

				// The pushed name pads each number to two digits, so chapter 3, scene 12, suffix 0
				// gives 03_12_00.
				AssetLoader.Instance.PushSceneOnTop(String.Format("{0:00}_{1:00}_{2:00}", Master.chapter, Master.scene, Master.suffix));
				master.GoTo(chapterConfig.startupScene, null, false);
				break;

			default:
				enabled = false;
				break;
		}
	}
}
