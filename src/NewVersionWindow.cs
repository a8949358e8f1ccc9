/*
 * Shows a notice that a newer version exists, next to the running version from Resources and a new
 * version set through NewVersion. Both buttons save the remind checkbox into Root.Settings and
 * close the window. The website button then asks Root.NetOps to open the site.
 */
using System;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2
{
    internal class NewVersionWindow : FloatingWindow
    {
        private Button btnCancel;
        private CheckBox chkRemind;
        private Label label1;
        private Label labYourVer;
        private Label labNewVer;
        private Label labNewVerNumber;
        private Label labYourVerNumber;
        private Button btnGotoWebsite;

        /// <summary>
        /// Write-only; the float is shown through its culture-dependent ToString.
        /// </summary>
        internal float NewVersion { set { this.labNewVerNumber.Text = value.ToString(); } }

        internal NewVersionWindow()
        {
            InitializeComponent();
            labYourVerNumber.Text = Resources.VFBPlusVersion;
        }

        private void InitializeComponent()
        {
            this.btnGotoWebsite = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkRemind = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labYourVer = new System.Windows.Forms.Label();
            this.labNewVer = new System.Windows.Forms.Label();
            this.labNewVerNumber = new System.Windows.Forms.Label();
            this.labYourVerNumber = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnGotoWebsite
            // 
            this.btnGotoWebsite.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGotoWebsite.Location = new System.Drawing.Point(12, 150);
            this.btnGotoWebsite.Name = "btnGotoWebsite";
            this.btnGotoWebsite.Size = new System.Drawing.Size(260, 30);
            this.btnGotoWebsite.TabIndex = 0;
            this.btnGotoWebsite.Text = Resources.UpdaterGoToSite;
            this.btnGotoWebsite.UseVisualStyleBackColor = false;
            this.btnGotoWebsite.Click += new System.EventHandler(this.btnGotoWebsite_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(12, 186);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(260, 30);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = Resources.UpdaterNo;
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // chkRemind
            // 
            this.chkRemind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkRemind.AutoSize = true;
            this.chkRemind.Checked = true;
            this.chkRemind.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRemind.Location = new System.Drawing.Point(20, 218);
            this.chkRemind.Name = "chkRemind";
            this.chkRemind.Size = new System.Drawing.Size(252, 21);
            this.chkRemind.TabIndex = 2;
            this.chkRemind.Text = Resources.UpdaterRemind;
            this.chkRemind.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(260, 45);
            this.label1.TabIndex = 3;
            this.label1.Text = "A new version of VFB+ is available.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labYourVer
            // 
            this.labYourVer.AutoSize = true;
            this.labYourVer.Location = new System.Drawing.Point(12, 64);
            this.labYourVer.Name = "labYourVer";
            this.labYourVer.Size = new System.Drawing.Size(94, 17);
            this.labYourVer.TabIndex = 4;
            this.labYourVer.Text = "Your Version:";
            // 
            // labNewVer
            // 
            this.labNewVer.AutoSize = true;
            this.labNewVer.Location = new System.Drawing.Point(12, 88);
            this.labNewVer.Name = "labNewVer";
            this.labNewVer.Size = new System.Drawing.Size(228, 17);
            this.labNewVer.TabIndex = 5;
            this.labNewVer.Text = "New Version:";
            // 
            // labNewVerNumber
            // 
            this.labNewVerNumber.AutoSize = true;
            this.labNewVerNumber.Location = new System.Drawing.Point(99, 88);
            this.labNewVerNumber.Name = "labNewVerNumber";
            this.labNewVerNumber.Size = new System.Drawing.Size(35, 17);
            this.labNewVerNumber.TabIndex = 6;
            this.labNewVerNumber.Text = "XXX";
            // 
            // labYourVerNumber
            // 
            this.labYourVerNumber.AutoSize = true;
            this.labYourVerNumber.Location = new System.Drawing.Point(99, 64);
            this.labYourVerNumber.Name = "labYourVerNumber";
            this.labYourVerNumber.Size = new System.Drawing.Size(35, 17);
            this.labYourVerNumber.TabIndex = 7;
            this.labYourVerNumber.Text = "XXX";
            // 
            // NewVersionWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(284, 251);
            this.Controls.Add(this.labYourVerNumber);
            this.Controls.Add(this.labNewVerNumber);
            this.Controls.Add(this.labNewVer);
            this.Controls.Add(this.labYourVer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkRemind);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnGotoWebsite);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewVersionWindow";
            this.Text = "VFB+:New Version Available";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void btnGotoWebsite_Click(object sender, EventArgs e)
        {
            Root.Settings.remindAboutNewVersion = chkRemind.Checked;
            Close();
            Root.NetOps.GoToWebsite();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Root.Settings.remindAboutNewVersion = chkRemind.Checked;
            Close();
        }
    }
}
