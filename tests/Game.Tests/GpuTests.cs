/*
 * Checks the GPU filters' Test(vendor, device). Each vendor test returns false for the ids it
 * rejects and true for the others. GeneralGPUTest is passed zeros and decides from graphics memory
 * and render-texture support, which the test sets.
 */
using UnityEngine;
using Xunit;

public class GpuTests : World {
	[Fact]
	public void EachVendorTestRejectsItsCardsAndPassesOthers() {
		// Device 0x2A42 fails only under vendor 0x8086; device 0x0166 under 0x8086 passes, and so
		// does 0x2A42 under 0x10DE.
		Assert.False(new IntelGPUTest().Test(0x8086, 0x2A42));
		Assert.True(new IntelGPUTest().Test(0x8086, 0x0166));
		Assert.True(new IntelGPUTest().Test(0x10DE, 0x2A42));
		Assert.False(new MatroxGPUTest().Test(0x102B, 1));
		Assert.False(new PowerVRGPUTest().Test(0x1033, 1));
		Assert.False(new S3GPUTest().Test(0x5333, 1));
		Assert.False(new SISGPUTest().Test(0x1039, 1));
		Assert.False(new ThreeDLabsGPUTest().Test(0x3D3D, 1));
		Assert.False(new VirtualGPUTest().Test(0x15AD, 1));
		Assert.True(new VirtualGPUTest().Test(0x1002, 1));
	}

	[Fact]
	public void GeneralTestReadsTheSystemInfo() {
		StandInDriver.SetSystemInfo("graphicsMemorySize", 512);
		Assert.True(new GeneralGPUTest().Test(0, 0));
		// 256 of graphics memory fails where 512 passes, and turning render-texture support off
		// fails even with 512.
		StandInDriver.SetSystemInfo("graphicsMemorySize", 256);
		Assert.False(new GeneralGPUTest().Test(0, 0));
		StandInDriver.SetSystemInfo("graphicsMemorySize", 512);
		StandInDriver.SetSystemInfo("supportsRenderTextures", false);
		Assert.False(new GeneralGPUTest().Test(0, 0));
	}
}
