using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Settings page that shows the product name and version.
	/// </summary>
	internal class AboutSettings : SettingsPage
	{
		private Label labTitle;

		public AboutSettings()
		{
			labTitle = new Label
			{
				AutoSize = true,
				Location = new Point(3, 3),
				Font = new Font(Font.FontFamily, 12f, FontStyle.Bold),
				Text = Resources.VFBPlusTitle + Resources.VFBPlusVersion
			};
			this.Controls.Add(labTitle);
			this.Name = "AboutSettings";
			this.Size = new Size(300, 240);
		}

		/// <summary>
		/// The settings are saved by this version, so they are stamped with it.
		/// </summary>
		internal override void Write()
		{
			Root.Settings.version = Root.VFBPlusVersion;
		}
	}
}
