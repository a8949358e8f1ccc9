using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VFBPlus2.ColorCorrection;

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

		internal static System.Drawing.Bitmap AperturePreview = new System.Drawing.Bitmap(64, 64, PixelFormat.Format24bppRgb);

		internal static List<DofImageEntry> AdditionalZSources = new List<DofImageEntry>();

		public static event EventHandler AdditionalSourcesChanged;

		internal static void Dispose()
		{
			foreach (DofImageEntry current in VFBPlus2.ColorCorrection.DofManager.AdditionalZSources)
			{
				current.Dispose();
			}
			VFBPlus2.ColorCorrection.DofManager.AdditionalZSources.Clear();
			if (VFBPlus2.ColorCorrection.DofManager.AdditionalSourcesChanged != null)
			{
				VFBPlus2.ColorCorrection.DofManager.AdditionalSourcesChanged(null, EventArgs.Empty);
			}
		}

		private static void PruneAdditionalEntries()
		{
			// With 5 entries, the oldest is disposed and removed, leaving room for one more.
			if (VFBPlus2.ColorCorrection.DofManager.AdditionalZSources.Count >= 5)
			{
				VFBPlus2.ColorCorrection.DofManager.AdditionalZSources[0].Dispose();
				VFBPlus2.ColorCorrection.DofManager.AdditionalZSources.RemoveAt(0);
			}
		}

		internal static DofImageEntry LoadExternalSource()
		{
			return VFBPlus2.ColorCorrection.DofManager.LoadExternalSource(null);
		}

		internal static DofImageEntry LoadExternalSource(string filename)
		{
			DofImageEntry dofImageEntry = new DofImageEntry();
			// With no filename, Initialize is used instead of loading from a path; on failure the
			// entry is disposed and null is returned, leaving the list unchanged.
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
			// Iterates over a copy because the matching entry is removed from the list inside the
			// loop.
			DofImageEntry[] array = VFBPlus2.ColorCorrection.DofManager.AdditionalZSources.ToArray();
			for (int i = 0; i < array.Length; i++)
			{
				DofImageEntry dofImageEntry2 = array[i];
				// Reloading a file already in the list replaces the old entry, so each path
				// appears at most once, compared without regard to case.
				if (string.Equals(dofImageEntry2.FullPath, dofImageEntry.FullPath, StringComparison.InvariantCultureIgnoreCase))
				{
					dofImageEntry2.Dispose();
					VFBPlus2.ColorCorrection.DofManager.AdditionalZSources.Remove(dofImageEntry2);
					break;
				}
			}
			// Pruning happens before the add, so the list holds at most five entries, and the
			// oldest is at index 0.
			VFBPlus2.ColorCorrection.DofManager.PruneAdditionalEntries();
			VFBPlus2.ColorCorrection.DofManager.AdditionalZSources.Add(dofImageEntry);
			if (VFBPlus2.ColorCorrection.DofManager.AdditionalSourcesChanged != null)
			{
				VFBPlus2.ColorCorrection.DofManager.AdditionalSourcesChanged(null, EventArgs.Empty);
			}
			return dofImageEntry;
		}

		public static void PrepareForDoF(ColorInfo ccInfo, ImageEntry image)
		{
			if (!ccInfo.DoFZSourceValid)
			{
				// Type 3 means no depth source; ids of 0 clear the native depth source instead of
				// looking anything up.
				if (ccInfo.ZSourceType == 3)
				{
					VFBPlus2.ColorCorrection.DofManager.SetDoFZSource(0, 0, false);
				}
				else
				{
					try
					{
						int zImageId = VFBPlus2.ColorCorrection.DofManager.GetZSourceImageId(ccInfo, image);
						VFBPlus2.ColorCorrection.DofManager.SetDoFZSource(zImageId, image.Elements[0].id, ccInfo.InvertZ);
					}
					catch (InvalidOperationException)
					{
						ccInfo.ZSourceType = 3;
						ccInfo.ZSourceName = string.Empty;
						VFBPlus2.ColorCorrection.DofManager.SetDoFZSource(0, 0, false);
					}
					catch (SEHException)
					{
					}
				}
				// The source is marked valid even on fallback, so the native call runs once per
				// change of source settings.
				ccInfo.DoFZSourceValid = true;
			}
			VFBPlus2.ColorCorrection.DofManager.PrepareAperture(ccInfo);
		}

		public unsafe static void PrepareAperture(ColorInfo ccInfo)
		{
			if (!ccInfo.DoFApertureValid)
			{
				// The lock rectangle and format must match the 64x64 24bpp bitmap created above,
				// since the native call writes rows using the stride it is given.
				BitmapData bitmapData = VFBPlus2.ColorCorrection.DofManager.AperturePreview.LockBits(new Rectangle(0, 0, 64, 64), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				VFBPlus2.ColorCorrection.DofManager.CreateDoFAperture(ccInfo.ApertureSides, ccInfo.ApertureAngle, ccInfo.ApertureRoundness, ccInfo.ApertureBorder, (byte*)((void*)bitmapData.Scan0), bitmapData.Stride);
				VFBPlus2.ColorCorrection.DofManager.AperturePreview.UnlockBits(bitmapData);
				ccInfo.DoFApertureValid = true;
			}
		}

		public static float GetDepthAtPoint(Point p)
		{
			return VFBPlus2.ColorCorrection.DofManager.GetDepthAtPoint(p.X, p.Y);
		}

		public static bool IsZSourceValid(ColorInfo ccInfo, ImageEntry image)
		{
			if (ccInfo.ZSourceType == 3)
			{
				return true;
			}
			try
			{
				VFBPlus2.ColorCorrection.DofManager.GetZSourceImageId(ccInfo, image);
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// Throws InvalidOperationException whenever the source cannot be resolved; callers use
		/// this exception to detect an invalid source.
		/// </summary>
		private static int GetZSourceImageId(ColorInfo ccInfo, ImageEntry image)
		{
			switch (ccInfo.ZSourceType)
			{
			case 1:
				foreach (RenderElement current in image.elements)
				{
					if (current.name == ccInfo.ZSourceName)
					{
						return current.id;
					}
				}
				throw new InvalidOperationException("Failed to find element with name: " + ccInfo.ZSourceName);
			case 2:
			{
				foreach (DofImageEntry current2 in VFBPlus2.ColorCorrection.DofManager.AdditionalZSources)
				{
					if (string.Equals(current2.FullPath, ccInfo.ZSourceName, StringComparison.InvariantCultureIgnoreCase))
					{
						return current2.Elements[0].id;
					}
				}
				// A path that is not loaded yet is loaded on demand here; this adds it to the
				// recent list, may evict the oldest entry and raises the change event.
				if (File.Exists(ccInfo.ZSourceName))
				{
					DofImageEntry dofImageEntry = VFBPlus2.ColorCorrection.DofManager.LoadExternalSource(ccInfo.ZSourceName);
					if (dofImageEntry != null)
					{
						return dofImageEntry.Elements[0].id;
					}
				}
				throw new InvalidOperationException("Failed to find loaded image: " + ccInfo.ZSourceName);
			}
			case 3:
				throw new InvalidOperationException("shouldn't call GetZSourceImageID if zSourceType is 3 (none)");
			default:
				throw new InvalidOperationException("Invalid ZSourceType: " + ccInfo.ZSourceType);
			}
		}
	}
}
