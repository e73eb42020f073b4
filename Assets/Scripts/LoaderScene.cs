/*
 * Preloads a chapter's scenes while its own scene is shown, then moves on to the chapter's startup
 * scene. When the loader starts it reads entry_point once to choose the menu or current chapter
 * config, then resets entry_point to its first state. The preload routine is built with the
 * configurable frame skip and stepped once per frame. If waitForProceed is set, it holds after
 * loading until the flag is cleared, then rearms the hint (except for the menu), pushes the
 * current scene name and changes scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class LoaderScene : GameSceneBaseComponent, ISceneActivationEventsReceiver
{
	//config props
	public bool enableInterface = true;
	/// <summary>
	/// While true, stage 3 holds after preloading has finished.
	/// </summary>
	public bool waitForProceed = false;
	/// <summary>
	/// Passed to ScenePreloadRoutine as its first argument.
	/// </summary>
	public int frameSkip = 5;

	//private props
	private int stage;
	private bool loadMenu;

	private IEnumerator loadRoutine;
	private ChapterConfig chapterConfig;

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
	void Update()
	{
		switch(stage)
		{
			case 0:
				if(LogicalUnitProcessor.Instance.units["entry_point"].CurrentState.name == "menu")
				{
					loadMenu = true;
				}

				else
				{
					loadMenu = false;
				}

				// The reset happens after loadMenu is cached, so the later stages still see the
				// original choice.
				LogicalUnitProcessor.Instance.units["entry_point"].currentStateNum = 0;

				++stage;
				break;

			case 1:
				chapterConfig = loadMenu ? GameConfig.Instance.globalChapterConfig : GameConfig.Instance.currentChapterConfig;

				loadRoutine = GameConfig.Instance.ScenePreloadRoutine(frameSkip, !loadMenu, !loadMenu, chapterConfig);

				++stage;
				break;

			case 2:
				if(!loadRoutine.MoveNext())
				{
					++stage;
				}
				break;


			case 3:
				if(waitForProceed)
				{
					// Waits here every frame until waitForProceed becomes false.
					break;
				}

				++stage;
				break;

			case 4:
				//BAIL OUT
				enabled = false;
				stage = -1;

				//set scene title hint with respect to loaded config
				if(!loadMenu)
				{
					HintButton.Instance.Rearm(true);
				}

				// Each part pads to two digits, for example 1, 2, 0 gives 01_02_00.
				AssetLoader.Instance.PushSceneOnTop(String.Format("{0:00}_{1:00}_{2:00}", Master.chapter, Master.scene, Master.suffix));
				master.GoTo(chapterConfig.startupScene, null, false);
				break;

			default:
				enabled = false;
				break;
		}
	}
}
