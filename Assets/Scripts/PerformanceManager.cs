using UnityEngine;
using System;
using System.Diagnostics;

/// <summary>
/// Frame timing for the game's own animations: DeltaTime is fetched from Time each frame and
/// AvgDeltaTime follows it smoothly. Turning DeltaTimeFetchEnabled off makes the next frame use the
/// average instead of its own time (a frame that may stall on loading), after which fetching
/// resumes.
/// </summary>
public class PerformanceManager : MonoBehaviour {
    public static PerformanceManager Instance = null;

    const float avgWeight = 0.1f;

    float deltaTime;
    float avgDeltaTime;

    public float DeltaTime { get { return deltaTime; } }
    public float AvgDeltaTime { get { return avgDeltaTime; } }
    public float AvgFps { get { return avgDeltaTime > 0 ? 1.0f / avgDeltaTime : 0; } }
    public bool DeltaTimeFetchEnabled { get; set; }

    public long HeapUsedMem { get { return GC.GetTotalMemory(false); } }
    // The heap size is the one at the last collection (0 before the first), never below what is in use.
    public long HeapAllocMem { get { return Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, HeapUsedMem); } }
    public long AppUsedMem { get { return Environment.WorkingSet; } }
    public long AppPeakMem { get { return Process.GetCurrentProcess().PeakWorkingSet64; } }

    void Awake() {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        DeltaTimeFetchEnabled = true;
        deltaTime = avgDeltaTime = Time.deltaTime;
    }

    void Update() {
        if (DeltaTimeFetchEnabled) {
            deltaTime = Time.deltaTime;
        } else {
            deltaTime = avgDeltaTime;
            DeltaTimeFetchEnabled = true;
        }

        avgDeltaTime = avgDeltaTime > 0 ? avgDeltaTime + (deltaTime - avgDeltaTime) * avgWeight : deltaTime;
    }
}
