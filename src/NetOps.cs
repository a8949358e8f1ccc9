using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;

namespace VFBPlus2
{
	/// <summary>
	/// Looks for a newer version: the address in Settings.updateAddress answers the newest version
	/// number as plain text. An empty address turns the check and the website off.
	/// </summary>
	internal class NetOps
	{
		/// <summary>
		/// Starts the scheduled check in the background when it is due; the answer is handled on
		/// the UI thread.
		/// </summary>
		internal NetOps()
		{
			SettingsClass s = Root.Settings;
			if (!s.checkForUpdates || string.IsNullOrEmpty(s.updateAddress) || DateTime.Now < NextCheck(s))
				return;
			WebClient client = new WebClient();
			client.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
			{
				client.Dispose();
				try
				{
					if (e.Error != null)
						throw e.Error;
					Handle(e.Result, false);
				}
				catch (Exception ex)
				{
					Logger.Log("Update check failed: " + ex.Message);
				}
			};
			client.DownloadStringAsync(new Uri(s.updateAddress));
		}

		static DateTime NextCheck(SettingsClass s)
		{
			switch (s.checkForUpdatesPeriod)
			{
				case CheckForUpdatesPeriod.Day: return s.lastCheckForUpdates.AddDays(1);
				case CheckForUpdatesPeriod.Week: return s.lastCheckForUpdates.AddDays(7);
				case CheckForUpdatesPeriod.Month: return s.lastCheckForUpdates.AddMonths(1);
				default: return DateTime.MinValue;
			}
		}

		internal void CheckForUpdatesSync()
		{
			try
			{
				using (WebClient client = new WebClient())
					Handle(client.DownloadString(Root.Settings.updateAddress), true);
			}
			catch (Exception ex)
			{
				MessageBoxExt.ShowError("Checking for a new version failed: " + ex.Message);
			}
		}

		/// <summary>
		/// A newer version is shown unless it was shown before and the reminder was turned off; a
		/// manual check always shows it. An older or equal version shows nothing.
		/// </summary>
		static void Handle(string answer, bool manual)
		{
			SettingsClass s = Root.Settings;
			float version = float.Parse(answer.Trim(), CultureInfo.InvariantCulture);
			s.lastCheckForUpdates = DateTime.Now;
			s.latestVersionOnNet = version;
			if (version > Root.VFBPlusVersion && (manual || s.remindAboutNewVersion || version != s.latestVersionAskedAbout))
			{
				s.latestVersionAskedAbout = version;
				using (NewVersionWindow window = new NewVersionWindow())
				{
					window.NewVersion = version;
					window.ShowDialog();
				}
			}
			// The window sets remindAboutNewVersion but does not save it.
			s.Save();
		}

		/// <summary>
		/// Opens the root of the site that serves the version.
		/// </summary>
		internal void GoToWebsite()
		{
			if (string.IsNullOrEmpty(Root.Settings.updateAddress))
				return;
			try
			{
				Process.Start(new Uri(new Uri(Root.Settings.updateAddress), "/").ToString());
			}
			catch (Exception ex)
			{
				MessageBoxExt.ShowError("Failed to launch website. Exception: " + ex);
			}
		}
	}
}
