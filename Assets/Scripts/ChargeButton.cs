using UnityEngine;

/// <summary>
/// A button that charges before it can be pushed. SetTime(t) arms it to be pushable after t seconds
/// (at once for 0); a negative time unarms it. The height of chargeIndicator follows the charge, and
/// chargedEffect shows from the moment it is pushable until DeactivateEffect or a push. A drop of
/// the charge (unarming, or arming again) drains the indicator over the show/hide time unless
/// noUnarmEffect is set.
/// </summary>
public class ChargeButton : SimpleButton
{
    public enum Status
    {
        Unarmed,
        Charging,
        Charged,
        Moving,
    }

    public Transform chargeIndicator;
    public GameObject chargedEffect;

    protected bool noUnarmEffect;

    private float chargeTime = -10000;
    private float timeLeft;
    private float charge;
    private bool wasEnabled;
    private Vector3 indicatorScale;

    protected Status status
    {
        get
        {
            if (moving)
                return Status.Moving;
            if (chargeTime < 0)
                return Status.Unarmed;
            return PushEnabled ? Status.Charged : Status.Charging;
        }
    }

    public bool PushEnabled
    {
        get { return chargeTime >= 0 && timeLeft <= 0; }
    }

    protected override void Awake()
    {
        base.Awake();
        if (chargeIndicator != null)
            indicatorScale = chargeIndicator.localScale;
        DeactivateEffect();
    }

    protected void SetTime(float time)
    {
        chargeTime = time;
        timeLeft = time;
        wasEnabled = false;
        DeactivateEffect();
    }

    protected void DeactivateEffect()
    {
        if (chargedEffect != null)
            chargedEffect.SetActive(false);
    }

    public override bool CheckHit(Vector2 globalPos, bool turnOff)
    {
        bool hit = base.CheckHit(globalPos, turnOff);
        if (hit && turnOff)
            DeactivateEffect();
        return hit;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (timeLeft > 0)
            timeLeft -= dt;
        if (PushEnabled && !wasEnabled && chargedEffect != null)
            chargedEffect.SetActive(true);
        wasEnabled = PushEnabled;

        float target = chargeTime < 0 ? 0 : (chargeTime > 0 ? 1 - Mathf.Max(timeLeft, 0) / chargeTime : 1);
        charge = target < charge && !noUnarmEffect ?
            Mathf.Max(target, charge - dt / GameConfig.Instance.buttonsShowHideTime) : target;
        if (chargeIndicator != null)
            chargeIndicator.localScale = new Vector3(indicatorScale.x, indicatorScale.y * charge, indicatorScale.z);
    }
}
