/*
 * Checks that Settings.Default is one shared, synchronized instance and that Save followed by
 * Reload runs without throwing.
 */
using AllianceLogTool.Properties;
using Xunit;

namespace Tests {
	public class SettingsTests {
		[Fact]
		public void DefaultIsSharedSynchronizedAndSaves() {
			Assert.Same(Settings.Default, Settings.Default);
			Assert.True(Settings.Default.IsSynchronized);
			Settings.Default.Save();
			Settings.Default.Reload();
		}
	}
}
