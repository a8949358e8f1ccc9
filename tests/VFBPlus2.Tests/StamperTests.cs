/*
 * Tests for the stamp held by the running plug-in, reached through Root.VFB.StampingInfo. The
 * stamp is changed by loading serialized StampingInfo through Root.StamperForm, by setting the
 * stamp window's controls, or through host calls on a Root instance. Load builds a stamp the way a
 * scene would, Select marks layers and tells the form to refresh its panels, and Find gets the
 * form's controls by name, so every control assert follows a Select. Each test gets new settings
 * and its own folder; Dispose loads an empty stamp and deletes the folder so no layers carry over.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VFBPlus2.Controls;
using VFBPlus2.Stamper;
using Xunit;

namespace VFBPlus2.Tests
{
	/// <summary>The stamp of the running plug-in, edited through its stamp window and the host's calls.</summary>
	[Collection("Plugin")]
	public class StamperTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "stamptests_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Entry object for host calls: frame, scene string and numeric commands.
		/// </summary>
		readonly Root host = new Root();

		public StamperTests(PluginFixture plugin)
		{
			Directory.CreateDirectory(dir);
			// New settings so that flags such as useDefaultStamp and saveStampingInScene set by
			// one test do not affect another.
			Root.Settings = new SettingsClass();
			// Keeps at least one history image so that ImageA exists for the tests that read it.
			if (Root.History.Count == 0)
				Root.History.AddMaxscriptBitmap();
		}

		public void Dispose()
		{
			Root.StamperForm.LoadFromXMLString(new StampingInfo().Serialize());
			Directory.Delete(dir, true);
		}

		static StampingInfo Stamp { get { return Root.VFB.StampingInfo; } }

		/// <summary>
		/// The cast throws if layer i is not a text layer.
		/// </summary>
		static StamperTextLayer Text(int i) { return (StamperTextLayer)Stamp.Layers[i]; }

		/// <summary>Puts layers of these types (index 0 on top) into the plug-in's stamp as a scene would.</summary>
		static void Load(params Type[] types)
		{
			StampingInfo s = new StampingInfo { Active = true };
			// Added from the end because, as the tests rely on, each Add puts its layer at index
			// 0; Load(A, B) therefore gives Layers [A, B].
			for (int i = types.Length - 1; i >= 0; i--)
				s.Add(types[i]);
			Root.StamperForm.LoadFromXMLString(s.Serialize());
		}

		/// <summary>Selects the layers of these indexes as a click in the viewer does.</summary>
		static void Select(params int[] indexes)
		{
			for (int i = 0; i < Stamp.Layers.Count; i++)
				Stamp.Layers[i].Selected = Array.IndexOf(indexes, i) >= 0;
			Root.StamperForm.UpdateSelection();
		}

		static T Find<T>(string name) where T : Control { return (T)Root.StamperForm.Controls.Find(name, true)[0]; }

		string FilePath(string name) { return Path.Combine(dir, name); }

		[Fact]
		public void TextVariablesResolveToImageAndSystemValues()
		{
			Root.History.AddMaxscriptBitmap();
			// Frame 12 gives {Frame} = 12.
			host.SetFrame(12);
			Root.SystemInfo.SetMaxInfo("16 GB", "2024", "26000");
			// The renderer's second named value, samples, is set to "8" for {samples}; an unknown
			// {nothing} is expected to show "Unknown".
			Root.VFB.ImageA.Renderer = new RendererType("Test", "noise, samples");
			Root.VFB.ImageA.RendererValues[1] = "8";
			Load(typeof(StamperTextLayer));
			Text(0).Text = "Frame {Frame} on {PCName} {MaxVersion} {samples} {nothing}";
			// {MaxVersion} is expected to be the third SetMaxInfo argument, 26000.
			Assert.Equal("Frame 12 on " + Environment.MachineName + " 26000 8 Unknown", Text(0).DisplayText);
		}

		[Fact]
		public void MergedStampFileAddsItsLayersBehindTheCurrentOnes()
		{
			Load(typeof(StamperRectangleLayer), typeof(StamperImageLayer));
			Root.StamperForm.SaveStamp(FilePath("a.xml"));
			Load(typeof(StamperTextLayer));
			// true merges: the existing text layer stays on top and the file's two layers follow
			// in their saved order.
			Assert.True(Root.StamperForm.LoadOrMergeStamp(FilePath("a.xml"), true));
			Assert.Equal(new[] { typeof(StamperTextLayer), typeof(StamperRectangleLayer), typeof(StamperImageLayer) },
				Stamp.Layers.ConvertAll(l => l.GetType()));
		}

		[Fact]
		public void WindowAddsClonesAndDeletesLayers()
		{
			Load();
			Root.StamperForm.Visible = true;
			try
			{
				// The test expects index 2 of the layer-type list to be the image layer; New
				// followed by Clone gives two of them.
				Find<ComboBox>("cmbLayerType").SelectedIndex = 2;
				Find<Button>("btnNew").PerformClick();
				Find<Button>("btnClone").PerformClick();
				Assert.True(Stamp.Layers.TrueForAll(l => l is StamperImageLayer) && Stamp.Layers.Count == 2);
				Select(0, 1);
				Find<Button>("btnDelete").PerformClick();
				Assert.Empty(Stamp.Layers);
			}
			finally
			{
				// Hidden even when an assert fails, so later tests do not run with the window
				// shown.
				Root.StamperForm.Visible = false;
			}
		}

		[Fact]
		public void InvalidStampFileIsRefusedAndTheLayersStay()
		{
			Load(typeof(StamperTextLayer));
			// Well-formed XML that is not a stamp.
			File.WriteAllText(FilePath("bad.xml"), "<nothing/>");
			bool refused = false;
			// Load would block on its error box, so a UI timer watches for the MessageBoxExt and
			// accepts it.
			using (Timer timer = new Timer { Interval = 50 })
			{
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
						if (f is MessageBoxExt && f.Visible)
						{
							refused = true;
							((Button)f.AcceptButton).PerformClick();
						}
				};
				timer.Start();
				// false replaces the stamp rather than merging into it.
				Root.StamperForm.LoadOrMergeStamp(FilePath("bad.xml"), false);
			}
			Assert.True(refused);
			Assert.IsType<StamperTextLayer>(Assert.Single(Stamp.Layers));
		}

		[Fact]
		public void ImageLayerDrawsItsFileAndOneWhoseFileIsGoneDrawsNothing()
		{
			using (Bitmap red = new Bitmap(4, 4))
			{
				using (Graphics g = Graphics.FromImage(red))
					g.Clear(Color.Red);
				red.Save(FilePath("red.png"));
				// Saved twice and deleted after the stamp file is written, so the second layer
				// points to a file that is missing at load time.
				red.Save(FilePath("gone.png"));
			}
			StampingInfo s = new StampingInfo { Active = true };
			s.Add(typeof(StamperImageLayer));
			s.Add(typeof(StamperImageLayer));
			((StamperImageLayer)s.Layers[0]).Filename = FilePath("red.png");
			((StamperImageLayer)s.Layers[1]).Filename = FilePath("gone.png");
			// Only the second layer moves to the top right; the red pixel near the bottom left
			// shows where the first one draws by default.
			s.Layers[1].Alignment = ContentAlignment.TopRight;
			s.SaveToFile(FilePath("img.xml"));
			File.Delete(FilePath("gone.png"));
			// Loading must succeed even though one file is missing.
			Assert.True(Root.StamperForm.LoadOrMergeStamp(FilePath("img.xml"), false));
			Size size = Stamp.ImageSize;
			using (Bitmap b = Stamp.ToBitmap(size.Width, size.Height))
			{
				Assert.Equal(Color.Red.ToArgb(), b.GetPixel(1, size.Height - 2).ToArgb());
				// Alpha 0 at the top right: the layer without a file draws nothing.
				Assert.Equal(0, b.GetPixel(size.Width - 2, 1).A);
			}
			// A file that is no image leaves the layer with nothing to draw.
			File.WriteAllText(FilePath("bad.png"), "not an image");
			// Assigning a file that is not an image throws, and afterwards the red corner is
			// transparent.
			Assert.ThrowsAny<Exception>(() => ((StamperImageLayer)Stamp.Layers[0]).Filename = FilePath("bad.png"));
			using (Bitmap b = Stamp.ToBitmap(size.Width, size.Height))
				Assert.Equal(0, b.GetPixel(1, size.Height - 2).A);
		}

		[Fact]
		public void ImagePanelSizesEverySelectedLayerKeepingItsAspect()
		{
			Load(typeof(StamperImageLayer), typeof(StamperImageLayer));
			StamperImageLayer wide = (StamperImageLayer)Stamp.Layers[1];
			// Unlocked while only the height changes, so wide takes a new ratio, which the lock
			// then keeps.
			wide.LockAspect = false;
			wide.HeightP = 50;
			wide.LockAspect = true;
			Select(0, 1);
			// Both layers get width 200: layer 0 becomes 200 × 200, and wide keeps the 2:1 ratio
			// set above, becoming 200 × 100.
			Find<Spinner>("spnWidth").IntValue = 200;
			Assert.Equal(new[] { 200, 200, 200, 100 }, new[] { ((StamperImageLayer)Stamp.Layers[0]).WidthP, ((StamperImageLayer)Stamp.Layers[0]).HeightP, wide.WidthP, wide.HeightP });
			// The selected heights differ, so the height spinner shows blank text.
			Assert.Equal("", Find<Spinner>("spnHeight").Controls[0].Text);
		}

		[Fact]
		public void SceneStringGivesTheStampBack()
		{
			// The test relies on this flag for GetCurrentStamperString to return the stamp.
			Root.Settings.saveStampingInScene = true;
			Load(typeof(StamperTextLayer), typeof(StamperRectangleLayer));
			Text(0).Text = "scene";
			string scene = host.GetCurrentStamperString();
			// Emptied in between, so the checked values can only come from the scene string.
			Load();
			host.SetCurrentStamperString(scene);
			Assert.True(Stamp.Active);
			Assert.Equal("scene", Text(0).Text);
			Assert.IsType<StamperRectangleLayer>(Stamp.Layers[1]);
		}

		[Fact]
		public void DefaultStampIsLoadedAtStart()
		{
			StampingInfo s = new StampingInfo();
			s.Add(typeof(StamperRectangleLayer));
			s.SaveToFile(FilePath("default.xml"));
			Root.Settings.useDefaultStamp = true;
			Root.Settings.defaultStampPath = FilePath("default.xml");
			Load();
			// The current stamp is made inactive, so Active being true below must come from the
			// default file loaded at start.
			Stamp.Active = false;
			// A second form is created only to run the start-up load, and is disposed afterwards.
			using (new StamperForm())
			{
				Assert.True(StampingInfo.Global.Active);
				Assert.IsType<StamperRectangleLayer>(Assert.Single(StampingInfo.Global.Layers));
			}
		}

		[Fact]
		public void StamperCommandsSaveLoadMergeAndReadTextLayers()
		{
			Load(typeof(StamperTextLayer));
			Text(0).Text = "{PCName}";
			// Returns 1 for a writable path and 0 when the folder does not exist.
			Assert.Equal(1, host.Command(0x1120, 0, FilePath("c.xml")));
			Assert.Equal(0, host.Command(0x1120, 0, FilePath("no/such/c.xml")));
			// After this call with c.xml, 0x1130 reports 2 layers; after 0x1100 with the same file
			// it reports 1 again; a missing file gives 0.
			Assert.Equal(1, host.Command(0x1110, 0, FilePath("c.xml")));
			Assert.Equal(2, host.Command(0x1130));
			Assert.Equal(1, host.Command(0x1100, 0, FilePath("c.xml")));
			Assert.Equal(0, host.Command(0x1100, 0, FilePath("missing.xml")));
			Assert.Equal(1, host.Command(0x1130));
			// Index 1 reaches the only layer, so these string commands count from 1. The raw text
			// is returned here, and after 0x1160 the resolved machine name.
			Assert.Equal("{PCName}", host.StringCommand(0x1140, 1));
			host.Command(0x1160);
			Assert.Equal(Environment.MachineName, host.StringCommand(0x1150, 1));
			// 0x1010 is expected to return 0 at first and 1 after 0x1000.
			Assert.Equal(0, host.Command(0x1010, 0));
			Assert.Equal(0, host.Command(0x1000));
			Assert.Equal(1, host.Command(0x1010, 1));
		}

		[Fact]
		public void CloneKeepsImageLayerSpacing()
		{
			Load(typeof(StamperImageLayer));
			StamperImageLayer layer = (StamperImageLayer)Stamp.Layers[0];
			// Unlocked so the two spacing values can differ; the clone at index 0 must copy both
			// values and the lock.
			layer.SpacingLockAspect = false;
			layer.SpacingWidth = 30;
			layer.SpacingHeight = 10;
			Stamp.Clone(layer);
			StamperImageLayer clone = (StamperImageLayer)Stamp.Layers[0];
			Assert.Equal(new[] { 30, 10 }, new[] { clone.SpacingWidth, clone.SpacingHeight });
			Assert.False(clone.SpacingLockAspect);
		}

		[Fact]
		public void TextSizeKeepsHalfSteps()
		{
			Load(typeof(StamperTextLayer));
			Select(0);
			// 12.5 must not be rounded to a whole size.
			Find<Spinner>("spnSize").FloatValue = 12.5f;
			Assert.Equal(12.5f, Text(0).Size);
		}

		[Fact]
		public void DifferingGlowOpacityShowsBlank()
		{
			Load(typeof(StamperTextLayer), typeof(StamperTextLayer));
			// The two glow opacities differ, so the spinner shows blank text.
			Text(1).GlowOpacity = 40;
			Select(0, 1);
			Assert.Equal("", Find<Spinner>("spnGlowOpacity").Controls[0].Text);
		}

		[Fact]
		public void LayersSharingAlignmentAndOffsetShowThem()
		{
			Load(typeof(StamperTextLayer), typeof(StamperTextLayer), typeof(StamperTextLayer));
			Stamp.Layers[0].Alignment = ContentAlignment.TopLeft;
			for (int i = 1; i < 3; i++)
			{
				Stamp.Layers[i].Alignment = ContentAlignment.BottomRight;
				Stamp.Layers[i].Offset = new Point(4, 6);
			}
			// Selecting layer 0 first fills the panels with TopLeft; selecting 1 and 2 must switch
			// them to the shared BottomRight (index 8) and X offset 4.
			Select(0);
			Select(1, 2);
			Assert.Equal(8, Find<ComboBox>("cmbLayerAlign").SelectedIndex);
			Assert.Equal(4, Find<Spinner>("spnLayerOffsetX").IntValue);
		}

		[Fact]
		public void NewAlignmentKeepsOffsetOfLayersAlreadyAligned()
		{
			Load(typeof(StamperTextLayer), typeof(StamperTextLayer));
			Stamp.Layers[0].Alignment = ContentAlignment.TopLeft;
			Stamp.Layers[0].Offset = new Point(5, 5);
			Stamp.Layers[1].Offset = new Point(7, 7);
			Select(0, 1);
			// Index 8 is BottomRight. Layer 0 changes alignment, so its offset goes back to empty;
			// layer 1, which the test expects to be bottom-right already, keeps (7, 7).
			Find<ComboBox>("cmbLayerAlign").SelectedIndex = 8;
			Assert.Equal(ContentAlignment.BottomRight, Stamp.Layers[0].Alignment);
			Assert.Equal(Point.Empty, Stamp.Layers[0].Offset);
			Assert.Equal(new Point(7, 7), Stamp.Layers[1].Offset);
		}
	}
}
