/*
 * Drives the image history and the viewer's shown bitmap through file loads, correction changes,
 * saving, the host's grab callback, and the render and bake lifecycles. Root.History and Root.VFB
 * are static, so the constructor and Dispose delete all entries, and Dispose also resets the
 * global correction and the display channel. Most tests load a 2x1 PNG and read pixels back from
 * Root.VFB.bitmapA.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using VFBPlus2.ColorCorrection;
using Xunit;

namespace VFBPlus2.Tests
{
	/// <summary>Images in the history and the bitmap the viewer shows, as the host drives them.</summary>
	[Collection("Plugin")]
	public class ImageTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "vfbimg_" + Guid.NewGuid().ToString("N"));
		readonly Root root = new Root();

		[System.Runtime.InteropServices.DllImport("VFBPlus2.dlx")]
		static extern void SetGrabCallback(Action cb);
		// As the host's script does once the host has grabbed the viewport.
		static readonly Action grabbed = () => Root.History.AddViewportGrab("scene.max");

		public ImageTests()
		{
			Directory.CreateDirectory(dir);
			Root.History.DeleteAllEntries(true);
		}

		public void Dispose()
		{
			Root.History.DeleteAllEntries(true);
			ColorInfo.Global.CopyFrom(new ColorInfo());
			Root.VFB.DisplayType = DisplayChannel.Opaque;
			Directory.Delete(dir, true);
		}

		static Bitmap Shown { get { return Root.VFB.bitmapA; } }

		/// <summary>A 2x1 PNG: an orange pixel and a half-transparent grey one.</summary>
		string Png()
		{
			// The _0007 suffix in the name is what yields the frame "7" asserted after loading.
			string path = Path.Combine(dir, "in_0007.png");
			using (Bitmap b = new Bitmap(2, 1, PixelFormat.Format32bppArgb))
			{
				b.SetPixel(0, 0, Color.FromArgb(255, 200, 100, 50));
				// Alpha 128 is what the PSD test finds as the last byte of the file.
				b.SetPixel(1, 0, Color.FromArgb(128, 60, 60, 60));
				b.Save(path, ImageFormat.Png);
			}
			return path;
		}

		/// <summary>
		/// Allows one level either way for rounding in the correction path.
		/// </summary>
		static void Near(int expected, int actual) { Assert.InRange(actual, expected - 1, expected + 1); }

		[Fact]
		public void LoadedFileIsShownInBitmapAWithItsPixelsAndFrame()
		{
			Assert.True(Root.History.AddFromFile(Png()));
			Assert.Equal(Color.FromArgb(255, 200, 100, 50), Shown.GetPixel(0, 0));
			Assert.Equal("7", Root.VFB.ImageA.Frame);
		}

		[Fact]
		public void MissingFileAddsNothing()
		{
			Assert.False(Root.History.AddFromFile(Path.Combine(dir, "none.png")));
			Assert.Equal(0, Root.History.Count);
		}

		[Fact]
		public void ExposureBrightensByTheMatrixGainThroughGamma()
		{
			Root.History.AddFromFile(Png());
			ColorInfo cc = Root.VFB.ImageA.CCInfo;
			cc.MatrixEnabled = true;
			cc.Exposure = 1f;
			Root.VFB.OnColorCorrectionChanged();
			// Exposure 1 doubles linear values, so a shown 8-bit value scales by 2^(1/Gamma); with
			// a gamma of 2.2, 100 becomes about 137 and 50 about 69.
			double gain = Math.Pow(2, 1 / cc.Gamma);
			Near((int)Math.Round(100 * gain), Shown.GetPixel(0, 0).G);
			Near((int)Math.Round(50 * gain), Shown.GetPixel(0, 0).B);
		}

		[Fact]
		public void ContrastNeedsTheBasicPartOn()
		{
			Root.History.AddFromFile(Png());
			ColorInfo cc = Root.VFB.ImageA.CCInfo;
			cc.Contrast = 2f;
			cc.MatrixEnabled = false;
			Root.VFB.OnColorCorrectionChanged();
			// Contrast alone changes nothing while MatrixEnabled is off, so the pixel stays
			// exactly as loaded.
			Assert.Equal(Color.FromArgb(255, 200, 100, 50), Shown.GetPixel(0, 0));
		}

		[Fact]
		public void GrabFromTheToolbarCommandAddsTheHostsGrab()
		{
			SetGrabCallback(grabbed);
			try
			{
				// The command returns 1, and the host callback adds one ViewportImageEntry; the
				// callback is cleared in finally so later tests don't run it.
				Assert.Equal(1, root.Command(0x2040));
			}
			finally
			{
				SetGrabCallback(null);
			}
			Assert.IsType<ViewportImageEntry>(Assert.Single(Root.History.Images));
		}

		[Fact]
		public void SavedFileLoadsBackWithTheShownPixels()
		{
			Root.History.AddFromFile(Png());
			Root.VFB.ImageA.CCInfo.MatrixEnabled = true;
			Root.VFB.ImageA.CCInfo.Exposure = 0.5f;
			Root.VFB.OnColorCorrectionChanged();
			string path = Path.Combine(dir, "out.png");
			Assert.True(Root.VFB.ImageA.SaveToFile(path, 0f));
			// The saved pixel equals the corrected shown one, so saving writes the image with its
			// correction.
			using (Bitmap saved = new Bitmap(path))
				Assert.Equal(Shown.GetPixel(0, 0), saved.GetPixel(0, 0));
		}

		[Fact]
		public void UnknownExtensionIsNotSaved()
		{
			Root.History.AddFromFile(Png());
			Assert.False(Root.VFB.ImageA.SaveToFile(Path.Combine(dir, "out.xyz"), 0f));
		}

		[Fact]
		public void PsdHoldsTheShownImageAsComposite()
		{
			Root.History.AddFromFile(Png());
			string path = Path.Combine(dir, "out.psd");
			Assert.True(Root.VFB.ImageA.SaveToPsd(path));
			byte[] psd = File.ReadAllBytes(path);
			Assert.Equal("8BPS", System.Text.Encoding.ASCII.GetString(psd, 0, 4));
			// The composite is stored as planes R, G, B, A of 2 bytes each, so the last 8 bytes
			// are R0 R1 G0 G1 B0 B1 A0 A1: Length-8 is red of the first pixel and the last byte
			// alpha of the second.
			Assert.Equal(200, psd[psd.Length - 8]); // R plane, first pixel
			Assert.Equal(128, psd[psd.Length - 1]); // A plane, second pixel
		}

		[Fact]
		public void LutWithWeightSwapsRedAndBlue()
		{
			Root.History.AddFromFile(Png());
			string cube = Path.Combine(dir, "swap.cube");
			File.WriteAllText(cube, "LUT_3D_SIZE 2\n0 0 0\n0 0 1\n0 1 0\n0 1 1\n1 0 0\n1 0 1\n1 1 0\n1 1 1\n");
			ColorInfo cc = Root.VFB.ImageA.CCInfo;
			cc.LUT3DFile = cube;
			cc.Load3DLut(true);
			cc.LUTEnabled = true;
			Root.VFB.OnColorCorrectionChanged();
			// Through the swap cube, (200,100,50) is shown as (50,100,200).
			Assert.Equal(Color.FromArgb(255, 50, 100, 200), Shown.GetPixel(0, 0));
		}

		[Fact]
		public void ChangedCurveTablesAreUploadedAgain()
		{
			Root.History.AddFromFile(Png());
			ColorInfo cc = Root.VFB.ImageA.CCInfo;
			cc.CurvesEnabled = true;
			float[] inverse = new float[cc.R_LUT.Length];
			for (int i = 0; i < inverse.Length; i++)
				inverse[i] = 1f - (float)i / (inverse.Length - 1);
			cc.R_LUT = inverse;
			Root.VFB.OnColorCorrectionChanged();
			// The inverted red table maps 200 to 255 - 200 = 55.
			Near(55, Shown.GetPixel(0, 0).R);
			// Rebuilding from the unchanged curve points restores the default tables, and the next
			// upload must bring red back to 200.
			cc.RebuildCurveLuts();
			Root.VFB.OnColorCorrectionChanged();
			Near(200, Shown.GetPixel(0, 0).R);
		}

		[Fact]
		public void UnloadedEntryIsShownAgainFromItsCacheFile()
		{
			Root.History.AddFromFile(Png());
			Root.VFB.ImageA.UnloadAllElements();
			// With the elements unloaded, the viewer must reload the pixels from the entry's cache
			// file.
			Root.VFB.BitmapAChanged();
			Assert.Equal(Color.FromArgb(255, 200, 100, 50), Shown.GetPixel(0, 0));
		}

		[Fact]
		public void DeletingAnEntryBelowAKeepsAAndBOnTheirImages()
		{
			string png = Png();
			for (int i = 0; i < 3; i++)
				Root.History.AddFromFile(png);
			Root.History.SetA(1);
			Root.History.SetB(2);
			ImageEntry a = Root.VFB.ImageA, b = Root.VFB.ImageB;
			// Deleting entry 0 moves A from index 1 to 0 and B from 2 to 1, and each must still
			// point at the same entry objects.
			Root.History.DeleteEntryExternal(0);
			Assert.Same(a, Root.History.Images[Root.History.IndexA]);
			Assert.Same(a, Root.VFB.ImageA);
			Assert.Same(b, Root.History.Images[Root.History.IndexB]);
		}

		[Fact]
		public void BatchEntryIsSavedAndItsRemovalRaisesImageRemoved()
		{
			int removed = 0;
			EventHandler count = (s, e) => removed++;
			Root.History.AddFromFile(Png());
			Root.History.ImageRemoved += count;
			string outFile = Path.Combine(dir, "batch.png");
			// The batch entry is added, saved to outFile, then removed, raising ImageRemoved once
			// and leaving A on the single earlier entry.
			Root.History.AddCCBatchImage(Png(), outFile, null);
			Root.History.ImageRemoved -= count;
			Assert.Equal(1, removed);
			Assert.True(File.Exists(outFile));
			Assert.Equal(1, Root.History.Count);
			Assert.Equal(0, Root.History.IndexA);
			Assert.Same(Root.History.Images[0], Root.VFB.ImageA);
		}

		[Fact]
		public void RenderAddsElementsAndEndsWhenTheRenderEnds()
		{
			Root.History.AddLiveEntry("scene.max", null, null);
			ImageEntry entry = Root.VFB.ImageA;
			Assert.True(Root.IsRendering);
			// A live entry starts the render with three elements.
			Assert.Equal(new[] { "RGB", "Diffuse", "ZDepth" }, entry.ElementNames);
			Root.Settings.outputAfterRender = true;
			root.SetFrame(3);
			root.PostRenderFrame();
			Root.Settings.outputAfterRender = false;
			// The file name is the scene's base name, "_VFBPlus_" and the frame padded to four
			// digits, written into historyPath.
			string saved = Path.Combine(Root.Settings.historyPath, "scene_VFBPlus_0003.png");
			Assert.True(File.Exists(saved));
			File.Delete(saved);
			// Ending the render clears IsRendering, enables the render button and stamps the end
			// time.
			root.PostRender();
			Assert.False(Root.IsRendering);
			Assert.True(Root.Toolbar.btnRender.Enabled);
			Assert.NotNull(entry.RenderEndTime);
			Assert.Equal(3, entry.SaveAllElements(Path.Combine(dir, "all.png"), 0f, false, null).Count);
			// Elements other than RGB are saved with their name appended to the base file name.
			Assert.True(File.Exists(Path.Combine(dir, "all_ZDepth.png")));
		}

		[Fact]
		public void BakeFoundOnlyAtCloseIsAdded()
		{
			// Limits polling to one try, so the bake isn't found while it is live.
			Environment.SetEnvironmentVariable("VFBPLUS_BAKE_POLLS", "1");
			try
			{
				Root.History.AddLiveBake("scene.max", null, null);
				Assert.Equal(0, Root.History.Count);
				// Closing makes a last look for the bake and adds it as the shown entry, ending
				// the render.
				Root.History.CloseImage();
			}
			finally
			{
				Environment.SetEnvironmentVariable("VFBPLUS_BAKE_POLLS", null);
			}
			Assert.IsType<BakeImageEntry>(Root.VFB.ImageA);
			Assert.Equal(1, Root.History.Count);
			Assert.False(Root.IsRendering);
		}
	}
}
