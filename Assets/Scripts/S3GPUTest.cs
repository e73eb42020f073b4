/// <summary>
/// Rejects only the vendor id in S3_CARD; every other vendor passes, and model is ignored.
/// </summary>
public sealed class S3GPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        const int S3_CARD = 0x5333;

        if (vendor == S3_CARD)
            return false;

        return true;
    }
}
