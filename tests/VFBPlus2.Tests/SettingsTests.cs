/*
 * Tests for the settings dialog, the external-application editor, batch apply and the update
 * check, all driven through the plug-in's own forms. Each test points Root.settingsFile at a fresh
 * temporary folder and starts from a SettingsClass with only the agreement accepted. Modal windows
 * are handled by Answer, which polls Application.OpenForms from a WinForms timer, so its callback
 * runs inside whatever modal loop the action opened. Version checks are answered by a loopback
 * HttpListener that Serve starts and writes into the settings. The assembly turns off parallel
 * runs, so the static Root state each test changes is never touched by two tests at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VFBPlus2.ColorCorrection;
using VFBPlus2.Controls;
using VFBPlus2.Settings;
using Xunit;

namespace VFBPlus2.Tests
{
	/// <summary>Settings dialog, external applications, batch apply and the update check.</summary>
	[Collection("Plugin")]
	public class SettingsTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "vfbset_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Saved at construction so Dispose can restore the path the fixture started with; the
		/// constructor then redirects it.
		/// </summary>
		readonly string settingsFile = Root.settingsFile;

		public SettingsTests(PluginFixture plugin)
		{
			Directory.CreateDirectory(dir);
			Root.settingsFile = Path.Combine(dir, "VFBPlus2.cfg");
			// A new SettingsClass means fields changed by an earlier test (Apps, update address,
			// reminder flags) do not carry over, and every Save or Load here uses the temporary
			// file.
			Root.Settings = new SettingsClass { eulaApproved28 = true };
			// Emptied so that history indexes and the images a test adds start from nothing.
			Root.History.DeleteAllEntries(true);
		}

		public void Dispose()
		{
			// Emptied again so other classes in the collection do not see the images added here.
			Root.History.DeleteAllEntries(true);
			Root.settingsFile = settingsFile;
			Directory.Delete(dir, true);
		}

		/// <summary>Runs action and hands each window it opens to answer (a UI timer looks for them); returns their types.</summary>
		static List<Type> Answer(Action action, Action<Form> answer)
		{
			List<Type> seen = new List<Type>();
			// Snapshot of the forms already visible, so only windows opened by the action are
			// reported.
			HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>().Where(f => f.Visible));
			// A WinForms timer ticks on the UI thread even while ShowDialog or a message box runs
			// its own loop, which is how answer reaches a window the action is blocked on.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					// ToList copies the collection because answer may close forms while it is
					// being walked.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
						if (f.Visible && !before.Contains(f))
						{
							seen.Add(f.GetType());
							// The timer is stopped while answer runs, so a nested Answer or a
							// modal window opened by answer is not re-entered by this timer; it
							// restarts afterwards to catch the next window, one window per tick.
							timer.Stop();
							answer(f);
							timer.Start();
							return;
						}
				};
				timer.Start();
				// action runs synchronously; once it returns the timer is disposed, so a window
				// still open after that is never answered.
				action();
			}
			return seen;
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches the whole subtree; [0] throws if no control has that name, which fails the
			// test.
			return (T)parent.Controls.Find(name, true)[0];
		}

		static void Accept(Form f)
		{
			((Button)f.AcceptButton).PerformClick();
		}

		[Theory]
		[InlineData("9.5", true)]
		[InlineData("2.81", false)]
		public void CheckNowOnTheGeneralPageShowsTheNewVersionWindowOnlyForANewerVersion(string served, bool shown)
		{
			// Starts as true so an unchecked chkRemind in the window can be seen turning it off;
			// when no window appears it stays true, which is what the !shown assert expects.
			Root.Settings.remindAboutNewVersion = true;
			using (Serve(served))
				Dialog(0, (form, page) =>
				{
					List<Type> seen = Answer(Find<Button>(page, "btnUpdate").PerformClick, f =>
					{
						Find<CheckBox>(f, "chkRemind").Checked = false;
						Find<Button>(f, "btnCancel").PerformClick();
					});
					// Serving 9.5 must open exactly one NewVersionWindow and serving 2.81 must
					// open none.
					Assert.Equal(shown ? new[] { typeof(NewVersionWindow) } : new Type[0], seen);
				});
			// Reloads from settingsFile so the asserts check what was written to disk, not only
			// what is held in memory.
			SettingsClass.Load();
			// The invariant culture makes "9.5" parse as 9.5f whatever the machine's locale.
			Assert.Equal(float.Parse(served, System.Globalization.CultureInfo.InvariantCulture), Root.Settings.latestVersionOnNet);
			Assert.Equal(!shown, Root.Settings.remindAboutNewVersion);
		}

		[Fact]
		public void ScheduledCheckDoesNotShowAVersionAgainWhenReminderIsOff()
		{
			Root.Settings.checkForUpdates = true;
			// The asked-about version equals the one served, so the scheduled check must not show
			// a window.
			Root.Settings.latestVersionAskedAbout = 9.5f;
			using (Serve("9.5"))
			{
				List<Type> seen = Answer(() =>
				{
					// The test expects constructing NetOps to start the scheduled check; the loop
					// waits up to 300 × 10 ms for the result, pumping messages so it can reach the
					// UI thread.
					new NetOps();
					for (int i = 0; i < 300 && Root.Settings.latestVersionOnNet == 0; i++)
					{
						Application.DoEvents();
						Thread.Sleep(10);
					}
				}, Accept);
				Assert.Empty(seen);
				Assert.Equal(9.5f, Root.Settings.latestVersionOnNet);
			}
		}

		/// <summary>Answers the version at the address the settings hold.</summary>
		static HttpListener Serve(string version)
		{
			// Binding port 0 lets the OS choose a free loopback port; the probe is stopped so
			// HttpListener can take that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			HttpListener server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			// The server ignores the path and answers every request the same way.
			Root.Settings.updateAddress = "http://127.0.0.1:" + port + "/version.txt";
			// A background thread does not keep the process alive. Disposing the listener makes
			// GetContext throw, and the catch ends the loop quietly.
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext c = server.GetContext();
						byte[] text = Encoding.ASCII.GetBytes(version + "\n");
						c.Response.OutputStream.Write(text, 0, text.Length);
						c.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			return server;
		}

		[Fact]
		public void CommandLineApplicationGetsTheSavedImagesPath()
		{
			Root.History.AddMaxscriptBitmap();
			string record = Path.Combine(dir, "args.txt");
			// The script writes each argument on its own line to a .tmp file and then renames it,
			// so the polling loop never reads a half-written record.
			File.WriteAllText(Path.Combine(dir, "app.sh"), "printf '%s\\n' \"$@\" > \"" + record + ".tmp\"; mv \"" + record + ".tmp\" \"" + record + "\"\n");
			ExternalApplication app = new ExternalApplication { Name = "Recorder", Path = "/bin/sh", Extension = "png" };
			// The default Arguments are kept after the script path and -i; the asserts expect them
			// to become the path of the saved PNG.
			app.Arguments = "\"" + Path.Combine(dir, "app.sh") + "\" -i " + app.Arguments;
			app.Launch(Root.VFB.ImageA);
			// Waits up to 500 × 10 ms for the renamed record.
			for (int i = 0; i < 500 && !File.Exists(record); i++)
				Thread.Sleep(10);
			string[] args = File.ReadAllLines(record);
			Assert.Equal("-i", args[0]);
			Assert.EndsWith(".png", args[1]);
			// 0x89 followed by "PNG" opens every PNG file.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(args[1]).Take(4).ToArray());
		}

		[Theory]
		[InlineData("shot_0001.png")]
		[InlineData("list.ifl")]
		public void BatchAppliesTheFilesAndPutsTheSuffixBeforeTheFrameNumber(string chosen)
		{
			foreach (string name in new[] { "shot_0001.png", "shot_0002.png" })
				using (Bitmap b = new Bitmap(64, 64))
				{
					using (Graphics g = Graphics.FromImage(b))
						g.Clear(Color.FromArgb(200, 100, 50));
					b.Save(Path.Combine(dir, name), ImageFormat.Png);
				}
			// The list names both frames and one missing file; either the first frame or the list
			// must give the same two outputs.
			File.WriteAllLines(Path.Combine(dir, "list.ifl"), new[] { "shot_0001.png", "shot_0002.png", "missing.png" });
			new ColorInfo { MatrixEnabled = true, Saturation = 0f }.SaveToFile(Path.Combine(dir, "grey.vcs"));
			// A greyed pixel has R equal to G, so G above R at (1, 62) shows the rectangle stamp
			// was drawn after the colour correction.
			Stamper.StampingInfo stamp = new Stamper.StampingInfo { Active = true };
			stamp.Add(typeof(Stamper.StamperRectangleLayer));
			stamp.SaveToFile(Path.Combine(dir, "bar.xml"));
			// The test relies on pathSource's browse button taking the chosen file from this
			// variable.
			Environment.SetEnvironmentVariable("VFBPLUS_OPEN_FILE", Path.Combine(dir, chosen));
			using (BatchApplyCC batch = new BatchApplyCC())
				Assert.Single(Answer(() => batch.ShowDialog(), f =>
				{
					// Browsing the source must raise exactly one MessageBoxExt, which is accepted.
					Assert.Equal(new[] { typeof(MessageBoxExt) }, Answer(Find<PathBox>(f, "pathSource").Controls.OfType<Button>().First().PerformClick, Accept));
					Find<ComboBox>(f, "cmbDestType").SelectedIndex = 1;
					// With index 1 in both combos and suffix "cc", shot_0001.png is expected to
					// become shot_cc0001.png.
					Find<ComboBox>(f, "cmbPreSuf").SelectedIndex = 1;
					Find<TextBox>(f, "tbPreSuf").Text = "cc";
					Find<CheckBox>(f, "chkApplyCC").Checked = true;
					Find<RadioButton>(f, "radCCFromFile").Checked = true;
					Find<PathBox>(f, "pathCC").Path = Path.Combine(dir, "grey.vcs");
					Find<CheckBox>(f, "chkApplyStamp").Checked = true;
					Find<RadioButton>(f, "radStampFromFile").Checked = true;
					Find<PathBox>(f, "pathStamp").Path = Path.Combine(dir, "bar.xml");
					Find<Button>(f, "btnOk").PerformClick();
				}));
			// Cleared so later browsing is not redirected.
			Environment.SetEnvironmentVariable("VFBPLUS_OPEN_FILE", null);
			foreach (string name in new[] { "shot_cc0001.png", "shot_cc0002.png" })
				using (Bitmap b = new Bitmap(Path.Combine(dir, name)))
				{
					Color grey = b.GetPixel(4, 4), bar = b.GetPixel(1, 62);
					Assert.True(grey.R == grey.G && grey.G == grey.B, name + " " + grey);
					Assert.True(bar.G > bar.R, name + " " + bar);
				}
		}

		/// <summary>Shows the settings dialog at a page and hands it with that page to act.</summary>
		static void Dialog(int index, Action<SettingsForm, Control> act)
		{
			// index selects the starting page; Controls[0] of pnlPage is the page being shown.
			using (SettingsForm form = new SettingsForm(index))
			{
				((Form)form).Show();
				Application.DoEvents();
				act(form, Find<Panel>(form, "pnlPage").Controls[0]);
			}
		}

		[Fact]
		public void SettingsDialogOpensEveryPageOkWritesCancelDoesNotAndResetSavesDefaults()
		{
			using (SettingsForm form = new SettingsForm(-1))
			{
				((Form)form).Show();
				Application.DoEvents();
				TreeView tree = Find<TreeView>(form, "tvPrefs");
				// Clearing first makes the next assignment a real change even if General was
				// already selected, so the page is loaded again.
				tree.SelectedNode = null;
				tree.SelectedNode = tree.Nodes.Find("ndGeneral", true)[0];
				Assert.IsType<GeneralSettings>(Find<Panel>(form, "pnlPage").Controls[0]);
			}
			Dialog(2, (form, page) =>
			{
				TreeView tree = Find<TreeView>(form, "tvPrefs");
				HashSet<Type> pages = new HashSet<Type>();
				// Flattens the root nodes and their direct children only, two levels deep.
				foreach (TreeNode node in tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())))
				{
					tree.SelectedNode = node;
					pages.Add(Find<Panel>(form, "pnlPage").Controls[0].GetType());
				}
				Assert.Equal(11, pages.Count);
				// Goes back to the third root node, whose first checkbox the asserts tie to
				// saveCCinScene.
				tree.SelectedNode = tree.Nodes[2];
				page.Controls.OfType<CheckBox>().First().Checked = false;
				Find<Button>(form, "btnOk").PerformClick();
			});
			Assert.False(Root.Settings.saveCCinScene);
			Dialog(2, (form, page) =>
			{
				page.Controls.OfType<CheckBox>().First().Checked = true;
				Find<Button>(form, "btnCancel").PerformClick();
			});
			SettingsClass.Load();
			Assert.False(Root.Settings.saveCCinScene);
			Dialog(2, (form, page) =>
			{
				// Reset must ask once for confirmation. The reload after Cancel shows true, so
				// Reset writes the defaults to the file by itself.
				Assert.Single(Answer(Find<Button>(form, "btnReset").PerformClick, Accept));
				Assert.True(page.Controls.OfType<CheckBox>().First().Checked);
				Find<Button>(form, "btnCancel").PerformClick();
			});
			SettingsClass.Load();
			Assert.True(Root.Settings.saveCCinScene);
		}

		[Fact]
		public void ApplicationAddedInItsDialogReachesTheSettingsAndACancelledEditChangesNothing()
		{
			Dialog(6, (form, page) =>
			{
				Answer(Find<Button>(page, "btnNew").PerformClick, f =>
				{
					// Accepting the empty form must raise one MessageBoxExt and leave the form
					// open, so its fields can then be filled.
					Assert.Equal(new[] { typeof(MessageBoxExt) }, Answer(((Button)f.AcceptButton).PerformClick, Accept));
					f.Controls.OfType<TextBox>().First().Text = "Viewer";
					f.Controls.OfType<PathBox>().First().Path = "/bin/true";
					// Typed with a leading dot; the assert below expects "png" to be stored.
					f.Controls.OfType<ComboBox>().Last().Text = ".png";
					Accept(f);
				});
				Find<ListView>(page, "lvApps").Items[0].Selected = true;
				Answer(Find<Button>(page, "btnEdit").PerformClick, f =>
				{
					f.Controls.OfType<TextBox>().First().Text = "Changed";
					((Button)f.CancelButton).PerformClick();
				});
				Find<Button>(form, "btnOk").PerformClick();
			});
			ExternalApplication app = Assert.Single(Root.Settings.Apps);
			Assert.Equal(new[] { "Viewer", "/bin/true", "png" }, new[] { app.Name, app.Path, app.Extension });
		}
	}
}
