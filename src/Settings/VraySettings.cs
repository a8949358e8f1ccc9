/*
 * Settings page for two V-Ray options, forcing a 32-bit frame buffer and forcing VFB+ with the
 * V-Ray VFB. Read and Write copy them between the check boxes and Root.Settings. A help button
 * shows an explanatory message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
    internal class VraySettings : SettingsPage
    {
        private CheckBox chkForceVFB;
        private MaxButton btnForceVFBHelp;
        private CheckBox chkForce32Bit;

        public VraySettings()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            chkForce32Bit = new CheckBox();
            chkForceVFB = new CheckBox();
            btnForceVFBHelp = new MaxButton();
            this.SuspendLayout();
            // 
            // chkForce32Bit
            // 
            chkForce32Bit.AutoSize = true;
            chkForce32Bit.Location = new Point(3, 3);
            chkForce32Bit.Name = "chkForce32Bit";
            chkForce32Bit.Size = new Size(142, 17);
            chkForce32Bit.TabIndex = 0;
            chkForce32Bit.Text = "Force 32-Bit frame buffer";
            chkForce32Bit.UseVisualStyleBackColor = true;
            // 
            // chkForceVFB
            // 
            chkForceVFB.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            chkForceVFB.Location = new Point(3, 26);
            chkForceVFB.Name = "chkForceVFB";
            chkForceVFB.Size = new Size(268, 33);
            chkForceVFB.TabIndex = 1;
            chkForceVFB.Text = "Enable VFB+ when using V-Ray VFB,\r\nif \"Render to memory frame buffer\" is disabled\r\n";
            chkForceVFB.UseVisualStyleBackColor = true;
            // 
            // btnForceVFBHelp
            // 
            btnForceVFBHelp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnForceVFBHelp.Location = new Point(277, 31);
            btnForceVFBHelp.Name = "btnForceVFBHelp";
            btnForceVFBHelp.Size = new Size(20, 20);
            btnForceVFBHelp.TabIndex = 2;
            btnForceVFBHelp.Text = "?";
            btnForceVFBHelp.UseVisualStyleBackColor = true;
            btnForceVFBHelp.Click += btnForceVFBHelp_Click;
            // 
            // VraySettings
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.Controls.Add(btnForceVFBHelp);
            this.Controls.Add(chkForceVFB);
            this.Controls.Add(chkForce32Bit);
            this.Name = "VraySettings";
            this.Size = new Size(300, 240);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// Each check box maps one to one onto a Root.Settings flag, with no inversion.
        /// </summary>
        internal override void Read()
        {
            chkForce32Bit.Checked = Root.Settings.vrayForce32Bit;
            chkForceVFB.Checked = Root.Settings.vrayForceVFB;
        }
    
        internal override void Write()
        {
            Root.Settings.vrayForce32Bit = chkForce32Bit.Checked;
            Root.Settings.vrayForceVFB = chkForceVFB.Checked;
        }

        private void btnForceVFBHelp_Click(object sender, EventArgs e)
        {
            MessageBoxExt.ShowInfo(Resources.SettingsVrayForceVfbHelp);
        }
    }
}
