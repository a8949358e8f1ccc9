using System.IO;

namespace VFBPlus2
{
	/// <summary>
	/// A depth-of-field source loaded from a file. Its own file prefix keeps the history reload
	/// from picking up its cache files.
	/// </summary>
	class DofImageEntry : FileImageEntry
	{
		protected override string GetUniqueFilename(int offset)
		{
			return Path.Combine(Root.Settings.historyPath,
				string.Format("VFBPlus2DOF_{0}_{1}.vfb", timeStamp, offset));
		}
	}
}
