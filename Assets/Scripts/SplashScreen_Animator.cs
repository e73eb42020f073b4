/*
 * Runs the splash sequence once its scene is visible. A coroutine reads splash1.cfg, splash2.cfg
 * and so on until one fails to load. Each file names a texture, which is looked up in the language
 * folder first. Every texture found becomes a copy of splashPlane, offset along z and queued
 * behind an empty copy. The queued planes are then faded one at a time and each held for
 * splashTime, after which the loader may proceed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

public class SplashScreen_Animator: GameSceneBaseComponent, ISceneActivationEventsReceiver {

	public float splashTime;
	public float fadeTime;

	public LoaderScene loader;
	public uint uid;
	public object fadeContext;

	void Awake()
	{
		Master.AddActivationEventsReceiver(this);
		uid = HelperFuncs.GenUID();
		enabled = false;
	}

	public void OnSceneActivated(bool isOffscreen)
	{
		if(!isOffscreen)
		{
			fadeContext = ObjectFader.Instance.CreateContext();
			enabled = true;
			StartCoroutine(PerformSplash());
		}
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		ObjectFader.Instance.DestroyContext(fadeContext);
		enabled = false;
	}

	public Material splashMaterial;
	public GameObject splashPlane;
	public int deltaZ;

	GameObject GenVoidPlane(int pos)
	{
		var retObj = Instantiate(splashPlane) as GameObject;
		retObj.transform.position = splashPlane.transform.position;
		retObj.transform.parent = splashPlane.transform.parent;
		retObj.name = "Void" + pos;

		var splashPos = retObj.transform.position;
		splashPos.z += deltaZ * pos;
		retObj.transform.position = splashPos;

		return retObj;
	}

	GameObject GenSplashPlane(Texture2D texture, int pos)
	{
		var retObj = GenVoidPlane(pos);
		var mobj = Instantiate(splashMaterial) as Material;
		mobj.mainTexture = texture;
		retObj.renderer.material = mobj;

		return retObj;
	}

	IEnumerator PerformSplash()
	{
		yield return null;
		Queue<GameObject> splashes = new Queue<GameObject>();
		splashes.Enqueue(GenVoidPlane(0));
		
		int spCnt = 1;
		while(true)
		{
			StAsTextItem spDesc = new StAsTextItem("splash" + spCnt, ".cfg");
			while(spDesc.Status == DataItem.DataStatus.Null) yield return null;
			if(spDesc.Status != DataItem.DataStatus.Loaded)
			{
				spDesc.Flush();
				break;
			}
			spCnt++;
			var splashFile = new StringReader(spDesc.Text);
			// Only the first line of the cfg is used, lower-cased, as the texture file name.
			string filename = splashFile.ReadLine().ToLower();
			splashFile.Dispose();

			// The empty second entry gives the fallback path "Splash//" followed by the file name.
			var paths = new string[] { LogicalUnitProcessor.Instance.langCode, "" };
			Texture2D texture = null;
			foreach(string p in paths)
			{
				StAsTexture2DItem ri = new StAsTexture2DItem("Splash/" + p + "/" + filename);
				while(ri.Status == DataItem.DataStatus.Null) yield return null;

				if(ri.Status == DataItem.DataStatus.Loaded)
				{
					texture = ri.TextureData;
					ri.Flush();
					break;
				}
				ri.Flush();
			}

			// spCnt has already been incremented, so spCnt - 1 is this file's number. For example,
			// splash1.cfg gives index 1, one deltaZ from the empty plane at 0. A texture that is
			// missing in both paths skips the entry.
			if(texture != null) splashes.Enqueue(GenSplashPlane(texture, spCnt - 1));

			spDesc.Flush();

			yield return null;
		}

		splashPlane.SetActive(false);
		yield return new WaitForEndOfFrame();

		while(true)
		{
			GameObject o = null;
			// The loop stops when one plane remains, so the last splash is never faded and stays
			// shown when the loader proceeds.
			if(splashes.Count > 1) o = splashes.Dequeue();
			else break;
			ObjectFader.Instance.Fade(o, false, true, ObjectFader.Operation.FadeIn, fadeTime,
				ObjectFader.Params.DisableRenderer, null, null, fadeContext);
			while(ObjectFader.Instance.CheckFadeStatus(o, fadeContext))
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(splashTime);
		}

		loader.waitForProceed = false;
	}
}
