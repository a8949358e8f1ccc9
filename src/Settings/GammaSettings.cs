/*
 * Copies four gamma options between Root.Settings and this page's controls: Read loads them into
 * the controls and Write stores them back. Both combo boxes are tied to settings by item index, so
 * reordering their items in InitializeComponent changes what is stored.
 */
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Max Image Processing (VFB+) settings panel
	/// </summary>
	class GammaSettings : SettingsPage
	{
		MaxComboBox cmbFileSaveGamma;
		MaxComboBox cmbGammaDefault;
		Label label4;
		CheckBox chkGammaElements;
		CheckBox chkDisableSRGBOutput;
		Label label1;

		#region Methods

		internal override void Read()
		{
			chkGammaElements.Checked = Root.Settings.disableGamma_RE;
			cmbFileSaveGamma.SelectedIndex = Root.Settings.useMaxGammaForOutput ? 1 : 0;
			// The stored integer is used directly as the index, so it must fall within the three
			// items listed below.
			cmbGammaDefault.SelectedIndex = Root.Settings.gammaResetMode;
			chkDisableSRGBOutput.Checked = Root.Settings.disableSRGBForOutput;
		}

		internal override void Write() {
			Root.Settings.disableGamma_RE = chkGammaElements.Checked;
			Root.Settings.useMaxGammaForOutput = cmbFileSaveGamma.SelectedIndex == 1;
			Root.Settings.gammaResetMode = cmbGammaDefault.SelectedIndex;
			Root.Settings.disableSRGBForOutput = chkDisableSRGBOutput.Checked;
		}

		#endregion Methods

		#region Constructors

		public GammaSettings()
		{
			InitializeComponent();
		}

		#endregion Constructors

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.cmbFileSaveGamma = new VFBPlus2.Controls.MaxComboBox();
			this.cmbGammaDefault = new VFBPlus2.Controls.MaxComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.chkGammaElements = new System.Windows.Forms.CheckBox();
			this.chkDisableSRGBOutput = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(97, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "File Output Gamma";
			// 
			// cmbFileSaveGamma
			// 
			this.cmbFileSaveGamma.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbFileSaveGamma.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFileSaveGamma.FormattingEnabled = true;
			this.cmbFileSaveGamma.Items.AddRange(new object[] {
            "Use VFB+ Gamma",
            "Use 3dsmax Output Gamma"});
			this.cmbFileSaveGamma.Location = new System.Drawing.Point(139, 3);
			this.cmbFileSaveGamma.Name = "cmbFileSaveGamma";
			this.cmbFileSaveGamma.Size = new System.Drawing.Size(158, 21);
			this.cmbFileSaveGamma.TabIndex = 12;
			// 
			// cmbGammaDefault
			// 
			this.cmbGammaDefault.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbGammaDefault.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbGammaDefault.FormattingEnabled = true;
			this.cmbGammaDefault.Items.AddRange(new object[] {
            "1.0 (Linear)",
            "3dsmax display Gamma",
            "Original image Gamma"});
			this.cmbGammaDefault.Location = new System.Drawing.Point(139, 111);
			this.cmbGammaDefault.Name = "cmbGammaDefault";
			this.cmbGammaDefault.Size = new System.Drawing.Size(158, 21);
			this.cmbGammaDefault.TabIndex = 14;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 114);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(123, 13);
			this.label4.TabIndex = 13;
			this.label4.Text = "Gamma spinner resets to";
			// 
			// chkGammaElements
			// 
			this.chkGammaElements.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.chkGammaElements.Location = new System.Drawing.Point(3, 69);
			this.chkGammaElements.Name = "chkGammaElements";
			this.chkGammaElements.Size = new System.Drawing.Size(291, 31);
			this.chkGammaElements.TabIndex = 15;
			this.chkGammaElements.Text = "Don\'t apply Gamma to Render Elements, G-Buffer channels and Bake Elements";
			this.chkGammaElements.UseVisualStyleBackColor = true;
			// 
			// chkDisableSRGBOutput
			// 
            this.chkDisableSRGBOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.chkDisableSRGBOutput.Location = new System.Drawing.Point(3, 32);
			this.chkDisableSRGBOutput.Name = "chkDisableSRGBOutput";
			this.chkDisableSRGBOutput.Size = new System.Drawing.Size(291, 31);
			this.chkDisableSRGBOutput.TabIndex = 16;
			this.chkDisableSRGBOutput.Text = "Disable sRGB for file output";
			this.chkDisableSRGBOutput.UseVisualStyleBackColor = true;
			// 
			// GammaSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.Controls.Add(this.chkDisableSRGBOutput);
			this.Controls.Add(this.chkGammaElements);
			this.Controls.Add(this.cmbGammaDefault);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cmbFileSaveGamma);
			this.Controls.Add(this.label1);
			this.Name = "GammaSettings";
			this.Size = new System.Drawing.Size(300, 240);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
