using System;
using UnityEngine;

/// <summary>
/// The mark the hint button puts where the hint is; it plays like a puff.
/// </summary>
public class HintEffect : ISpyPuffEffect
{
    public void Animate(Vector3 pos, Action<PrefabComponentCollector<HintEffect>.Controller> onComplete,
        PrefabComponentCollector<HintEffect>.Controller ctl)
    {
        Play(pos, delegate { onComplete(ctl); });
    }
}
