using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace VFBPlus2.ColorCorrection
{
	#region GlarePreset class
	/// <summary>
	/// Preset Id is the value passed to the plugin; Name is what CCInfo stores and the combo shows.
	/// </summary>
	internal class GlarePreset
	{
		public int Id;
		public string Name;

		public GlarePreset(int id, string name)
		{
			Id = id;
			Name = name;
		}
	}
	#endregion
	/// <summary>
	/// GlareManager is a static class responsible for managing glare images and
	/// mapping preset types to images internally handled by the filter plugin.
	/// It handles loading and disposing of glare image files loaded from the user
	/// and updating the plugin with the current glare type before processing starts.
	/// </summary>
	internal static class GlareManager
	{
		#region External DLL calls
		[DllImport("VFBPlus2.dlx")]
		static extern void SetGlareImage(int id);

		[DllImport("VFBPlus2.dlx")]
		static extern void SetGlarePreset(int id);
		#endregion

		#region Public members
		internal static List<GlareImageEntry> AdditionalGlareSources;
		#endregion

		#region Public event handler
		public static event EventHandler AdditionalSourcesChanged;
		#endregion

		static List<GlarePreset> GlarePresets;

		#region Constructor
		static GlareManager()
		{
			AdditionalGlareSources = new List<GlareImageEntry>();

			GlarePresets = new List<GlarePreset>();

			// NOTE: Index must match up with preset index in the GlarePreset ColorInfo class!
			GlarePresets.Add(new GlarePreset(1, "Sun"));
			GlarePresets.Add(new GlarePreset(2, "4 Blades"));
			GlarePresets.Add(new GlarePreset(3, "5 Blades"));
			GlarePresets.Add(new GlarePreset(4, "6 Blades"));
			GlarePresets.Add(new GlarePreset(5, "7 Blades"));
			GlarePresets.Add(new GlarePreset(6, "8 Blades"));
			GlarePresets.Add(new GlarePreset(7, "Random rays"));
		}
		#endregion

		#region Static properties
		public static int NumPresets
		{
			get { return GlarePresets.Count; }
		}
		#endregion

		#region Static methods
		public static GlarePreset GetPresetByIndex(int index)
		{
			return GlarePresets[index];
		}

		public static bool HasPreset(string presetName)
		{
			foreach (GlarePreset item in GlarePresets)
			{
				if (item.Name == presetName)
				{
					return true;
				}
			}

			return false;
		}

		public static int GetPresetId(string presetName)
		{
			foreach (GlarePreset item in GlarePresets)
			{
				if (item.Name == presetName)
				{
					return item.Id;
				}
			}
			throw new ArgumentException("Invalid preset name: " + presetName);
		}
		
		internal static void Dispose()
		{
			// Dispose of any external image data
			foreach (GlareImageEntry entry in AdditionalGlareSources)
			{
				entry.Dispose();
			}

			AdditionalGlareSources.Clear();

			if (AdditionalSourcesChanged != null)
			{
				AdditionalSourcesChanged(null, EventArgs.Empty);
			}
		}

		private static void PruneAdditionalEntries()
		{
			// Caps file sources at five by dropping the oldest; called before the add, so at most
			// five remain after it.
			if (AdditionalGlareSources.Count >= 5)
			{
				AdditionalGlareSources[0].Dispose();
				AdditionalGlareSources.RemoveAt(0);
			}
		}
		
		internal static GlareImageEntry LoadExternalSource()
		{
			return LoadExternalSource(null);
		}

		internal static GlareImageEntry LoadExternalSource(string filename)
		{
			GlareImageEntry newEntry = new GlareImageEntry();
			if (String.IsNullOrEmpty(filename))
			{
				// Load from the main thread
				if (!newEntry.Initialize())
				{
					// Failed (or canceled) load
					newEntry.Dispose();
					return null;
				}
			}
			else
			{
				if (!newEntry.InitFromFile(filename))
				{
					// Failed (or canceled) load
					newEntry.Dispose();
					return null;
				}
			}

			// if a previous entry exists, remove and dispose of it
			foreach (GlareImageEntry entry in AdditionalGlareSources.ToArray())
			{
				if (String.Equals(entry.FullPath, newEntry.FullPath, StringComparison.InvariantCultureIgnoreCase))
				{
					entry.Dispose();
					AdditionalGlareSources.Remove(entry);
					break;
				}
			}

			PruneAdditionalEntries();

			// Successful set/load
			AdditionalGlareSources.Add(newEntry);

			if (AdditionalSourcesChanged != null)
			{
				AdditionalSourcesChanged(null, EventArgs.Empty);
			}

			return newEntry;
		}

		public static void PrepareForGlare(ColorInfo ccInfo, ImageEntry image)
		{
			// The plugin is updated only when the source is marked stale; it is marked valid
			// afterwards even when a fallback was used.
			if (!ccInfo.GlareSourceValid)
			{
				// Glare source isn't valid, so update plugin with the new source
				if (ccInfo.GlareSourceType == 1)
				{
					// Preset type, so let's get the int ID and pass it to the plugin
					try
					{
						int presetId = GetPresetId(ccInfo.GlareSourceName);
						SetGlarePreset(presetId);
					}
					catch (ArgumentException)
					{
						// The Glare Preset requested isn't valid, revert to default
						Logger.Log("Failed to find preset with name {0}. Reverting to default", ccInfo.GlareSourceName ?? String.Empty);
						ccInfo.GlareSourceName = GetPresetByIndex(0).Name;

						SetGlarePreset(GetPresetByIndex(0).Id);
					}
				}
				else
				{
					// Must be a glare image, set the id here
					try
					{
						int id = GetGlareSourceImageId(ccInfo, image);
						SetGlareImage(id);
					}
					catch (InvalidOperationException)
					{
						// Failed to load glare image, set to default
						Logger.Log("Failed to load Glare image. Reverting to default.");
						// Fallback rewrites CCInfo to the first preset so later passes do not
						// retry the missing file.
						ccInfo.GlareSourceType = 1;
						ccInfo.GlareSourceName = GetPresetByIndex(0).Name;

						SetGlarePreset(GetPresetByIndex(0).Id);
					}
				}

				ccInfo.GlareSourceValid = true;
			}
		}
		
		/// <summary>
		/// Normally used during deserialization to check if the glare source still exists.
		/// </summary>
		/// <param name="ccInfo"></param>
		/// <param name="image"></param>
		/// <returns></returns>
		public static bool IsGlareSourceValid(ColorInfo ccInfo, ImageEntry image)
		{
			switch (ccInfo.GlareSourceType)
			{
				case 1:
					// These are static presets, so they must be valid
					return true;
				case 2:
					try
					{
						GetGlareSourceImageId(ccInfo, image);
						return true;
					}
					catch (InvalidOperationException)
					{
						return false;
					}
				default:
					// Types other than 1 and 2 are a hard error here, not a false result.
					throw new ArgumentException("Invalid GlareSourceType: " + ccInfo.GlareSourceType);
			}
		}

		private static int GetGlareSourceImageId(ColorInfo ccInfo, ImageEntry image)
		{
			switch (ccInfo.GlareSourceType)
			{
				case 1:
					throw new InvalidOperationException("Should not call GetGlareSourceImageId with preset type");
				case 2:
					// External image file, try to find it
					foreach (GlareImageEntry entry in AdditionalGlareSources)
					{
						if (String.Equals(entry.FullPath, ccInfo.GlareSourceName, StringComparison.InvariantCultureIgnoreCase))
						{
							// The plugin id of a loaded image is its first element's id.
							return entry.Elements[0].id;
						}
					}

					// A file not yet loaded is loaded on demand, which may also prune the oldest
					// file source and raise AdditionalSourcesChanged.
					if (File.Exists(ccInfo.GlareSourceName))
					{
						// Try to load the file now, even though we could be in a filter thread
						GlareImageEntry newExternal = LoadExternalSource(ccInfo.GlareSourceName);
						if (newExternal != null)
						{
							return newExternal.Elements[0].id;
						}
					}
					throw new InvalidOperationException("Failed to find loaded image: " + ccInfo.GlareSourceName);
				default:
					throw new InvalidOperationException("Invalid GlareSourceType: " + ccInfo.GlareSourceType);
			}
		}
		#endregion
	}
}
