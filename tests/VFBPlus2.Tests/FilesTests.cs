/*
 * Round-trips the plug-in's file formats without any window: settings, .vcs corrections, .acv
 * curves, .cube LUTs, stamp XML and the render farm output string. Settings are static and shared
 * across the "Plugin" collection, so each instance starts from a new SettingsClass and its own
 * temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using VFBPlus2;
using VFBPlus2.ColorCorrection;
using VFBPlus2.Stamper;
using Xunit;

namespace VFBPlus2.Tests
{
	/// <summary>Files the plug-in writes and reads back without a window.</summary>
	[Collection("Plugin")]
	public class FilesTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "vfbtests_" + Guid.NewGuid().ToString("N"));

		public FilesTests()
		{
			Directory.CreateDirectory(dir);
			Root.Settings = new SettingsClass();
		}

		public void Dispose() { Directory.Delete(dir, true); }

		string FilePath(string name) { return Path.Combine(dir, name); }

		[Fact]
		public void SettingsAreSavedAndLoadedBack()
		{
			// Points the settings file into the test's folder so saving writes nowhere else.
			Root.settingsFile = FilePath("VFBPlus2.cfg");
			Root.Settings.sizeWarningSize = 1234;
			Root.Settings.showRenderTime = true;
			Root.Settings.Save();
			// Replacing the settings object before Load proves the values come from the file; Load
			// sets Root.Settings itself.
			Root.Settings = new SettingsClass();
			SettingsClass.Load();
			Assert.Equal(1234, Root.Settings.sizeWarningSize);
			Assert.True(Root.Settings.showRenderTime);
		}

		[Fact]
		public void UnreadableSettingsFileThrows()
		{
			Root.settingsFile = FilePath("VFBPlus2.cfg");
			File.WriteAllText(Root.settingsFile, "not a settings file");
			// Any exception type is accepted; what matters is that Load fails instead of falling
			// back to defaults.
			Assert.ThrowsAny<Exception>(() => SettingsClass.Load());
		}

		[Fact]
		public void ColorCorrectionIsSavedToVcsAndLoadedBack()
		{
			ColorInfo ci = new ColorInfo();
			ci.Exposure = 1.5f;
			ci.Saturation = 0.25f;
			ci.SaveToFile(FilePath("a.vcs"));
			ColorInfo loaded = new ColorInfo();
			loaded.LoadFromFile(FilePath("a.vcs"));
			Assert.Equal(1.5f, loaded.Exposure);
			Assert.Equal(0.25f, loaded.Saturation);
		}

		[Fact]
		public void CurvesAreSavedToAcvAndLoadedBack()
		{
			CurvesInfo curves = new CurvesInfo(true);
			// Only Points[1] gains a middle point, so it has three while Points[0] keeps its two
			// end points.
			curves.Points[1].Insert(1, new System.Drawing.PointF(0.4f, 0.6f));
			File.WriteAllBytes(FilePath("c.acv"), curves.Serialize());
			CurvesInfo loaded = CurvesInfo.FromFile(FilePath("c.acv"));
			Assert.Equal(3, loaded.Points[1].Count);
			// Compared to two places, since the value read back from the file is rounded.
			Assert.Equal(0.6f, loaded.Points[1][1].Y, 2);
			Assert.Equal(2, loaded.Points[0].Count);
		}

		[Fact]
		public void CubeLutLoadsAndABadHeaderIsRefused()
		{
			// An identity cube in red-fastest order; the TITLE line before it must be skipped.
			string cube = "LUT_3D_SIZE 2\n0 0 0\n1 0 0\n0 1 0\n1 1 0\n0 0 1\n1 0 1\n0 1 1\n1 1 1\n";
			File.WriteAllText(FilePath("good.cube"), "TITLE \"t\"\n" + cube);
			Assert.NotNull(LutManager.ParseCube3DLUTFile(FilePath("good.cube")));
			File.WriteAllText(FilePath("bad.cube"), "0 0 0\n1 1 1\n");
			// Without a LUT_3D_SIZE line the parser throws with the LUTHeaderNotFound message.
			Exception e = Assert.ThrowsAny<Exception>(() => LutManager.ParseCube3DLUTFile(FilePath("bad.cube")));
			Assert.Equal(Resources.LUTHeaderNotFound, e.Message);
		}

		[Fact]
		public void StampIsSavedAndLoadedBack()
		{
			StampingInfo stamp = new StampingInfo();
			stamp.Add(typeof(StamperTextLayer));
			((StamperTextLayer)stamp.Layers[0]).Text = "Frame {frame}";
			stamp.Active = true;
			stamp.SaveToFile(FilePath("s.xml"));
			StampingInfo loaded = new StampingInfo();
			loaded.LoadFromFile(FilePath("s.xml"), false);
			Assert.True(loaded.Active);
			Assert.Equal("Frame {frame}", ((StamperTextLayer)loaded.Layers[0]).Text);
		}

		[Fact]
		public void RenderFarmOutputSettingsRoundTrip()
		{
			Root.Settings.outputPrefixSuffix = "farm_";
			Root.Settings.disableCCOutput = true;
			string text = BackburnerOutputSettings.CreateFromGeneralSettings().Serialize();
			// The serialized text begins with Helpers.B64Prefix.
			Assert.StartsWith(Helpers.B64Prefix, text);
			Root.Settings = new SettingsClass();
			// ApplyToGeneralSettings writes the values into the new Root.Settings, so they can
			// only come from the string.
			BackburnerOutputSettings.LoadFromString(text).ApplyToGeneralSettings();
			Assert.Equal("farm_", Root.Settings.outputPrefixSuffix);
			Assert.True(Root.Settings.disableCCOutput);
		}
	}
}
