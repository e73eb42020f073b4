using System;
using UnityEngine;

/// <summary>
/// Flies from a found object to its line in the find list in the given time, reports the landing,
/// and after trailTime more reports that it is done.
/// </summary>
public class ISpyHopEffect : MonoBehaviour
{
    public float trailTime = 0.3f;

    private Vector3 startPos;
    private float time;
    private float passed = -1;
    private bool landed;
    private Action<PrefabComponentCollector<ISpyHopEffect>.Controller> onHop, onAll;
    private PrefabComponentCollector<ISpyHopEffect>.Controller controller;

    public Vector3 EndPos { get; private set; }

    public void Animate(Vector3 startPos, Vector3 endPos, float time,
        Action<PrefabComponentCollector<ISpyHopEffect>.Controller> onHopComplete,
        Action<PrefabComponentCollector<ISpyHopEffect>.Controller> onAllComplete,
        PrefabComponentCollector<ISpyHopEffect>.Controller ctl)
    {
        this.startPos = startPos;
        EndPos = endPos;
        this.time = time;
        onHop = onHopComplete;
        onAll = onAllComplete;
        controller = ctl;
        transform.position = startPos;
        landed = false;
        passed = 0;
    }

    void Update()
    {
        if (passed < 0)
            return;
        passed += Time.deltaTime;
        transform.position = Vector3.Lerp(startPos, EndPos, time > 0 ? Mathf.Min(passed / time, 1) : 1);
        if (!landed && passed >= time)
        {
            landed = true;
            onHop(controller);
        }
        if (passed < time + trailTime)
            return;
        passed = -1;
        onAll(controller);
    }
}
