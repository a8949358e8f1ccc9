namespace VFBPlus2.ColorCorrection
{
    partial class CCToolbar
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // toolTip
            // 
            this.toolTip.AutomaticDelay = 400;
            // 
            // CCToolbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "CCToolbar";
            this.ResumeLayout(false);

        }

        #endregion
        private VFBPlus2.Controls.CheckButton chkUnique;
        private VFBPlus2.Controls.CheckButton chkCamLink;
        private VFBPlus2.Controls.CheckButton chkSRGB;
        private VFBPlus2.Controls.CheckButton chkClamp;
        private VFBPlus2.Controls.MaxButton btnCopy;
        private VFBPlus2.Controls.MaxButton btnPaste;
        private VFBPlus2.Controls.MaxButton btnSave;
        private VFBPlus2.Controls.MaxButton btnLoad;
        private VFBPlus2.Controls.MaxButton btnReset;
        private System.Windows.Forms.ToolTip toolTip;

    }
}
