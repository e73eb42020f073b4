/*
 * A debug HUD, toggled with the M key, that shows average FPS. Unless liteOutput is set, it also
 * shows heap memory, app memory, scene cache and video cache counters read from other managers.
 * Awake turns updateInterval into a countdown and hides the HUD. Update refreshes the text once
 * per countdown while the camera is enabled and the background is active.
 */
using UnityEngine;

public class TimeManagerHUDFPS : MonoBehaviour
{
	#region Constants

	private const string DELIM = " / ";
	private const string KB = " KB";

	#endregion

	#region Public fields

	public TextMesh targetText;
	public bool liteOutput;
	public GameObject bg;
	public int updateInterval = 10;

	#endregion

	#region Private fields

	private int framesLeft = 10;
	#endregion

	#region Unity API

	void Awake()
	{
		if (updateInterval < 0)
		{
			updateInterval = 0;
		}else{
			// Decrementing makes updateInterval the number of frames per refresh. With 10,
			// framesLeft counts from 9 down to 0 and the text refreshes every tenth frame; a
			// negative value refreshes every frame.
			updateInterval--;
		}
		framesLeft = updateInterval;
		
		// Without a target text, the component disables itself before SetHUDState, so bg keeps its
		// scene state.
		if (!targetText)
		{
			this.enabled = false;
			return;
		}

		SetHUDState(false);
	}

	void SetHUDState(bool state)
	{
		bg.SetActive(state);
		targetText.gameObject.SetActive(state);
	}

	void TriggerHUD()
	{
		// The background's active state stands for the HUD's visibility.
		if (bg.activeInHierarchy)
		{
			SetHUDState(false);
		}
		else
		{
			SetHUDState(true);
		}
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.M))
			TriggerHUD();

		// camera is the Camera on the same object. While it is disabled or the HUD is hidden, the
		// countdown pauses.
		if (!camera.enabled || !bg.activeInHierarchy)
			return;

		if (framesLeft > 0)
		{
			framesLeft --;
		} else {
			framesLeft = updateInterval;
			
			if (liteOutput)
			{
				targetText.text = PerformanceManager.Instance.AvgFps.ToString("FPS: 0.00");
			}
			else
			{
				// Memory values are divided by 1024 and shown with a KB label.
				targetText.text = PerformanceManager.Instance.AvgFps.ToString("FPS: 0.00") +
					"\nHeap(cur/alloc): " + 
					(PerformanceManager.Instance.HeapUsedMem / 1024).ToString() + DELIM +
					(PerformanceManager.Instance.HeapAllocMem / 1024).ToString() + KB +
					"\nApp(cur/peak): " + 
					(PerformanceManager.Instance.AppUsedMem / 1024).ToString() + DELIM +
					(PerformanceManager.Instance.AppPeakMem / 1024).ToString() + KB +
					"\nSceneCache(used/max): " +
					AssetLoader.Instance.SceneCount.ToString() + DELIM +
					GameConfig.Instance.cachedScenesLimit.ToString() +
					"\nVideoCache(er/rd/us/mx): " + VideoCachingManager.Instance.ErrorObjectsCount.ToString() + DELIM +					
					VideoCachingManager.Instance.ActiveCacheSize.ToString() + DELIM + 
					VideoCachingManager.Instance.UsedCacheSize.ToString() + DELIM + 
					VideoCachingManager.Instance.cacheSize.ToString();
			}
		}
	}

	#endregion
}
