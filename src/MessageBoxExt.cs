/*
 * Provides a custom message dialog and a window hook that reacts to the main window being enabled
 * or disabled. MessageBoxExt can only be built through its static Show methods. The constructor
 * maps the requested buttons onto two tagged buttons, picks a system icon and sizes the dialog to
 * fit the text. A click copies that button's tag into MessageResult, which callers read after
 * ShowDialog. Once active, MaxWindow mirrors WM_ENABLE into mainWindowEnabled and passes that flag
 * to the main window.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VFBPlus2.Controls;

namespace VFBPlus2
{
    class MaxWindow : OverridenWindow
    {
        internal bool mainWindowEnabled;
        internal MaxWindow() : base()
        {
            mainWindowEnabled = true;
        }

        protected override void WndProc(ref Message m)
        {
            // Until active is set, WM_ENABLE is not tracked and mainWindowEnabled keeps its
            // initial true.
            if (!active)
            {
                base.WndProc(ref m);
                return;
            }

            const int WM_ENABLE = 0xA ;
            switch (m.Msg)
            {
                case WM_ENABLE:
                    // Default handling runs first; a nonzero wParam means the window is being
                    // enabled, and that flag is forwarded to SetChildrenTopmost.
                    base.WndProc(ref m);
                    mainWindowEnabled = m.WParam != IntPtr.Zero;
                    Root.MainWindow.SetChildrenTopmost(mainWindowEnabled);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

    }

    class MessageBoxExt : FloatingWindow
    {
        private MaxButton maxButton2;
        private CheckBox chkShowAgain;
        private Label labMessage;
        private PictureBox pbIcon;
        private MaxButton maxButton1;

        public bool ShowAgain { get; private set; }
        public DialogResult MessageResult { get; private set; }

        private MessageBoxExt(string message, MessageBoxButtons buttons, MessageBoxIcon icon, bool canNotShowAgain)
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;
            
            labMessage.Text = message;
            this.Text = Resources.MessageTitle;
            // maxButton1 sits on the right (x 227) and maxButton2 to its left. MessageResult is
            // preset to the dismissive choice, so closing the window without a button returns it,
            // e.g. Cancel for OKCancel.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    maxButton1.Tag = DialogResult.OK;
                    maxButton2.Tag = null;
                    maxButton2.Visible = false;
                    this.AcceptButton = maxButton1;
                    MessageResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    maxButton1.Tag = DialogResult.Cancel;
                    maxButton2.Tag = DialogResult.OK;
                    this.AcceptButton = maxButton2;
                    this.CancelButton = maxButton1;
                    MessageResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    maxButton1.Tag = DialogResult.No;
                    maxButton2.Tag = DialogResult.Yes;
                    this.AcceptButton = maxButton2;
                    this.CancelButton = maxButton1;
                    MessageResult = DialogResult.No;
                    break;
                default:
                    // Other button sets, such as YesNoCancel, are rejected.
                    throw new NotSupportedException();
            }

            // Captions come from the enum names, e.g. DialogResult.Yes gives "Yes".
            if (maxButton1.Tag != null) maxButton1.Text = maxButton1.Tag.ToString();
            if (maxButton2.Tag != null) maxButton2.Text = maxButton2.Tag.ToString();

            switch (icon)
            {
                    
                // Information, Warning and Error share values with Asterisk, Exclamation and Hand,
                // so the Show helpers land in these cases; None hides the icon.
                case MessageBoxIcon.Asterisk:
                    pbIcon.Image = Bitmap.FromHicon(SystemIcons.Information.Handle);
                    break;
                case MessageBoxIcon.Exclamation:
                    pbIcon.Image = Bitmap.FromHicon(SystemIcons.Warning.Handle);
                    break;
                case MessageBoxIcon.Hand:
                    pbIcon.Image = Bitmap.FromHicon(SystemIcons.Error.Handle);
                    break;
                case MessageBoxIcon.Question:
                    pbIcon.Image = Bitmap.FromHicon(SystemIcons.Question.Handle);
                    break;
                default:
                    pbIcon.Visible = false;
                    break;
            }


            // The checkbox only appears for the ref showAgain overload; ShowAgain starts true and
            // stays so unless the box is ticked.
            chkShowAgain.Visible = canNotShowAgain;
            ShowAgain = true;

            // Runs after InitializeComponent so the label's current size can be subtracted out.
            AutoAdjustSize(message);

        }


        private void AutoAdjustSize(string text)
        {
            const int minWidth = 200;
            const int minHeight = 75;
            const int unit = 10;
            // The width cap is a quarter of the working area but never below 480 pixels.
            int avaMaxWidth = Math.Max(480, Screen.GetWorkingArea(this).Width / 4);
            
            int textWidth = Math.Min(TextRenderer.MeasureText(text, labMessage.Font).Width, avaMaxWidth);
            textWidth = Math.Max(textWidth, minWidth);
            // Example: a 1920-wide working area caps width at 480, so text measuring 900 wide
            // becomes 480. If it wraps to 39 high, 39 + 10 = 49 is raised to the 75 minimum.
            int textHeight = Math.Max(minHeight, TextRenderer.MeasureText(text, labMessage.Font,
                new Size(textWidth, 0), TextFormatFlags.WordBreak).Height + unit);


            // The margins outside the label are kept: at designer size these are 314 - 245 = 69
            // and 137 - 53 = 84, so the example gives a 549 by 159 client area. The label is
            // anchored on all sides and stretches with it.
            int originWidth = this.ClientSize.Width - labMessage.Width;
            int originHeight = this.ClientSize.Height - labMessage.Height;
            this.ClientSize = new Size(originWidth + textWidth, originHeight + textHeight);
        }

        /// <summary>
        /// The Error, Information and Warning helpers show a single OK button and ignore the
        /// result.
        /// </summary>
        public static void ShowError(string error)
        {
            using (MessageBoxExt box = new MessageBoxExt(error, MessageBoxButtons.OK, MessageBoxIcon.Error, false))
            {
                box.ShowDialog();
            }
        }

        public static void ShowInfo(string message)
        {
            using (MessageBoxExt box = new MessageBoxExt(message, MessageBoxButtons.OK, MessageBoxIcon.Information, false))
            {
                box.ShowDialog();
            }
        }


        public static void ShowWarning(string message)
        {
            using (MessageBoxExt box = new MessageBoxExt(message, MessageBoxButtons.OK, MessageBoxIcon.Warning, false))
            {
                box.ShowDialog();
            }
        }

        public static DialogResult ShowMessage(string message, MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.None)
        {
            using (MessageBoxExt box = new MessageBoxExt(message, buttons, icon, false))
            {
                box.ShowDialog();
                // MessageResult is read inside the using block, before the dialog is disposed.
                return box.MessageResult;
            }
        }

        public static DialogResult ShowMessage(string message, ref bool showAgain, MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.None)
        {
            using (MessageBoxExt box = new MessageBoxExt(message, buttons, icon, true))
            {
                box.ShowDialog();
                DialogResult result = box.MessageResult;
                // ShowAgain is false when the user ticked the box.
                showAgain = box.ShowAgain;
                return result;
            }
        }



        #region UI Components

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.maxButton1 = new VFBPlus2.Controls.MaxButton();
            this.maxButton2 = new VFBPlus2.Controls.MaxButton();
            this.chkShowAgain = new System.Windows.Forms.CheckBox();
            this.labMessage = new System.Windows.Forms.Label();
            this.pbIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // maxButton1
            // 
            this.maxButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.maxButton1.FlatAppearance.BorderSize = 0;
            this.maxButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.maxButton1.Location = new System.Drawing.Point(227, 102);
            this.maxButton1.Name = "maxButton1";
            this.maxButton1.Size = new System.Drawing.Size(75, 23);
            this.maxButton1.TabIndex = 0;
            this.maxButton1.Text = "maxButton1";
            this.maxButton1.UseVisualStyleBackColor = false;
            this.maxButton1.Click += new System.EventHandler(this.maxButton1_Click);
            // 
            // maxButton2
            // 
            this.maxButton2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.maxButton2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.maxButton2.FlatAppearance.BorderSize = 0;
            this.maxButton2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.maxButton2.Location = new System.Drawing.Point(146, 102);
            this.maxButton2.Name = "maxButton2";
            this.maxButton2.Size = new System.Drawing.Size(75, 23);
            this.maxButton2.TabIndex = 1;
            this.maxButton2.Text = "maxButton2";
            this.maxButton2.UseVisualStyleBackColor = false;
            this.maxButton2.Click += new System.EventHandler(this.maxButton2_Click);
            // 
            // chkShowAgain
            // 
            this.chkShowAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkShowAgain.AutoSize = true;
            this.chkShowAgain.Location = new System.Drawing.Point(12, 106);
            this.chkShowAgain.Name = "chkShowAgain";
            this.chkShowAgain.Size = new System.Drawing.Size(108, 17);
            this.chkShowAgain.TabIndex = 2;
            this.chkShowAgain.Text = "Don\'t show again";
            this.chkShowAgain.UseVisualStyleBackColor = true;
            this.chkShowAgain.CheckedChanged += new System.EventHandler(this.chkShowAgain_CheckedChanged);
            // 
            // labMessage
            // 
            this.labMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labMessage.Location = new System.Drawing.Point(57, 30);
            this.labMessage.Name = "labMessage";
            this.labMessage.Size = new System.Drawing.Size(245, 53);
            this.labMessage.TabIndex = 3;
            this.labMessage.Text = "label1";
            // 
            // pbIcon
            // 
            this.pbIcon.Location = new System.Drawing.Point(19, 30);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new System.Drawing.Size(32, 32);
            this.pbIcon.TabIndex = 4;
            this.pbIcon.TabStop = false;
            // 
            // MessageBoxExt
            // 
            this.ClientSize = new System.Drawing.Size(314, 137);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.labMessage);
            this.Controls.Add(this.chkShowAgain);
            this.Controls.Add(this.maxButton2);
            this.Controls.Add(this.maxButton1);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(330, 175);
            this.Name = "MessageBoxExt";
            ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void maxButton2_Click(object sender, EventArgs e)
        {
            // The tag decides the result, not the form's DialogResult; in the OK layout maxButton2
            // is hidden and has a null tag.
            MessageResult = (DialogResult)maxButton2.Tag;
            this.Close();
        }

        private void maxButton1_Click(object sender, EventArgs e)
        {
            MessageResult = (DialogResult)maxButton1.Tag;
            Close();
        }

        private void chkShowAgain_CheckedChanged(object sender, EventArgs e)
        {
            // The value is inverted: a ticked box means do not show again.
            ShowAgain = !chkShowAgain.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // The bitmap from FromHicon belongs to this form; it is hidden by now, so the image
            // itself is checked.
            if (disposing)
            {
                if (pbIcon.Image != null)
                    pbIcon.Image.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
