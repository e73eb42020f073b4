/// <summary>
/// Fails any card whose vendor id equals MATROX_CARD and passes all other vendors; the model
/// argument is unused.
/// </summary>
public sealed class MatroxGPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        const int MATROX_CARD = 0x102B;

        if (vendor == MATROX_CARD)
            return false;

        return true;
    }
}
