/*
 * Settings page for startup, window, temporary-folder size warning, delete warning and
 * update-check options. Read copies Root.Settings into the controls and Write copies them back;
 * the update period is translated between the CheckForUpdatesPeriod enum and the combo index, with
 * Session, Day, Week and Month mapping to 0 to 3. Checkbox handlers enable the spinner and the
 * period combo only while their boxes are checked, and the Check Now button starts an update check
 * on the spot.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Max Image Processing (VFB+) settings panel
	/// </summary>
	public class GeneralSettings : SettingsPage
	{
		#region Fields

		private IContainer components;
		private CheckBox chkStartup;
		private CheckBox chkAlwaysOnTop;
		private CheckBox chkSizeWarning;
		private Spinner spnSizeWarning;
		private Label label1;
		private CheckBox chkUpdate;
		private MaxComboBox cmbUpdate;
		private MaxButton btnUpdate;
		private CheckBox chkDeleteWarning;

		#endregion Fields

		#region Methods

		internal override void Read()
		{
			chkStartup.Checked = Root.Settings.enabledOnStartup;
			chkAlwaysOnTop.Checked = Root.Settings.alwaysOnTop;
			chkSizeWarning.Checked = Root.Settings.sizeWarning;
			spnSizeWarning.IntValue = Root.Settings.sizeWarningSize;
			chkUpdate.Checked = Root.Settings.checkForUpdates;
            // An enum value outside these four cases leaves the current combo selection unchanged,
            // which is index 0 after construction.
            switch (Root.Settings.checkForUpdatesPeriod)
			{
				case CheckForUpdatesPeriod.Session:
					cmbUpdate.SelectedIndex = 0;
					break;
				case CheckForUpdatesPeriod.Day:
					cmbUpdate.SelectedIndex = 1;
					break;
				case CheckForUpdatesPeriod.Week:
					cmbUpdate.SelectedIndex = 2;
					break;
				case CheckForUpdatesPeriod.Month:
					cmbUpdate.SelectedIndex = 3;
					break;
			}

			chkDeleteWarning.Checked = Root.Settings.ShowDeleteWarning;
		}

		internal override void Write()
		{
			Root.Settings.enabledOnStartup = chkStartup.Checked;
			Root.Settings.alwaysOnTop = chkAlwaysOnTop.Checked;
			Root.Settings.sizeWarning = chkSizeWarning.Checked;
			Root.Settings.sizeWarningSize = spnSizeWarning.IntValue;
			Root.Settings.checkForUpdates = chkUpdate.Checked;
			// Index -1 (no selection) matches no case and keeps the previously stored period.
			switch ( cmbUpdate.SelectedIndex )
			{
				case 0:
					Root.Settings.checkForUpdatesPeriod = CheckForUpdatesPeriod.Session;
					break;
				case 1:
					Root.Settings.checkForUpdatesPeriod = CheckForUpdatesPeriod.Day;
					break;
				case 2:
					Root.Settings.checkForUpdatesPeriod = CheckForUpdatesPeriod.Week;
					break;
				case 3:
					Root.Settings.checkForUpdatesPeriod = CheckForUpdatesPeriod.Month;
					break;
			}
			Root.Settings.ShowDeleteWarning = chkDeleteWarning.Checked;
		}

		#endregion Methods

		#region Constructors

		public GeneralSettings()
		{
			InitializeComponent();
			// Both start disabled; the CheckedChanged handlers enable them once Read sets their
			// checkbox to true.
			cmbUpdate.Enabled = false;
			cmbUpdate.SelectedIndex = 0;
			spnSizeWarning.Enabled = false;
			// These override the designer's two decimal places, so the size in MB is a whole
			// number from 10 to 10000.
			spnSizeWarning.DecimalPlaces = 0;
			spnSizeWarning.Minimum = 10;
			spnSizeWarning.Maximum = 10000;
			spnSizeWarning.Increment = 1;
		}

		#endregion Constructors

		#region Event handling

		void chkUpdate_CheckedChanged(object sender, EventArgs e)
		{
			cmbUpdate.Enabled = chkUpdate.Checked;
		}

		void btnUpdate_Click(object sender, EventArgs e)
		{
            // Runs the check right away, regardless of chkUpdate or the chosen period.
            Root.NetOps.CheckForUpdatesSync();
		}

		void chkSizeWarning_CheckedChanged(object sender, EventArgs e)
		{
			spnSizeWarning.Enabled = chkSizeWarning.Checked;
		}

		#endregion Event handling

		#region Disposing

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.chkStartup = new System.Windows.Forms.CheckBox();
			this.chkAlwaysOnTop = new System.Windows.Forms.CheckBox();
			this.chkSizeWarning = new System.Windows.Forms.CheckBox();
			this.spnSizeWarning = new VFBPlus2.Controls.Spinner();
			this.label1 = new System.Windows.Forms.Label();
			this.chkUpdate = new System.Windows.Forms.CheckBox();
			this.cmbUpdate = new VFBPlus2.Controls.MaxComboBox();
			this.btnUpdate = new VFBPlus2.Controls.MaxButton();
			this.chkDeleteWarning = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.spnSizeWarning)).BeginInit();
			this.SuspendLayout();
			// 
			// chkStartup
			// 
			this.chkStartup.AutoSize = true;
			this.chkStartup.Location = new System.Drawing.Point(3, 3);
			this.chkStartup.Name = "chkStartup";
			this.chkStartup.Size = new System.Drawing.Size(182, 17);
			this.chkStartup.TabIndex = 1;
			this.chkStartup.Text = "VFB+ Toolbar enabled on startup";
			this.chkStartup.UseVisualStyleBackColor = true;
			// 
			// chkAlwaysOnTop
			// 
			this.chkAlwaysOnTop.AutoSize = true;
			this.chkAlwaysOnTop.Location = new System.Drawing.Point(3, 26);
			this.chkAlwaysOnTop.Name = "chkAlwaysOnTop";
			this.chkAlwaysOnTop.Size = new System.Drawing.Size(183, 17);
			this.chkAlwaysOnTop.TabIndex = 2;
			this.chkAlwaysOnTop.Text = "Force VFB window always on top";
			this.chkAlwaysOnTop.UseVisualStyleBackColor = true;
			// 
			// chkSizeWarning
			// 
			this.chkSizeWarning.Location = new System.Drawing.Point(3, 47);
			this.chkSizeWarning.Name = "chkSizeWarning";
			this.chkSizeWarning.Size = new System.Drawing.Size(183, 32);
			this.chkSizeWarning.TabIndex = 5;
			this.chkSizeWarning.Text = "Warn me on 3dsmax startup if temporary folder is bigger than";
			this.chkSizeWarning.UseVisualStyleBackColor = true;
			this.chkSizeWarning.CheckedChanged += new System.EventHandler(this.chkSizeWarning_CheckedChanged);
			// 
			// spnSizeWarning
			// 
			this.spnSizeWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.spnSizeWarning.DecimalPlaces = 2;
			this.spnSizeWarning.DefaultValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.spnSizeWarning.FloatValue = 500F;
			this.spnSizeWarning.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.spnSizeWarning.IntValue = 500;
			this.spnSizeWarning.Location = new System.Drawing.Point(192, 55);
			this.spnSizeWarning.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.spnSizeWarning.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.spnSizeWarning.Name = "spnSizeWarning";
			this.spnSizeWarning.Size = new System.Drawing.Size(70, 16);
			this.spnSizeWarning.TabIndex = 6;
			this.spnSizeWarning.TabStop = false;
			this.spnSizeWarning.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(267, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(23, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "MB";
			// 
			// chkUpdate
			// 
			this.chkUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkUpdate.AutoSize = true;
			this.chkUpdate.Location = new System.Drawing.Point(3, 192);
			this.chkUpdate.Name = "chkUpdate";
			this.chkUpdate.Size = new System.Drawing.Size(142, 17);
			this.chkUpdate.TabIndex = 8;
			this.chkUpdate.Text = "Check for updates every";
			this.chkUpdate.UseVisualStyleBackColor = true;
			this.chkUpdate.CheckedChanged += new System.EventHandler(this.chkUpdate_CheckedChanged);
			// 
			// cmbUpdate
			// 
			this.cmbUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbUpdate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUpdate.FormattingEnabled = true;
			this.cmbUpdate.Items.AddRange(new object[] {
            "Max Session",
            "Day",
            "Week",
            "Month"});
			this.cmbUpdate.Location = new System.Drawing.Point(148, 190);
			this.cmbUpdate.Margin = new System.Windows.Forms.Padding(0);
			this.cmbUpdate.Name = "cmbUpdate";
			this.cmbUpdate.Size = new System.Drawing.Size(142, 21);
			this.cmbUpdate.TabIndex = 9;
			// 
			// btnUpdate
			// 
			this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnUpdate.Location = new System.Drawing.Point(3, 212);
			this.btnUpdate.Margin = new System.Windows.Forms.Padding(0);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(74, 22);
			this.btnUpdate.TabIndex = 10;
			this.btnUpdate.Text = "Check Now";
			this.btnUpdate.UseVisualStyleBackColor = false;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// chkDeleteWarning
			// 
			this.chkDeleteWarning.AutoSize = true;
			this.chkDeleteWarning.Location = new System.Drawing.Point(3, 85);
			this.chkDeleteWarning.Name = "chkDeleteWarning";
			this.chkDeleteWarning.Size = new System.Drawing.Size(171, 17);
			this.chkDeleteWarning.TabIndex = 11;
			this.chkDeleteWarning.Text = "Show warning for delete image";
			this.chkDeleteWarning.UseVisualStyleBackColor = true;
			// 
			// GeneralSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.chkDeleteWarning);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.cmbUpdate);
			this.Controls.Add(this.chkUpdate);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.spnSizeWarning);
			this.Controls.Add(this.chkSizeWarning);
			this.Controls.Add(this.chkAlwaysOnTop);
			this.Controls.Add(this.chkStartup);
			this.Name = "GeneralSettings";
			this.Size = new System.Drawing.Size(300, 240);
			((System.ComponentModel.ISupportInitialize)(this.spnSizeWarning)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Disposing
	}
}
