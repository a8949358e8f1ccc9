/*
 * Settings page for the stamper: layer scaling and an optional default stamp file. Read and Write
 * move these values between the controls and Root.Settings. The path label and the browse button
 * are usable only while the default-stamp box is checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
    internal class StamperSettings : SettingsPage
    {
        private CheckBox chkScale;
        private CheckBox chkDefault;
        private PathLabel labPath;
        private MaxButton btnBrowse;

        public StamperSettings()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            chkScale = new CheckBox();
            chkDefault = new CheckBox();
            labPath = new PathLabel();
            btnBrowse = new MaxButton();
            this.SuspendLayout();
            // 
            // chkScale
            // 
            chkScale.AutoSize = true;
            chkScale.Location = new Point(3, 3);
            chkScale.Name = "chkScale";
            chkScale.Size = new Size(271, 17);
            chkScale.TabIndex = 0;
            chkScale.Text = "Scale layers proportionally when frame size changes";
            chkScale.UseVisualStyleBackColor = true;
            // 
            // chkDefault
            // 
            chkDefault.AutoSize = true;
            chkDefault.Location = new Point(3, 33);
            chkDefault.Name = "chkDefault";
            chkDefault.Size = new Size(130, 17);
            chkDefault.TabIndex = 2;
            chkDefault.Text = "Use default stamp file:";
            chkDefault.UseVisualStyleBackColor = true;
            chkDefault.CheckedChanged += chkDefault_CheckedChanged;
            // 
            // labPath
            // 
            labPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labPath.AutoEllipsis = true;
            labPath.BorderStyle = BorderStyle.Fixed3D;
            labPath.Location = new Point(4, 57);
            labPath.Margin = new Padding(3, 0, 0, 0);
            labPath.Name = "labPath";
            labPath.Size = new Size(268, 22);
            labPath.TabIndex = 3;
            labPath.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnBrowse
            // 
            btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBrowse.Location = new Point(272, 57);
            btnBrowse.Margin = new Padding(0, 3, 3, 3);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(25, 22);
            btnBrowse.TabIndex = 4;
            btnBrowse.Text = "...";
            btnBrowse.UseVisualStyleBackColor = false;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // StamperSettings
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.Controls.Add(btnBrowse);
            this.Controls.Add(labPath);
            this.Controls.Add(chkDefault);
            this.Controls.Add(chkScale);
            this.Name = "StamperSettings";
            this.Size = new Size(300, 240);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal override void Read()
        {
            chkScale.Checked = Root.Settings.scaleLayers;

            chkDefault.Checked = Root.Settings.useDefaultStamp;
            // Enabled is set directly because assigning Checked raises chkDefault_CheckedChanged
            // only when the value changes.
            labPath.Enabled = btnBrowse.Enabled = chkDefault.Checked;
            labPath.Text = Root.Settings.defaultStampPath;
        }
        
        internal override void Write()
        {
            Root.Settings.scaleLayers = chkScale.Checked;

            Root.Settings.useDefaultStamp = chkDefault.Checked;
            // The path is saved even when the default stamp is off, so it is still there when the
            // option is turned back on.
            Root.Settings.defaultStampPath = labPath.Text;
        }
        
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // A null or empty result leaves the current path unchanged.
            string path = Helpers.GetOpenFilename(FileCategory.Stamper);
            if(!string.IsNullOrEmpty(path))
            {
                labPath.Text = path;
            }
        }

        private void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            btnBrowse.Enabled = labPath.Enabled = chkDefault.Checked;
        }
    }
}
