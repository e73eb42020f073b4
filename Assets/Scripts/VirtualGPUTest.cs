/// <summary>
/// Rejects the vendor ids held in VMWARE, VIRTUALBOX and MICROSOFT and passes all other vendors;
/// the model argument plays no part.
/// </summary>
public sealed class VirtualGPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        const int VMWARE = 0x15AD;
        const int VIRTUALBOX = 0x80ee;
        const int MICROSOFT = 0x1414;

        if (vendor == VMWARE || vendor == VIRTUALBOX || vendor == MICROSOFT)
            return false;

        return true;
    }
}
