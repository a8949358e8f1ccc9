using System;
using System.IO;
using System.Windows.Forms;

namespace VFBPlus2
{
	/// <summary>
	/// Saves the image being rendered every Settings.autoSaveInterval minutes while a render runs,
	/// when autosave and output after render are on. The file is overwritten on each save.
	/// </summary>
	internal class AutoSaver : IDisposable
	{
		readonly Timer timer = new Timer();
		ImageEntry image;

		internal AutoSaver()
		{
			timer.Tick += new EventHandler(timer_Tick);
		}

		internal void RenderStarted(ImageEntry entry)
		{
			image = entry;
			timer.Stop();
			if (Root.Settings.outputAfterRender && Root.Settings.autoSaveTimer && Root.Settings.autoSaveInterval > 0)
			{
				timer.Interval = Root.Settings.autoSaveInterval * 60000;
				timer.Start();
			}
		}

		/// <summary>
		/// A finished frame is saved after render, so the interval starts again from here.
		/// </summary>
		internal void FrameComplete()
		{
			if (timer.Enabled)
			{
				timer.Stop();
				timer.Start();
			}
		}

		internal void RenderStopped()
		{
			timer.Stop();
			image = null;
		}

		void timer_Tick(object sender, EventArgs e)
		{
			if (image == null)
				return;
			string filename = image.GetOutputFilename(string.Empty);
			Directory.CreateDirectory(Path.GetDirectoryName(filename));
			if (!image.SaveToFile(filename, 0f))
				Logger.Log("Autosave failed: " + filename);
		}

		public void Dispose()
		{
			timer.Dispose();
			image = null;
		}
	}
}
