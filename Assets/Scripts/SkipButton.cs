/*
 * A single skip button built on ChargeButton. Rearm stores a push callback and a time for the base
 * button, and Unarm clears the callback. TrySkip runs the callback only while the base reports
 * PushEnabled, and it unarms after a successful skip, so one arming yields at most one skip.
 */
using UnityEngine;

public class SkipButton : ChargeButton
{
    public static SkipButton Instance;

    public delegate bool PushCallback();
    PushCallback pushCallback;

    protected override void Awake()
    {
        base.Awake();

        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;

        // Starts unarmed, using the same SetTime value that Unarm uses.
        SetTime(-10000);
    }

    protected override void OnDisable()
    {
        // Instance is cleared on disable, not just on destroy, so a disabled button is no longer
        // reachable through it.
        if (Instance == this)
            Instance = null;

        base.OnDisable();
    }

    public void Rearm(PushCallback callback, float time, bool _noUnarmEffect = false)
    {
        pushCallback = callback;

        noUnarmEffect = _noUnarmEffect;

        SetTime(time);
    }

    public void Unarm()
    {
        pushCallback = null;

        SetTime(-10000);
    }

    /// <summary>
    /// While pushing is not enabled, a moving button never registers a hit. Otherwise the effect is
    /// switched off and a press counts as a hit when its squared distance from Position is below
    /// sqrRadius, which avoids a square root.
    /// </summary>
    public override bool CheckHit(Vector2 globalPos, bool turnOff)
    {
        if (!PushEnabled)
        {
            if (status == Status.Moving)
                return false;

            DeactivateEffect();

            var mapClickPos = globalPos - Position;
            if (mapClickPos.sqrMagnitude < sqrRadius)
                return true;
        }
        else
            return base.CheckHit(globalPos, turnOff);

        return false;
    }

    public bool TrySkip()
    {
        // The callback can veto the skip by returning false, which leaves the button armed.
        if (PushEnabled && pushCallback())
        {
            Unarm();

            return true;
        }

        return false;
    }
}
