using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VFBPlus2.Tests
{
	/// <summary>
	/// Starts the plug-in once, as the host does, from a settings file that records an earlier
	/// acceptance of the agreement. The stand-in's folders live in a new temporary folder.
	/// </summary>
	public class PluginFixture
	{
		public static readonly string Home = Path.Combine(Path.GetTempPath(), "vfbplus_" + Guid.NewGuid().ToString("N"));
		public readonly int InitResult;

		public PluginFixture()
		{
			Environment.SetEnvironmentVariable("VFBPLUS_HOME", Home);
			Directory.CreateDirectory(Path.Combine(Home, "config"));
			Directory.CreateDirectory(Path.Combine(Home, "scripts"));
			SettingsClass s = new SettingsClass();
			s.eulaApproved28 = true;
			s.version = Root.VFBPlusVersion;
			s.Serialize(Path.Combine(Home, "config", "VFBPlus2.cfg"));
			InitResult = Root.Initialize(IntPtr.Zero, false);
		}
	}

	[CollectionDefinition("Plugin")]
	public class PluginCollection : ICollectionFixture<PluginFixture> { }
}
