using System.ComponentModel;
using System.Windows.Forms;

namespace VFBPlus2
{
    /// <summary>A floating dialog window that displays the VFB+2 EULA and asks for confirmation when it is closed before the user checks the "I accept" box and clicks "OK".</summary>
    internal class EULADialog : Controls.FloatingWindow
    {
        /// <summary>Whether the user has responded with "Yes" to this query or not.</summary>
        internal bool approved = false;

        /// <summary>A checkbox representing the "I accept" option.</summary>
        private CheckBox chkApprove;

        /// <summary>A button that will close the current dialog window. Only enabled once the checkbox has been checked.</summary>
        private Controls.MaxButton btnEula;

        /// <summary>A textbox that contains the text of the EULA.</summary>
        private TextBox tbEULA;

        /// <summary>Default constructor.</summary>
        public EULADialog()
        {
            // InitializeComponent must run first, because tbEULA and the other controls are only
            // created there and using them earlier would throw a NullReferenceException.
            InitializeComponent();

            suppressClosing = false;

            EnabledInRender = false;
            // StartPosition only takes effect if it is set before the form is first shown, so it
            // belongs in the constructor.
            StartPosition = FormStartPosition.CenterScreen;

            tbEULA.Text = Resources.EULA;
            // The text box has TabIndex 0 and gets focus first. Clearing the selection keeps the
            // whole agreement from appearing highlighted and leaves the caret at the top of the
            // text.
            tbEULA.Select(0, 0);
        }

        #region Windows Forms

        /// <summary>Initializes the form components.</summary>
        private void InitializeComponent()
        {
            this.tbEULA = new TextBox();
            this.chkApprove = new CheckBox();
            this.btnEula = new Controls.MaxButton();
            this.SuspendLayout();

            // 
            // tbEULA
            // 
            this.tbEULA.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tbEULA.Location = new System.Drawing.Point(9, 7);
            this.tbEULA.Multiline = true;
            this.tbEULA.Name = "tbEULA";
            this.tbEULA.ReadOnly = true;
            this.tbEULA.ScrollBars = ScrollBars.Vertical;
            this.tbEULA.Size = new System.Drawing.Size(563, 266);
            this.tbEULA.TabIndex = 0;

            // 
            // chkApprove
            // 
            this.chkApprove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.chkApprove.AutoSize = true;
            this.chkApprove.Location = new System.Drawing.Point(12, 279);
            this.chkApprove.Name = "chkApprove";
            this.chkApprove.Size = new System.Drawing.Size(384, 21);
            this.chkApprove.TabIndex = 1;
            this.chkApprove.Text = "I have read and accept the end-user license agreement.";
            this.chkApprove.UseVisualStyleBackColor = true;
            this.chkApprove.CheckedChanged += new System.EventHandler(this.chkApprove_CheckedChanged);

            // 
            // btnEULA
            // 
            this.btnEula.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnEula.Enabled = false;
            this.btnEula.Location = new System.Drawing.Point(489, 279);
            this.btnEula.Name = "btnEula";
            this.btnEula.Size = new System.Drawing.Size(83, 22);
            this.btnEula.TabIndex = 2;
            this.btnEula.Text = "Ok";
            this.btnEula.UseVisualStyleBackColor = true;
            this.btnEula.Click += new System.EventHandler(this.btnEula_Click);

            // 
            // EULADialog
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(582, 305);
            this.Controls.Add(this.btnEula);
            this.Controls.Add(this.chkApprove);
            this.Controls.Add(this.tbEULA);
            this.MaximumSize = new System.Drawing.Size(600, 350);
            this.MinimumSize = new System.Drawing.Size(400, 350);
            this.Name = "EULADialog";
            this.Text = "VFB+2 End-User License Agreement";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>Enables "OK" as soon as the box is checked.</summary>
        private void chkApprove_CheckedChanged(object sender, System.EventArgs e)
        {
            // enable "OK" button as soon as the checkbox is checked
            btnEula.Enabled = chkApprove.Checked;
        }

        /// <summary>Marks the agreement as approved and closes the dialog window.</summary>
        private void btnEula_Click(object sender, System.EventArgs e)
        {
            // set the approval flag, so that closing handlers will allow closing
            approved = true;

            // close the dialog window
            Close();
        }

        /// <summary>Asks for confirmation before the dialog window is closed without approval.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // check if this window is being closed without approval
            if (approved == false)
            {
                // ask the user if they're sure about this?
                DialogResult result = MessageBoxExt.ShowMessage(Resources.EULAClosing, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                // check if the user wants to continue closing this window
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    // prevent the form from closing
                    e.Cancel = true;
                }
            }

            // perform base method
            base.OnClosing(e);
        }

        #endregion
    }
}
