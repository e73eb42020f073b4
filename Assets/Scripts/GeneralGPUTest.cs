/*
 * Passes the running GPU only with at least 500 MB of video memory, image effect and render
 * texture support, and shader level 30 or above. Vendor and model are ignored.
 */
using UnityEngine;

public sealed class GeneralGPUTest : IVideoCardTest 
{
    public bool Test(int vendor, int model) 
    {
        if (SystemInfo.graphicsMemorySize < 500)
            return false;

        if (!SystemInfo.supportsImageEffects)
            return false;

        if (!SystemInfo.supportsRenderTextures)
            return false;

        if (SystemInfo.graphicsShaderLevel < 30)
            return false;

        return true;
    }
}
