/*
 * Drives the colour correction through the plug-in's numeric command entry points, the correction
 * window's panels and the viewer, then checks either the shared correction Root.CCHostForm.CCInfo
 * or the pixels shown. All of that state is static on Root, so the constructor and Dispose reset
 * the correction to defaults, and Dispose also empties the per-camera table ViewColorInfos. Each
 * instance writes its files into its own temporary folder, which is deleted on dispose. The
 * "Plugin" collection keeps these tests from running in parallel with the other classes in it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.ColorCorrection;
using VFBPlus2.Controls;
using Xunit;

namespace VFBPlus2.Tests
{
	/// <summary>The colour correction as the host and the window drive it.</summary>
	[Collection("Plugin")]
	public class ColorTests : IDisposable
	{
		/// <summary>
		/// A GUID formatted without dashes gives each test instance its own folder, so files from
		/// different tests can't collide.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "vfbcc_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Used only to send commands and scene strings; the state the assertions read is reached
		/// through Root's static members.
		/// </summary>
		readonly Root root = new Root();

		public ColorTests()
		{
			Directory.CreateDirectory(dir);
			// Starts from a default correction, since earlier tests in the collection may have
			// changed the shared one.
			CC.CopyFrom(new ColorInfo());
		}

		public void Dispose()
		{
			CC.CopyFrom(new ColorInfo());
			// Per-camera lookups add entries to this table, so it is cleared to keep one test's
			// cameras out of the next.
			ColorInfo.ViewColorInfos.Clear();
			Directory.Delete(dir, true);
		}

		static ColorInfo CC { get { return Root.CCHostForm.CCInfo; } }

		string FilePath(string name) { return Path.Combine(dir, name); }

		static T Find<T>(Control parent) where T : Control
		{
			// Depth-first search: each child is tried as T first, then searched in turn, and the
			// first match wins; null when none is found.
			foreach (Control c in parent.Controls)
			{
				T found = c as T ?? Find<T>(c);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>A 2x2x2 cube that swaps red and blue.</summary>
		string Cube()
		{
			string path = FilePath("swap.cube");
			// In .cube order red changes fastest, so the second line is the output for input
			// (1,0,0) and reads 0 0 1; every line reverses its input triple, which swaps red and
			// blue.
			File.WriteAllText(path, "LUT_3D_SIZE 2\n0 0 0\n0 0 1\n0 1 0\n0 1 1\n1 0 0\n1 0 1\n1 1 0\n1 1 1\n");
			return path;
		}

		/// <summary>A header the stand-in takes for an RGB profile, or the same size of zeros.</summary>
		string Icc(string name, bool profile)
		{
			// 128 bytes is the size of an ICC header; with profile false every byte stays zero.
			byte[] head = new byte[128];
			if (profile)
			{
				// The ICC header layout puts the colour space signature at byte 16 and the 'acsp'
				// file signature at byte 36.
				System.Text.Encoding.ASCII.GetBytes("RGB ").CopyTo(head, 16);
				System.Text.Encoding.ASCII.GetBytes("acsp").CopyTo(head, 36);
			}
			File.WriteAllBytes(FilePath(name), head);
			return FilePath(name);
		}

		static PointF P(float x, float y) { return new PointF(x, y); }

		[Fact]
		public void BasicGradingByCommandSetsTheCorrectionAndItsMatrix()
		{
			root.Command(0x3110, 1);
			root.FloatCommand(0x3210, 1f);
			// The paired get command returns the value just set.
			Assert.Equal(1f, root.FloatCommand(0x3200, 0f));
			// Exposure 1 is a gain of 2^1, so the first matrix entry is 2.
			Assert.Equal(2f, CC.ColorMatrix12[0], 3);
			// 15 is past the allowed range and is clamped to 10.
			root.FloatCommand(0x3210, 15f);
			Assert.Equal(10f, CC.Exposure);
		}

		[Fact]
		public void CubeLutLoadsByCommandAndTheLogarithmicCommandsWork()
		{
			// Command returns 1 on success; the file path travels as the third argument.
			Assert.Equal(1, root.Command(0x3380, 0, Cube()));
			Assert.NotNull(CC.LUT3D);
			Assert.Equal(1, root.Command(0x3400, 1));
			Assert.True(CC.LUTisLogarithmic);
			Assert.Equal(1, root.Command(0x3390));
		}

		[Fact]
		public void AFileThatIsNoProfileIsRefused()
		{
			// The zero-filled header lacks the 'acsp' signature, so loading returns 0, no
			// transform is built (id 0) and the stored filename reads back empty.
			Assert.Equal(0, root.Command(0x5330, 0, Icc("bad.icc", false)));
			Assert.Equal(0, CC.IccTransformId);
			Assert.Equal(string.Empty, root.StringCommand(0x5320, 0));
		}

		[Fact]
		public void IccIntentAndBlackpointCommandsRebuildTheTransform()
		{
			Assert.Equal(1, root.Command(0x5330, 0, Icc("good.icc", true)));
			int first = CC.IccTransformId;
			// The set command returns the value it was given, here 2; both this change and the
			// next must each build a transform with a new id.
			Assert.Equal(2, root.Command(0x5350, 2));
			int second = CC.IccTransformId;
			root.Command(0x5370, 1);
			Assert.NotEqual(first, second);
			Assert.NotEqual(second, CC.IccTransformId);
		}

		[Fact]
		public void CorrectionFileLoadedByCommandRefreshesTheToolbarAndALockedTargetIsRefused()
		{
			new ColorInfo { MatrixEnabled = true, Exposure = 1f }.SaveToFile(FilePath("on.vcs"));
			Assert.Equal(1, root.Command(0x3040, 0, FilePath("on.vcs")));
			// btnCC is private, so it is read by reflection; loading a file with the matrix on
			// must swap the button's image to icon 56.
			object btnCC = typeof(Toolbar).GetField("btnCC", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Root.Toolbar);
			Assert.Same(Root.IconProvider.GetIcon(56), ((ToolbarButton)btnCC).EnabledImages[0]);
			// A folder stands where the file would go, as a locked file does.
			Directory.CreateDirectory(FilePath("locked.acv"));
			Directory.CreateDirectory(FilePath("locked.vcs"));
			// The save command returns 0 when its target can't be written, for the .acv and the
			// .vcs extension alike.
			Assert.Equal(0, root.Command(0x3050, 0, FilePath("locked.acv")));
			Assert.Equal(0, root.Command(0x3050, 0, FilePath("locked.vcs")));
		}

		[Fact]
		public void DisposedFiltersPanelNoLongerFollowsTheRenderState()
		{
			// Toggling the render state after the panel is disposed must not reach it; the test
			// passes if no exception is thrown.
			new FiltersPanel(Root.CCHostForm).Dispose();
			Root.IsRendering = true;
			Root.IsRendering = false;
		}

		[Fact]
		public void CorrectionSavedWithCurvesKeepsItsCurveTablesWhenLoadedAndCloned()
		{
			ColorInfo ci = new ColorInfo();
			// Points[2] feeds G_LUT, as the assertions show; the table must pass through the added
			// point after both loading and cloning.
			ci.CurvesInfo.Points[2].Insert(1, P(0.5f, 0.8f));
			ci.SaveToFile(FilePath("c.vcs"));
			ColorInfo loaded = new ColorInfo();
			loaded.LoadFromFile(FilePath("c.vcs"));
			Assert.Equal(0.8f, loaded.G_LUT[5000], 3);
			Assert.Equal(0.8f, ((ColorInfo)loaded.Clone()).G_LUT[5000], 3);
		}

		[Fact]
		public void PerCameraSceneStringRoundTrip()
		{
			ColorInfo view = ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(7);
			view.Exposure = 2f;
			view.CurvesInfo.Points[0].Insert(1, P(0.5f, 0.8f));
			// The string is written, the table emptied and the string read back, so the restored
			// values can only come from the string.
			string scene = root.GetColorInfoByViewContainerString();
			ColorInfo.ViewColorInfos.Clear();
			root.SetColorInfoByViewContainserString(scene);
			ColorInfo back = ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(7);
			Assert.Equal(2f, back.Exposure);
			Assert.Equal(0.8f, back.RGB_LUT[5000], 3);
		}

		/// <summary>
		/// Sets the camera name and node handle that the next PostRender reports for the image, as
		/// the assertions below show.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("VFBPlus2.dlx")]
		static extern void SetActiveCamera(string name, int nodeHandle);

		[Fact]
		public void CamLinkGivesEachCameraItsOwnCorrection()
		{
			// With camLink on, each render binds the image to the correction for its camera's node
			// handle, creating it on first use.
			Root.Settings.camLink = true;
			try
			{
				foreach (int camera in new[] { 101, 202 })
				{
					SetActiveCamera("Camera" + camera, camera);
					Root.History.AddLiveEntry("scene.max", null, null);
					root.PostRender();
					Assert.Equal("Camera" + camera, Root.VFB.ImageA.View);
					Assert.Same(ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(camera), Root.VFB.ImageA.CCInfo);
				}
			}
			finally
			{
				// Restored in finally so a failed assertion doesn't leave the camera link on for
				// later tests.
				SetActiveCamera("", 0);
				Root.Settings.camLink = false;
				Root.History.DeleteAllEntries(true);
			}
			// Two cameras leave exactly two per-camera entries.
			Assert.Equal(2, ColorInfo.ViewColorInfos.Values.Length);
		}

		[Fact]
		public void DepthSourceSetByCommandIsUsedAtOnce()
		{
			Root.History.AddLiveEntry("scene.max", null, null);
			// A live entry followed by PostRender gives a finished image whose size bounds the
			// depth probe at its bottom-right pixel.
			root.PostRender();
			Size size = Root.VFB.ImageA.Size;
			CC.DofEnabled = true;
			CC.DefocusAmount = 1f;
			try
			{
				// Naming a render element switches the depth source, and the depth is readable at
				// once without a redraw.
				root.Command(0x5110, 0, "ZDepth");
				Assert.NotEqual(0f, DofManager.GetDepthAtPoint(new Point(size.Width - 1, size.Height - 1)));
				string depth = FilePath("depth.png");
				using (Bitmap b = new Bitmap(4, 4))
					b.Save(depth, ImageFormat.Png);
				// A path to an existing image sets the source type to External and stores the
				// path.
				Assert.Equal(1, root.Command(0x5110, 0, depth));
				Assert.Equal(DoFZSourceType.External, CC.ZSourceType);
				Assert.Equal(depth, CC.ZSourceName);
			}
			finally
			{
				Root.History.DeleteAllEntries(true);
			}
		}

		[Fact]
		public void WhiteBalanceColourCommandsSetAndGet()
		{
			root.Command(0x3110, 1);
			// With the basic part on, the white balance triple reads back unchanged and the first
			// matrix entry becomes 0.6.
			Assert.Equal(1, root.SetColorCommand(0x5230, 2f, 1f, 1f));
			Assert.Equal(new float[] { 2f, 1f, 1f }, root.GetColorCommand(0x5220));
			Assert.Equal(0.6f, CC.ColorMatrix12[0], 3);
		}

		[Fact]
		public void WhitePointPickedInTheViewerMakesThePixelNeutral()
		{
			string png = FilePath("warm.png");
			using (Bitmap b = new Bitmap(64, 48))
			{
				using (Graphics g = Graphics.FromImage(b))
					g.Clear(Color.FromArgb(200, 60, 30));
				b.Save(png, ImageFormat.Png);
			}
			Root.Toolbar.VFBPlusActive = true;
			Assert.Equal(1, root.Command(0x2010, 0, png));
			root.Command(0x3110, 1);
			// Zoom 1 with the view centred puts the image centre, pixel (32,24), under the middle
			// of the client area.
			Root.VFB.Zoom = 1;
			Root.VFB.SetTranslationByPercentage(new PointF(0.5f, 0.5f));
			Root.VFB.PickMode = PickCommandMode.WhitePoint;
			// Mouse messages pack y in the high 16 bits of lParam and x in the low 16.
			IntPtr centre = new IntPtr(Root.VFB.clientRect.Height / 2 << 16 | Root.VFB.clientRect.Width / 2);
			// 0x201 and 0x202 are WM_LBUTTONDOWN and WM_LBUTTONUP, so this is a left click at the
			// centre.
			OverridenWindow.SendMessage(Root.VFB.Handle, 0x201, IntPtr.Zero, centre);
			OverridenWindow.SendMessage(Root.VFB.Handle, 0x202, IntPtr.Zero, centre);
			// Lets the work queued by the click run before the pixel is read.
			Application.DoEvents();
			Root.VFB.PickMode = PickCommandMode.None;
			Color c = Root.VFB.bitmapA.GetPixel(32, 24);
			// A neutral pixel has its three channels within 3 levels of each other.
			Assert.InRange(c.R - c.B, -3, 3);
			Assert.InRange(c.G - c.B, -3, 3);
		}

		[Fact]
		public void PointsSharingAnXStayInOrderAfterTheNudge()
		{
			using (Curve c = new Curve(0, Color.White, Color.Gray))
			{
				// Both points share x 0.5; the curve must nudge one so x strictly increases along
				// the list.
				c.Add(P(0.5f, 0.8f));
				c.Add(P(0.5f, 0.2f));
				for (int i = 0; i < c.Points.Count - 1; i++)
					Assert.True(c.Points[i].X < c.Points[i + 1].X);
			}
		}

		[Fact]
		public void AcvWithNudgedPointsLoadsWithoutNaN()
		{
			CurvesInfo curves = new CurvesInfo(true);
			// The third point sits 0.001 past the second at a lower y, a steep drop that must
			// still give a table with no NaN.
			curves.Points[0] = new List<PointF> { P(0, 0), P(0.5f, 0.8f), P(0.501f, 0.2f), P(1, 1) };
			File.WriteAllBytes(FilePath("n.acv"), curves.Serialize());
			Assert.True(Root.CCHostForm.curvesPanel.LoadCurvesFile(FilePath("n.acv")));
			Assert.DoesNotContain(CC.RGB_LUT, float.IsNaN);
		}

		[Fact]
		public void ChromaticAberrationResetSwitchesTheChannelsBackOn()
		{
			CC.ChromaticRed = false;
			// Pushes the correction into the controls before the slider is found and reset.
			Root.CCHostForm.UpdateUI();
			Find<ChromaticAberrationSlider>(Root.CCHostForm).ResetValue();
			Assert.True(CC.ChromaticRed);
		}

		[Fact]
		public void ExternalGlareAndDepthFilesSurviveAPanelRefresh()
		{
			string png = FilePath("src.png");
			using (Bitmap b = new Bitmap(4, 4))
				b.Save(png, ImageFormat.Png);
			CC.GlareSourceType = 2;
			CC.GlareSourceName = png;
			CC.ZSourceType = DoFZSourceType.External;
			CC.ZSourceName = png;
			// Refreshing the panels from the correction must leave the external source types and
			// file names as they were.
			Root.CCHostForm.UpdateUI();
			Assert.Equal(2, CC.GlareSourceType);
			Assert.Equal(png, CC.GlareSourceName);
			Assert.Equal(DoFZSourceType.External, CC.ZSourceType);
			Assert.Equal(png, CC.ZSourceName);
		}

		[Fact]
		public void PerCameraSceneStringHasNoPadding()
		{
			// Creates one entry so the string has content; its decoded text must hold no NUL
			// characters.
			ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(3);
			Assert.DoesNotContain("\0", Helpers.DecodeBase64(root.GetColorInfoByViewContainerString()));
		}

		[Fact]
		public void PerCameraCorrectionsFromASceneLoadTheirLutAndProfile()
		{
			ColorInfo view = ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(5);
			// The LUT and ICC filenames are stored in the string, and reading it back must load
			// them, giving a table and a non-zero transform id.
			view.LUT3DFile = Cube();
			view.IccFilename = Icc("v.icc", true);
			string scene = root.GetColorInfoByViewContainerString();
			root.SetColorInfoByViewContainserString(scene);
			ColorInfo back = ColorInfo.ViewColorInfos.GetColorInfoByNodeHandle(5);
			Assert.NotNull(back.LUT3D);
			Assert.NotEqual(0, back.IccTransformId);
		}

		[Fact]
		public void CurveTableEndsMapToZeroAndOne()
		{
			// A straight line from (0,0) to (1,1) sampled at 3 points must give exactly 0, 0.5 and
			// 1, with the ends unshifted.
			float[] lut = new CubicSpline(new List<PointF> { P(0, 0), P(1, 1) }, 5000).GetLutValues(3);
			Assert.Equal(new float[] { 0f, 0.5f, 1f }, lut);
		}
	}
}
