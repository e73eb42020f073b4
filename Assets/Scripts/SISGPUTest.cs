/// <summary>
/// Rejects only the vendor id in SIS_CARD; every other vendor passes, and model is ignored.
/// </summary>
public sealed class SISGPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        const int SIS_CARD = 0x1039;

        if (vendor == SIS_CARD)
            return false;

        return true;
    }
}
