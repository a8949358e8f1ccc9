/*
 * Modal prompt for a script expression; OK and Cancel set DialogResult and are the Enter and
 * Escape buttons.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Stamper
{
	// Asks for a text layer's script expression; after ShowDialog tb holds it, or "" when cancelled.
	internal class MAXScriptExpressionForm : FloatingWindow
	{
		internal TextBox tb;
		private Label labExpression;
		private MaxButton btnOk;
		private MaxButton btnCancel;

		public MAXScriptExpressionForm()
		{
			StartPosition = FormStartPosition.CenterScreen;
			InitializeComponent();
			InitColors();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Checked on closing, so the title-bar close also leaves tb empty.
			if (DialogResult != DialogResult.OK)
				tb.Text = string.Empty;
			base.OnClosing(e);
		}

		private void InitializeComponent()
		{
			labExpression = new Label { Text = "Script expression:", AutoSize = true, Location = Dpi.Scale(new Point(9, 9)) };
			tb = new MaxTextBox
			{
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				Bounds = Dpi.Scale(new Rectangle(12, 30, 360, 20)),
				TabIndex = 0
			};
			btnOk = new MaxButton
			{
				Text = "Ok",
				DialogResult = DialogResult.OK,
				Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
				Bounds = Dpi.Scale(new Rectangle(206, 62, 80, 26)),
				TabIndex = 1
			};
			btnCancel = new MaxButton
			{
				Text = "Cancel",
				DialogResult = DialogResult.Cancel,
				Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
				Bounds = Dpi.Scale(new Rectangle(292, 62, 80, 26)),
				TabIndex = 2
			};
			this.SuspendLayout();
			this.Controls.AddRange(new Control[] { labExpression, tb, btnOk, btnCancel });
			this.AcceptButton = btnOk;
			this.CancelButton = btnCancel;
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = Dpi.Scale(new Size(384, 98));
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "MAXScriptExpressionForm";
			this.Text = "Insert Script Expression";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
