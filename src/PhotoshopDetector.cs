using System.IO;
using Microsoft.Win32;

namespace VFBPlus2
{
	/// <summary>
	/// Finds the editor's executable through the registry's App Paths entry; null when absent.
	/// </summary>
	internal static class PhotoshopDetector
	{
		internal static readonly string PhotoshopExe = FindExe();

		internal static bool Installed { get { return PhotoshopExe != null; } }

		static string FindExe()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Photoshop.exe"))
			{
				string path = key == null ? null : key.GetValue(null) as string;
				return path != null && File.Exists(path) ? path : null;
			}
		}
	}
}
