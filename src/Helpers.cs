using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace VFBPlus2
{
	internal static class Helpers
	{
		[DllImport("VFBPlus2.dlx")]
		static extern bool GetImageOpenFilename(StringBuilder sb, ref int width, ref int height);

		/// <summary>
		/// No byte order mark, so decoded text parses as XML from a string.
		/// </summary>
		internal static readonly Encoding UTF8 = new UTF8Encoding(false);

		internal const string B64Prefix = "B64:";

		internal static string EncodeBase64(byte[] data)
		{
			return B64Prefix + Convert.ToBase64String(data);
		}

		internal static string DecodeBase64(string text)
		{
			return UTF8.GetString(Convert.FromBase64String(text.Substring(B64Prefix.Length)));
		}

		static string GetFilter(FileCategory category)
		{
			switch (category)
			{
				case FileCategory.ColorInfo: return Resources.BatchApplyCCFilter;
				case FileCategory.Curves: return "Curves (*.acv)|*.acv";
				case FileCategory.Lut3D: return "3D LUT (*.cube)|*.cube";
				case FileCategory.IccProfile: return "ICC profiles (*.icc;*.icm)|*.icc;*.icm";
				case FileCategory.Stamper: return Resources.StamperFilter;
				case FileCategory.Applications: return "Programs (*.exe)|*.exe";
				case FileCategory.ApplicationIcons: return "Icons (*.ico;*.exe;*.png;*.bmp)|*.ico;*.exe;*.png;*.bmp";
				default: return "PSD files (*.psd)|*.psd";
			}
		}

		/// <summary>
		/// Null when cancelled.
		/// </summary>
		internal static string GetOpenFilename(FileCategory category)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
				return ShowFileDialog(dlg, category);
		}

		internal static string GetSaveFilename(FileCategory category)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
				return ShowFileDialog(dlg, category);
		}

		static string ShowFileDialog(FileDialog dlg, FileCategory category)
		{
			dlg.Filter = GetFilter(category);
			return dlg.ShowDialog(Root.Wrapper) == DialogResult.OK ? dlg.FileName : null;
		}

		/// <summary>
		/// The host's image open dialog; width and height of the chosen image are filled in. Null
		/// when cancelled.
		/// </summary>
		internal static string GetImageOpenFilename(ref int width, ref int height)
		{
			StringBuilder sb = new StringBuilder(512);
			return GetImageOpenFilename(sb, ref width, ref height) ? sb.ToString() : null;
		}

		internal static bool PickColor(ref Color color, Point location, string title)
		{
			return PickColor(ref color, location, title, null);
		}

		/// <summary>
		/// The colour dialog has no title or position, so location and title are not shown. The
		/// preview callback receives the picked colour once the dialog is confirmed.
		/// </summary>
		internal static bool PickColor(ref Color color, Point location, string title, Action<byte, byte, byte> preview)
		{
			using (ColorDialog dlg = new ColorDialog())
			{
				dlg.Color = color;
				dlg.FullOpen = true;
				if (dlg.ShowDialog(Root.Wrapper) != DialogResult.OK)
					return false;
				color = dlg.Color;
				if (preview != null)
					preview(color.R, color.G, color.B);
				return true;
			}
		}

		/// <summary>
		/// Loads a copy, so the file is not kept locked.
		/// </summary>
		internal static Bitmap LoadBitmap(string filename)
		{
			using (Bitmap bitmap = new Bitmap(filename))
				return new Bitmap(bitmap);
		}
	}
}
