/*
 * Fails cards whose vendor id matches IMAGINATION_TECH or NEC and passes every other vendor; the
 * model argument is unused.
 */
using UnityEngine;

public sealed class PowerVRGPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        const int IMAGINATION_TECH = 0x104A;
        const int NEC = 0x1033;

        if (vendor == IMAGINATION_TECH || vendor == NEC)
            return false;

        return true;
    }
}
