using Xunit;

namespace VFBPlus2.Tests
{
	[Collection("Plugin")]
	public class StartTests
	{
		readonly PluginFixture plugin;
		public StartTests(PluginFixture plugin) { this.plugin = plugin; }

		[Fact]
		public void InitializeAfterAcceptanceReturnsLicenceStateAndBuildsTheParts()
		{
			Assert.Equal(1, plugin.InitResult);
			Assert.NotNull(Root.Toolbar);
			Assert.NotNull(Root.History);
			Assert.NotNull(Root.CCHostForm);
			Assert.NotNull(Root.StamperForm);
		}
	}
}
