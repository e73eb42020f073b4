/*
 * Loads the new-game chapter's autosave as a stage machine that starts when the scene is activated
 * onscreen. It then jumps to the global startup scene with no loader scene and nothing to preload.
 * Stages go purge cache, start the load, wait for the callback, check the result, build a config,
 * step the preload routine one frame at a time, and finally rearm the hint and change scene.
 * Deactivation or the final stage sets stage to -1 and disables the component.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class EndGameLauncher : GameSceneBaseComponent, ISceneActivationEventsReceiver
{
	//private props
	private int stage;
	private bool loadResult;

	private ChapterConfig chapterConfig;

	private IEnumerator loadRoutine;

	//event callbacks
	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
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

		// Moves the machine from the waiting stage 2 to 3.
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
				// Saves are not ignored here, and the chapter is always GameConfig's new-game
				// chapter.
				StartCoroutine(GameConfig.Instance.LoadAutosave(GameConfig.Instance.newGameChapter, OnSaveLoadedCallback, false));
				++stage;
				break;


			case 2:
				//Do nothing, waiting for callback from AssetLoader
				break;

			case 3:
				if(!loadResult)
				{
					Debug.LogWarning("Core chapter data load failed!");
					Application.Quit();
					break;
				}

				// A fresh config copies only startupScene from the global config, so nothing is
				// preloaded beyond what the routine itself does.
				chapterConfig = new ChapterConfig();
				chapterConfig.startupScene = GameConfig.Instance.globalChapterConfig.startupScene;

				chapterConfig.loaderScene = null;
				chapterConfig.preloadList = new HogScene[0];

				++stage;
				break;

			case 4:
				// Frame skip 0, with both flags true.
				loadRoutine = GameConfig.Instance.ScenePreloadRoutine(0, true, true, chapterConfig);
				++stage;
				break;

			case 5:
				if(!loadRoutine.MoveNext())
				{
					++stage;
				}
				break;

			case 6:
				//set scene title hint with respect to loaded config
				HintButton.Instance.Rearm(true);

				AssetLoader.Instance.PushSceneOnTop(String.Format("{0:00}_{1:00}_{2:00}", Master.chapter, Master.scene, Master.suffix));
				master.GoTo(chapterConfig.startupScene, null, false);

				//BAIL OUT
				enabled = false;
				// Stage -1 falls to the default case, so Update stays off even if the component is
				// re-enabled before activation.
				stage = -1;
				break;

			default:
				enabled = false;
				break;
		}
	}
}
