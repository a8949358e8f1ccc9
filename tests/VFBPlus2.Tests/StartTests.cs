/*
 * Checks the plug-in's start-up, licence gating, history size limit and shutdown against the one
 * PluginFixture that every test in the "Plugin" collection shares, so tests that swap static Root
 * members restore them in finally blocks.
 */
using System;
using System.IO;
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
			Assert.NotNull(Root.History);
			Assert.NotNull(Root.CCHostForm);
			Assert.NotNull(Root.StamperForm);
			Assert.Equal(plugin.FrameBuffer.Handle, Root.MainWindow.Handle);
			// Controls[3] is the toolbar panel; index 11 is its twelfth button, which
			// GetVFBHandles takes as ShowUIButton because the fixture gives all twelve the
			// CustButton class.
			Assert.Equal(plugin.FrameBuffer.Controls[3].Handle, Root.Toolbar.Handle);
			Assert.Equal(plugin.FrameBuffer.Controls[3].Controls[11].Handle, (IntPtr)Root.Toolbar.ShowUIButton);
			Assert.True(Root.Toolbar.Active);
		}

		[Fact]
		public void RejectedAgreementKeepsTheToolbarInactive()
		{
			int state = Root.LicenseState;
			bool active = Root.Toolbar.VFBPlusActive;
			// The state a rejection leaves, met where Initialize switches the toolbar on (before
			// Initialized is set, so no message box is shown).
			Root.LicenseState = -4;
			Root.Initialized = false;
			try
			{
				Root.Toolbar.VFBPlusActive = true;
				// The setter is expected to refuse activation under this licence state, so reading
				// back gives false.
				Assert.False(Root.Toolbar.VFBPlusActive);
			}
			finally
			{
				Root.LicenseState = state;
				Root.Initialized = true;
				Root.Toolbar.VFBPlusActive = active;
			}
		}

		[Fact]
		public void RenderSlaveDeletesHistoryOnlyPastTheSizeLimit()
		{
			// A render slave deletes without asking where a user is offered the deletion.
			SettingsClass settings = Root.Settings;
			Root.Settings = new SettingsClass { sizeWarning = true, historyPath = Path.Combine(PluginFixture.Home, "sizecheck") };
			string file = Path.Combine(Directory.CreateDirectory(Root.Settings.historyPath).FullName, "VFBPlus2_1_0.vfb");
			File.WriteAllBytes(file, new byte[1024]);
			Root.RenderSlaveMode = true;
			try
			{
				// The 1024-byte file is kept under a limit of 2048 and removed once the limit
				// drops to 0.
				Root.Settings.sizeWarningSize = 2048;
				Root.CheckTempFolderSize();
				Assert.True(File.Exists(file));
				Root.Settings.sizeWarningSize = 0;
				Root.CheckTempFolderSize();
				Assert.False(File.Exists(file));
			}
			finally
			{
				Root.RenderSlaveMode = false;
				Root.Settings = settings;
			}
		}

		[Fact]
		public void ShutdownDeletesHistoryWhenSetTo()
		{
			// The shared viewer and auto saver stay for the other tests; shutdown disposes stand-ins.
			Root.History.DeleteAllEntries(true);
			VFB viewer = Root.VFB;
			AutoSaver saver = Root.AutoSaver;
			Root.VFB = new VFB();
			Root.AutoSaver = new AutoSaver();
			try
			{
				// History was emptied first, so this single entry is the only one and a Count of 0
				// can come only from OnShutdown deleting it.
				Root.History.AddMaxscriptBitmap();
				Root.Settings.deleteHistoryOnShutdown = true;
				new Root().OnShutdown();
				Assert.Equal(0, Root.History.Count);
			}
			finally
			{
				Root.VFB = viewer;
				Root.AutoSaver = saver;
			}
		}
	}
}
