using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Drawing2D = System.Drawing.Drawing2D;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Represents settings for an external application.
	/// </summary>
	public class ExternalApplication
	{
		/// <summary>
		/// Gets or sets the user-defined name of the external application.
		/// </summary>
		public string Name;

		/// <summary>
		/// Gets or sets the full path to the executable or script that will be run.
		/// </summary>
		public string Path;

		/// <summary>
		/// Gets or sets the image format that will be sent to the external application.
		/// </summary>
		public string Extension;

		/// <summary>
		/// Gets or sets whether the application should use a custom icon.
		/// </summary>
		public bool UseCustomIcon;

		/// <summary>
		/// Gets or sets the path to the file that will be used as a custom icon.
		/// </summary>
		public string CustomIconFile;

		/// <summary>
		/// Gets or sets the type of application.
		/// </summary>
		public ExternalAppType AppType;

		/// <summary>
		/// Gets or sets the commandline arguments that will be passed to the application when run.
		/// </summary>
		public string Arguments;

		/// <summary>
		/// Gets or sets the name of function that will be called when the application is run.
		/// </summary>
		public string FunctionName;

		/// <summary>
		/// Gets or sets whether all elements should be passed to the external application.
		/// </summary>
		public bool ExportAllElements;

		[DllImport("User32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Initializes a new instance of the ExternalApplication class.
		/// </summary>
		public ExternalApplication()
		{
			this.Name = string.Empty;
			this.Path = string.Empty;
			this.Extension = string.Empty;
			this.CustomIconFile = string.Empty;
			// Quoted so that an image path with spaces reaches the program as one argument.
			this.Arguments = "\"%IMAGE%\"";
			this.FunctionName = string.Empty;
		}

		/// <summary>
		/// Saves the image into a temporary directory and returns the path to the file.
		/// </summary>
		/// <param name="image">The image to save.</param>
		/// <returns>A list of files that were generated or null if an error occured.</returns>
		private List<string> GenerateImageFiles(ImageEntry image)
		{
			// Throws rather than returning null, because the extension names the temp file and a
			// missing one is a setup error, not a failed save.
			if (this.Extension == null || this.Extension == string.Empty)
			{
				throw new InvalidOperationException("Extension is null or empty.");
			}

			string fileName = ImageEntry.GetUniqueTempFilename(this.Extension);

			// export all elements if we're a function and ExportAllElements is set
			if (this.AppType == ExternalAppType.Function && this.ExportAllElements)
			{
				// Null means the export failed; otherwise the list holds one file per element.
				List<string> files = image.SaveAllElements(fileName, 0.0f, false, null);

				if (files == null)
				{
					MessageBoxExt.ShowError(Resources.ExtAppFailedLaunch);
					return null;
				}

				return files;
			}
			else
			{
				bool success = false;

				// if we're a PSD, do something special
				if (string.Equals(this.Extension, "PSD", StringComparison.InvariantCultureIgnoreCase))
				{
					success = image.SaveToPsd(fileName);
				}
				else
				{
					success = image.SaveToFile(fileName, 0.0f);
				}

				if (success)
				{
					return new List<string>(new string[] { fileName });
				}
				else
				{
					MessageBoxExt.ShowError(Resources.ExtAppFailedLaunch);
					return null;
				}
			}
		}

		/// <summary>
		/// Launches the application with the given image.
		/// </summary>
		/// <param name="image">The image to pass to the application.</param>
		internal void Launch(ImageEntry image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image is null.");
			}

			List<string> files = this.GenerateImageFiles(image);

			if (files == null)
			{
				return;
			}

			switch (this.AppType)
			{
				case ExternalAppType.Commandline:
				{
						// With several files, %IMAGE% becomes the folder of the first file. With
						// one file, it becomes that file's path.
						string useDir = (files.Count > 1 ? System.IO.Path.GetDirectoryName(files[0]) : files[0]);
						string useArguments = this.Arguments.Replace("%IMAGE%", useDir);

						Logger.Log(String.Format("Executing command: {0} {1}", this.Path, useArguments));

						// Bringing the new window forward is best effort. Any failure there,
						// including a null process or a window not yet created, is swallowed so
						// the launch still counts.
						using (Process outputProcess = Process.Start(this.Path, useArguments))
						{
							try
							{
								SetForegroundWindow(outputProcess.MainWindowHandle);
                        }
							catch { }
						}
					}

					break;

				case ExternalAppType.Function:
					StringBuilder sb = new StringBuilder();

					// if we're passing all files, generate an MXS array and send that in
					sb.Append(this.FunctionName);

					// Builds a MaxScript call whose paths are @"..." verbatim literals, so
					// backslashes are not read as escapes. With two files this gives, for example:
					// fn #(@"C:\t\a.png", @"C:\t\b.png")
					if (this.ExportAllElements)
					{
						sb.Append(" #(");

						for (int i = 0; i < files.Count; i++)
						{
							sb.AppendFormat("@\"{0}\"", files[i]);

							if (i != files.Count - 1)
							{
								sb.Append(", ");
							}
						}

						sb.Append(")");
					}
					else
					{
						sb.AppendFormat(" @\"{0}\"", files[0]);
					}

					Root.ExecuteMaxScript(sb.ToString());
					break;
			}
		}

		/// <summary>
		/// Gets the icon that should be used to represent this application.
		/// </summary>
		/// <returns>An icon for the application.</returns>
		internal Bitmap GenerateIcon()
		{
			// The fallback order is custom icon, then the executable's own icon for command-line
			// apps, then the generated letter icon. Any failure moves on to the next step.
			if (this.UseCustomIcon == true)
			{
				try
				{
					return this.GetCustomIcon();
				}
				catch { }
			}

			if (this.AppType == ExternalAppType.Commandline)
			{
				try
				{
					return Root.IconProvider.GetFileIcon(this.Path);
				}
				catch { }
			}

			// if all else fails, generate a generic icon
			return this.GenerateGenericAppIcon();
		}

		/// <summary>
		/// Creates a 20x20 Bitmap from the custom icon file.
		/// </summary>
		/// <returns>A Bitmap 20x20 pixels big.</returns>
		private Bitmap GetCustomIcon()
		{
			if (File.Exists(this.CustomIconFile) == false)
			{
				throw new FileNotFoundException();
			}
			
			// ToLower makes ".EXE" match too; for an executable its embedded icon is used instead
			// of loading it as an image.
			if (System.IO.Path.GetExtension(this.CustomIconFile).ToLower() == ".exe")
			{
				return Root.IconProvider.GetFileIcon(this.CustomIconFile);
			}

			// create the icon that will be returned
			Bitmap iconBitmap = new Bitmap(20, 20, PixelFormat.Format32bppPArgb);

			using (Bitmap sourceBitmap = new Bitmap(this.CustomIconFile))
			{
				using (Graphics g = Graphics.FromImage(iconBitmap))
				{
					g.InterpolationMode = Drawing2D.InterpolationMode.HighQualityBicubic;

					g.DrawImage(sourceBitmap, new Rectangle(0, 0, 20, 20));
				}
			}

			return iconBitmap;
		}

		/// <summary>
		/// Generates an icon showing the first letter of the application's name in a color derived from the name.
		/// This is the last resort fallback option if an icon cannot be gotten.
		/// </summary>
		/// <returns>An icon with the application's initial.</returns>
		private Bitmap GenerateGenericAppIcon()
		{
			Bitmap iconBitmap = new Bitmap(20, 20, PixelFormat.Format32bppPArgb);

			using (Graphics g = Graphics.FromImage(iconBitmap))
			{
                using (SolidBrush brush = new SolidBrush(this.GetRandomVibrantColor(this.HashString(this.Name))))
                {
                    using (StringFormat sf = new StringFormat())
                    {
                        using (Font f = new Font(SystemFonts.DefaultFont.FontFamily, 14.0f, FontStyle.Bold))
                        {
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                            g.SmoothingMode = Drawing2D.SmoothingMode.AntiAlias;
                            sf.Alignment = StringAlignment.Center;
                            sf.LineAlignment = StringAlignment.Center;

                            // Cleared to the host background so the icon blends with it.
                            g.Clear(Root.BackColor);

                            // The black copy is drawn first. The coloured copy, one pixel up and
                            // left, leaves it showing as a one-pixel shadow to the lower right.
                            RectangleF textRect = new RectangleF(1, -1, 20f, 20f);
                            // A null or empty name shows "?".
                            string textStr = String.IsNullOrEmpty(this.Name) ? "?" : this.Name.ToUpper()[0].ToString();
                            g.DrawString(textStr, f, Brushes.Black, textRect);
                            textRect.Offset(-1, -1);
                            g.DrawString(textStr, f, brush, textRect);
                        }
                    }
                }
			}

			return iconBitmap;
		}

		/// <summary>
		/// Returns Int32 nameHash of a string name.
		/// </summary>
		/// <param name="s">The string to hash.</param>
		/// <returns>The hash of the string.</returns>
		private Int32 HashString(String s)
		{
			// Uses the FNV multiplier 16777619, with overflow wrapping in the default unchecked
			// context. "A" (65) gives 65 ^ 0 = 65, then 65 * 16777619 = 1090545235. An empty
			// string gives 0.
			int hash = 0;

			// treat lower case and upper case identically
			String u = s.ToUpper();

			for (int i = 0; i < u.Length; ++i)
			{
				char c = u[i];

				hash = c ^ hash;
				hash *= 16777619;
			}

			return hash;
		}

		/// <summary>
		/// Generates a vibrant color deterministically from a seed.
		/// One channel is kept dim while the other two are bright.
		/// </summary>
		/// <param name="seed">The seed for the color.</param>
		/// <returns>A vibrant color.</returns>
		private Color GetRandomVibrantColor(Int32 seed)
		{
			// A fixed seed gives a repeatable sequence, so the same name always gets the same
			// colour. The upper bounds of Next are exclusive, so the dim channel is 32 to 95 and
			// the bright ones are 128 to 254.
			Random r = new Random(seed);

			int min = r.Next(32, 96);
			int top = r.Next(128, 255);
			int bot = r.Next(128, 255);

			// Next(3) returns only 0 to 2, which rotates which channel is dim; the default case is
			// never reached.
			switch (r.Next(3))
			{
				case 0:
					return Color.FromArgb(min, top, bot);
				
				case 1:
					return Color.FromArgb(top, bot, min);

				case 2:
					return Color.FromArgb(bot, min, top);
				
				default:
					throw new ApplicationException("Math has broken.");
			}
		}

		/// <summary>
		/// Gets a human-readable description string for this application.
		/// </summary>
		/// <returns>A human-readable description string.</returns>
		internal string GetDescriptionString()
		{
			// An AppType outside these cases gives an empty description.
			switch (this.AppType)
			{
				case ExternalAppType.Commandline:
					return String.Format("App: {0} (.{1})", System.IO.Path.GetFileName(this.Path), this.Extension);

				case ExternalAppType.Function:
					return String.Format("MXS: {0} (.{1})", this.FunctionName, this.Extension);
			}

			return String.Empty;
		}
	}
}
