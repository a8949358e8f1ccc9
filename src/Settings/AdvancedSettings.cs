/*
 * Moves four render-time flags and the logging choice between Root.Settings and the page: Read
 * fills the controls, Write copies them back, and the logging list enables the file name box only
 * for file logging.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Settings page for render-time behaviour and logging.
	/// </summary>
	internal class AdvancedSettings : SettingsPage
	{
		private CheckBox chkDisableHistogram;
		private CheckBox chkOptimizations;
		private CheckBox chkAutoJump;
		private CheckBox chkLowPriority;
		private Label labLogging;
		private MaxComboBox cmbLogging;
		private MaxTextBox tbLogFile;

		public AdvancedSettings()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			chkDisableHistogram = new CheckBox { Text = "Disable the histogram while rendering" };
			chkOptimizations = new CheckBox { Text = "Use advanced optimizations" };
			chkAutoJump = new CheckBox { Text = "Switch to the rendering frame buffer automatically" };
			chkLowPriority = new CheckBox { Text = "Force low thread priority" };
			labLogging = new Label { Text = "Logging", AutoSize = true };
			cmbLogging = new MaxComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Size = new Size(156, 21) };
			tbLogFile = new MaxTextBox { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Size = new Size(291, 20) };
			this.SuspendLayout();

			CheckBox[] checks = { chkDisableHistogram, chkOptimizations, chkAutoJump, chkLowPriority };
			for (int i = 0; i < checks.Length; i++)
			{
				checks[i].AutoSize = true;
				checks[i].Location = new Point(3, 3 + i * 23);
				checks[i].TabIndex = i;
				checks[i].UseVisualStyleBackColor = true;
			}
			labLogging.Location = new Point(3, 102);
			// Items follow Logger.Mode: 0 none, 1 listener, 2 file.
			cmbLogging.Items.AddRange(new object[] { "No logging", "Debug listener", "Log file" });
			cmbLogging.Location = new Point(6, 120);
			cmbLogging.TabIndex = checks.Length;
			cmbLogging.SelectedIndexChanged += cmbLogging_SelectedIndexChanged;
			tbLogFile.Location = new Point(6, 147);
			tbLogFile.TabIndex = checks.Length + 1;

			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.Controls.AddRange(checks);
			this.Controls.AddRange(new Control[] { labLogging, cmbLogging, tbLogFile });
			this.Name = "AdvancedSettings";
			this.Size = new Size(300, 240);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void cmbLogging_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The file name only matters when logging to a file.
			tbLogFile.Enabled = cmbLogging.SelectedIndex == Logger.Mode.File;
		}

		internal override void Read()
		{
			chkDisableHistogram.Checked = Root.Settings.disableHistogramOnRender;
			chkOptimizations.Checked = Root.Settings.useAdvancedOptimizations;
			chkAutoJump.Checked = Root.Settings.autoJumpToRenderingVFB;
			chkLowPriority.Checked = Root.Settings.forceLowThreadPriority;
			// Clamps a stored mode to the three items, so 5 shows as Log file and -1 as No
			// logging, and SelectedIndex never gets an index outside the list.
			cmbLogging.SelectedIndex = Math.Max(0, Math.Min(Root.Settings.loggingMode, 2));
			tbLogFile.Text = Root.Settings.logFile;
			// Set directly because SelectedIndexChanged does not fire when the index stays the
			// same.
			tbLogFile.Enabled = cmbLogging.SelectedIndex == Logger.Mode.File;
		}

		internal override void Write()
		{
			Root.Settings.disableHistogramOnRender = chkDisableHistogram.Checked;
			Root.Settings.useAdvancedOptimizations = chkOptimizations.Checked;
			Root.Settings.autoJumpToRenderingVFB = chkAutoJump.Checked;
			Root.Settings.forceLowThreadPriority = chkLowPriority.Checked;
			Root.Settings.loggingMode = cmbLogging.SelectedIndex;
			// The path is saved even when another mode is chosen, so it survives switching modes.
			Root.Settings.logFile = tbLogFile.Text;
		}
	}
}
