/// <summary>
/// The hint button: Rearm(true) makes a hint ready at once (a chapter start), Rearm(false) starts
/// the recharge after a hint.
/// </summary>
public class HintButton : ChargeButton
{
    public static HintButton Instance;

    public float rechargeTime = 60.0f;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public void Rearm(bool instant)
    {
        SetTime(instant ? 0 : rechargeTime);
    }
}
