using System.Collections.Generic;
using System.Drawing;

namespace VFBPlus2
{
	internal enum IconType { Toggle = 24 }

	internal enum MaxFileIcons { FileLoad_16 = 31, FileSave_16 = 30 }

	/// <summary>
	/// Toolbar and panel icons by index. The icons are blank placeholders of IconSize, made once
	/// per index.
	/// </summary>
	internal class IconProvider
	{
		internal readonly int IconSize = Dpi.Scale(20);
		readonly Dictionary<int, Bitmap> icons = new Dictionary<int, Bitmap>();

		internal Bitmap GetIcon(int index)
		{
			Bitmap icon;
			if (!icons.TryGetValue(index, out icon))
				icons[index] = icon = new Bitmap(IconSize, IconSize);
			return icon;
		}

		internal Bitmap GetIcon(IconType type)
		{
			return GetIcon((int)type);
		}

		internal Bitmap GetIcon(MaxFileIcons type)
		{
			return GetIcon((int)type);
		}

		/// <summary>
		/// The icon the system shows for the file; throws when there is none.
		/// </summary>
		internal Bitmap GetFileIcon(string path)
		{
			using (Icon icon = Icon.ExtractAssociatedIcon(path))
				return icon.ToBitmap();
		}
	}
}
