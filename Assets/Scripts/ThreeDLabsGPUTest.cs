/// <summary>
/// Rejects only the vendor id in ThreeD_LABS_CARD; every other vendor passes, and model is ignored.
/// </summary>
public sealed class ThreeDLabsGPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        const int ThreeD_LABS_CARD = 0x3D3D;

        if (vendor == ThreeD_LABS_CARD)
            return false;

        return true;
    }
}
