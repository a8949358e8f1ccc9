/*
 * Mirrors eight colour-correction and scene-saving flags plus the clamped-pixel colour between
 * Root.Settings and the page: Read loads them into the controls, Write stores them back, and
 * clicking the swatch panel changes only the panel's colour until Write runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Settings page for colour correction: what is saved in the scene, where corrections are left
	/// out, and the colour that marks clamped pixels.
	/// </summary>
	internal class CCSettings : SettingsPage
	{
		private CheckBox chkSaveCC;
		private CheckBox chkSaveStamp;
		private CheckBox chkDisableOutput;
		private CheckBox chkDisableRE;
		private CheckBox chkDisableGB;
		private CheckBox chkDisableGammaGB;
		private CheckBox chkDisableIcc;
		private CheckBox chkDisableFilters;
		private Panel pnlClampedColor;
		private Label labClampedColor;

		public CCSettings()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stacks the check boxes 23 pixels apart from y = 3; the swatch goes 4 pixels below the
		/// last row, at 3 + 8 * 23 + 4 = 191, and its label 3 pixels lower at 194 so the text lines
		/// up with the swatch.
		/// </summary>
		private void InitializeComponent()
		{
			chkSaveCC = new CheckBox { Text = "Save color corrections in the scene" };
			chkSaveStamp = new CheckBox { Text = "Save stamp in the scene" };
			chkDisableOutput = new CheckBox { Text = "No color corrections on saved images" };
			chkDisableRE = new CheckBox { Text = "No color corrections on render elements" };
			chkDisableGB = new CheckBox { Text = "No color corrections on G-Buffer channels" };
			chkDisableGammaGB = new CheckBox { Text = "No gamma on G-Buffer channels" };
			chkDisableIcc = new CheckBox { Text = "No ICC profile on saved images" };
			chkDisableFilters = new CheckBox { Text = "Disable filters while rendering" };
			pnlClampedColor = new Panel { BorderStyle = BorderStyle.FixedSingle, Size = new Size(20, 20) };
			labClampedColor = new Label { Text = "Clamped color", AutoSize = true };
			this.SuspendLayout();

			CheckBox[] checks = { chkSaveCC, chkSaveStamp, chkDisableOutput, chkDisableRE, chkDisableGB,
				chkDisableGammaGB, chkDisableIcc, chkDisableFilters };
			for (int i = 0; i < checks.Length; i++)
			{
				checks[i].AutoSize = true;
				checks[i].Location = new Point(3, 3 + i * 23);
				checks[i].TabIndex = i;
				checks[i].UseVisualStyleBackColor = true;
			}
			pnlClampedColor.Location = new Point(6, 3 + checks.Length * 23 + 4);
			pnlClampedColor.Click += pnlClampedColor_Click;
			labClampedColor.Location = new Point(31, pnlClampedColor.Top + 3);

			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.Controls.AddRange(checks);
			this.Controls.Add(pnlClampedColor);
			this.Controls.Add(labClampedColor);
			this.Name = "CCSettings";
			this.Size = new Size(300, 240);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		internal override void Read()
		{
			chkSaveCC.Checked = Root.Settings.saveCCinScene;
			chkSaveStamp.Checked = Root.Settings.saveStampingInScene;
			chkDisableOutput.Checked = Root.Settings.disableCCOutput;
			chkDisableRE.Checked = Root.Settings.disableCC_RE;
			chkDisableGB.Checked = Root.Settings.disableCC_GB;
			chkDisableGammaGB.Checked = Root.Settings.disableGamma_GB;
			chkDisableIcc.Checked = Root.Settings.disableIccOutput;
			chkDisableFilters.Checked = Root.Settings.disableFiltersDuringRender;
			// The swatch's BackColor holds the pending colour, which the picker starts from and
			// Write later stores.
			pnlClampedColor.BackColor = Root.Settings.ClampedColor;
		}

		internal override void Write()
		{
			Root.Settings.saveCCinScene = chkSaveCC.Checked;
			Root.Settings.saveStampingInScene = chkSaveStamp.Checked;
			Root.Settings.disableCCOutput = chkDisableOutput.Checked;
			Root.Settings.disableCC_RE = chkDisableRE.Checked;
			Root.Settings.disableCC_GB = chkDisableGB.Checked;
			Root.Settings.disableGamma_GB = chkDisableGammaGB.Checked;
			Root.Settings.disableIccOutput = chkDisableIcc.Checked;
			Root.Settings.disableFiltersDuringRender = chkDisableFilters.Checked;
			// Through the property, so the native side gets the new colour.
			Root.Settings.ClampedColor = pnlClampedColor.BackColor;
		}

		private void pnlClampedColor_Click(object sender, EventArgs e)
		{
			Color pickedColor = pnlClampedColor.BackColor;
			// The swatch changes only when PickColor returns true, so a cancelled pick keeps the
			// previous colour.
			if (Helpers.PickColor(ref pickedColor, Point.Empty, "Select Clamped Color"))
				pnlClampedColor.BackColor = pickedColor;
		}
	}
}
