using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VFBPlus2.Tests
{
	/// <summary>
	/// Starts the plug-in once, as the host does, from a settings file that records an earlier
	/// acceptance of the agreement, and attaches it to a host-like frame-buffer window. The
	/// stand-in's folders live in a new temporary folder.
	/// </summary>
	public class PluginFixture
	{
		[DllImport("libuser32.so")]
		static extern void StandInSetClassName(IntPtr hwnd, string name);

		public static readonly string Home = Path.Combine(Path.GetTempPath(), "vfbplus_" + Guid.NewGuid().ToString("N"));
		public readonly int InitResult;
		public readonly Form FrameBuffer;

		public PluginFixture()
		{
			// Mono ends the application (closing every window) on an exception in a window
			// procedure that nothing handles; here it is written out and the windows stay.
			Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception);
			Environment.SetEnvironmentVariable("VFBPLUS_HOME", Home);
			Directory.CreateDirectory(Path.Combine(Home, "config"));
			Directory.CreateDirectory(Path.Combine(Home, "scripts"));
			SettingsClass s = new SettingsClass();
			s.eulaApproved28 = true;
			s.version = Root.VFBPlusVersion;
			s.Serialize(Path.Combine(Home, "config", "VFBPlus2.cfg"));
			InitResult = Root.Initialize(IntPtr.Zero, false);
			Root.SystemInfo.SetMaxInfo("16 GB", "2024", "26000");

			// Children in z-order: [0] image window, [1] rollout B, [2] rollout A, [3] toolbar
			// window with the host's twelve buttons.
			FrameBuffer = new Form { ClientSize = new Size(800, 600) };
			Panel toolbar = new Panel { Bounds = new Rectangle(0, 0, 800, 32) };
			for (int i = 0; i < 12; i++)
				toolbar.Controls.Add(new Button { Bounds = new Rectangle(4 + 26 * i, 4, 24, 24) });
			FrameBuffer.Controls.AddRange(new Control[] { new Panel { Bounds = new Rectangle(0, 72, 800, 528) },
				new Panel { Bounds = new Rectangle(600, 32, 200, 40) }, new Panel { Bounds = new Rectangle(0, 32, 200, 40) }, toolbar });
			FrameBuffer.Show();
			foreach (Control b in toolbar.Controls)
				StandInSetClassName(b.Handle, "CustButton");
			Application.DoEvents();
			new Root().ImageViewerVisible(FrameBuffer.Handle);
		}
	}

	[CollectionDefinition("Plugin")]
	public class PluginCollection : ICollectionFixture<PluginFixture> { }
}
