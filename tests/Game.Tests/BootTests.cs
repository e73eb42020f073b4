/*
 * Starts the game from the found root with a fresh config home and runs frames until scene
 * 00_01_00 arrives, then checks the scenes passed on the way, the entry unit's reset state, the
 * written params.conf, the shown name popup and that nothing threw.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class BootTests : World {
	[Fact]
	public void BootsThroughLauncherAndLoaderToTheMenu() {
		List<string> seen = new List<string>();
		Host.Start(Host.FindRoot(), ConfigHome);
		Assert.Equal("menu", Unit("entry_point").CurrentState.name);
		Assert.True(RunUntil(() => {
			// Each scene is recorded once, on the first frame it is current, so the expected list
			// is the order of first visits, not how long each one lasted.
			if(Scene != null && !seen.Contains(Scene))
				seen.Add(Scene);
			return Arrived("00_01_00");
		}, 30f));
		Assert.Equal(new[] { "00_00_00", "00_02_00", "00_01_00" }, seen);
		Assert.Null(GameConfig.Instance.currentChapterConfig);
		Assert.Equal(0, Unit("entry_point").currentStateNum);
		Assert.True(File.Exists(Path.Combine(SaveFolder, "params.conf")));
		Assert.True(ServicePopups.Instance.playerNamePopup.gameObject.activeSelf);
		Assert.Empty(Exceptions);
	}
}
