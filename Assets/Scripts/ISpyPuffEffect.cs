using System;
using UnityEngine;

/// <summary>
/// A puff at a point: the object grows from nothing to its own size over duration, then reports
/// back so its pool can take it.
/// </summary>
public class ISpyPuffEffect : MonoBehaviour
{
    public float duration = 0.5f;

    private Vector3 scale;
    private float timeLeft = -1;
    private Action done;

    void Awake()
    {
        scale = transform.localScale;
    }

    public void Animate(Vector3 pos, Action<PrefabComponentCollector<ISpyPuffEffect>.Controller> onComplete,
        PrefabComponentCollector<ISpyPuffEffect>.Controller ctl)
    {
        Play(pos, delegate { onComplete(ctl); });
    }

    protected void Play(Vector3 pos, Action onDone)
    {
        transform.position = pos;
        transform.localScale = Vector3.zero;
        timeLeft = duration;
        done = onDone;
    }

    void Update()
    {
        if (timeLeft < 0)
            return;
        timeLeft -= Time.deltaTime;
        transform.localScale = scale * (timeLeft > 0 ? 1 - timeLeft / duration : 1);
        if (timeLeft > 0)
            return;
        timeLeft = -1;
        done();
    }
}
