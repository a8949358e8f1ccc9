/*
 * Manages depth-of-field state for a native library: it tells the native side which depth image to
 * use, draws an aperture preview, and keeps a bounded list of external depth images. PrepareForDoF
 * resolves the Z source only while the ColorInfo marks it invalid, then rebuilds the aperture if
 * needed. A Z source resolves either to a named render element of the current image or to an
 * external file, which is loaded on demand into the shared AdditionalZSources list.
 * AdditionalSourcesChanged fires when that list is cleared or gains an entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VFBPlus2.ColorCorrection
{
	internal static class DofManager
	{
		[DllImport("VFBPlus2.dlx")]
		private unsafe static extern void CreateDoFAperture(int sides, float angle, float roundness, float border, byte* previewData, int previewStride);

		[DllImport("VFBPlus2.dlx")]
		private static extern void SetDoFZSource(int zImageId, int rgbImageId, bool invert);

		[DllImport("VFBPlus2.dlx")]
		private static extern float GetDepthAtPoint(int x, int y);

		/// <summary>
		/// CreateDoFAperture draws into this 64x64 24-bit bitmap, and PrepareAperture locks the
		/// whole area for it.
		/// </summary>
		internal static Bitmap AperturePreview = new Bitmap(64, 64, PixelFormat.Format24bppRgb);

		/// <summary>
		/// Shared cache of external depth images, kept to at most five by PruneAdditionalEntries;
		/// lookups match FullPath case-insensitively.
		/// </summary>
		internal static List<DofImageEntry> AdditionalZSources = new List<DofImageEntry>();

		public static event EventHandler AdditionalSourcesChanged;

		internal static void Dispose()
		{
			foreach (DofImageEntry entry in AdditionalZSources)
			{
				entry.Dispose();
			}
			AdditionalZSources.Clear();
			if (AdditionalSourcesChanged != null)
			{
				AdditionalSourcesChanged(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Drops the oldest entry at index 0 once five are held, so the count is still five after
		/// the caller's Add.
		/// </summary>
		private static void PruneAdditionalEntries()
		{
			if (AdditionalZSources.Count >= 5)
			{
				AdditionalZSources[0].Dispose();
				AdditionalZSources.RemoveAt(0);
			}
		}

		internal static DofImageEntry LoadExternalSource()
		{
			return LoadExternalSource(null);
		}

		/// <summary>
		/// A null or empty filename uses Initialize, and any other uses InitFromFile; on failure
		/// the new entry is disposed and null is returned. Reloading a path already held disposes
		/// the old entry, so the file moves to the end of the list instead of appearing twice.
		/// </summary>
		internal static DofImageEntry LoadExternalSource(string filename)
		{
			DofImageEntry dofImageEntry = new DofImageEntry();
			if (string.IsNullOrEmpty(filename))
			{
				if (!dofImageEntry.Initialize())
				{
					dofImageEntry.Dispose();
					return null;
				}
			}
			else if (!dofImageEntry.InitFromFile(filename))
			{
				dofImageEntry.Dispose();
				return null;
			}
			DofImageEntry[] sources = AdditionalZSources.ToArray();
			for (int i = 0; i < sources.Length; i++)
			{
				DofImageEntry existing = sources[i];
				if (string.Equals(existing.FullPath, dofImageEntry.FullPath, StringComparison.InvariantCultureIgnoreCase))
				{
					existing.Dispose();
					AdditionalZSources.Remove(existing);
					break;
				}
			}
			PruneAdditionalEntries();
			AdditionalZSources.Add(dofImageEntry);
			if (AdditionalSourcesChanged != null)
			{
				AdditionalSourcesChanged(null, EventArgs.Empty);
			}
			return dofImageEntry;
		}

		public static void PrepareForDoF(ColorInfo ccInfo, ImageEntry image)
		{
			if (!ccInfo.DoFZSourceValid)
			{
				if (ccInfo.ZSourceType == DoFZSourceType.None)
				{
					SetDoFZSource(0, 0, false);
				}
				else
				{
					try
					{
						int zImageId = GetZSourceImageId(ccInfo, image);
						// The RGB image passed with the depth image is always element 0 of the
						// current image.
						SetDoFZSource(zImageId, image.Elements[0].id, ccInfo.InvertZ);
					}
					catch (InvalidOperationException)
					{
						// An unresolvable source is reset to None so later passes skip the lookup,
						// and the native side is told there is no Z source.
						ccInfo.ZSourceType = DoFZSourceType.None;
						ccInfo.ZSourceName = string.Empty;
						SetDoFZSource(0, 0, false);
					}
					catch (SEHException)
					{
					}
				}
				// This is set even after a swallowed SEHException, so the native call is not
				// retried until the flag is cleared elsewhere.
				ccInfo.DoFZSourceValid = true;
			}
			PrepareAperture(ccInfo);
		}

		public unsafe static void PrepareAperture(ColorInfo ccInfo)
		{
			if (!ccInfo.DoFApertureValid)
			{
				// The native call writes rows using the stride, and the bitmap must be unlocked
				// before it is drawn.
				BitmapData bitmapData = AperturePreview.LockBits(new Rectangle(0, 0, 64, 64), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				CreateDoFAperture(ccInfo.ApertureSides, ccInfo.ApertureAngle, ccInfo.ApertureRoundness, ccInfo.ApertureBorder, (byte*)((void*)bitmapData.Scan0), bitmapData.Stride);
				AperturePreview.UnlockBits(bitmapData);
				ccInfo.DoFApertureValid = true;
			}
		}

		public static float GetDepthAtPoint(Point p)
		{
			return GetDepthAtPoint(p.X, p.Y);
		}

		/// <summary>
		/// None counts as valid. For External, the check may load the file into AdditionalZSources
		/// as a side effect.
		/// </summary>
		public static bool IsZSourceValid(ColorInfo ccInfo, ImageEntry image)
		{
			if (ccInfo.ZSourceType == DoFZSourceType.None)
			{
				return true;
			}
			try
			{
				GetZSourceImageId(ccInfo, image);
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the native image id or throws InvalidOperationException, which both callers
		/// catch.
		/// </summary>
		private static int GetZSourceImageId(ColorInfo ccInfo, ImageEntry image)
		{
			switch (ccInfo.ZSourceType)
			{
			case DoFZSourceType.Element:
				foreach (RenderElement element in image.elements)
				{
					if (element.name == ccInfo.ZSourceName)
					{
						return element.id;
					}
				}
				throw new InvalidOperationException("Failed to find element with name: " + ccInfo.ZSourceName);
			case DoFZSourceType.External:
			{
				foreach (DofImageEntry source in AdditionalZSources)
				{
					if (string.Equals(source.FullPath, ccInfo.ZSourceName, StringComparison.InvariantCultureIgnoreCase))
					{
						return source.Elements[0].id;
					}
				}
				// A file on disk that is not cached yet is loaded, which adds it to the cache and
				// may evict the oldest entry.
				if (File.Exists(ccInfo.ZSourceName))
				{
					DofImageEntry dofImageEntry = LoadExternalSource(ccInfo.ZSourceName);
					if (dofImageEntry != null)
					{
						return dofImageEntry.Elements[0].id;
					}
				}
				throw new InvalidOperationException("Failed to find loaded image: " + ccInfo.ZSourceName);
			}
			case DoFZSourceType.None:
				throw new InvalidOperationException("shouldn't call GetZSourceImageID if zSourceType is 3 (none)");
			default:
				throw new InvalidOperationException("Invalid ZSourceType: " + ccInfo.ZSourceType);
			}
		}
	}
}
