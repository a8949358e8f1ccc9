/*
 * Edits an external application's fields: ShowApp copies an app into the controls, UpdateEnabled
 * switches between the command line fields and the script fields, and btnOk_Click validates the
 * input and builds a new app before closing with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	/// <summary>
	/// Dialog that adds or edits an external application. It edits a copy: NewApp is a new object
	/// after OK and null after Cancel, so the app passed in is never changed.
	/// </summary>
	internal class NewExternalApp : FloatingWindow
	{
		private ExternalApplication newApp;

		private Label labName, labType, labPath, labArguments, labFunction, labExtension;
		private MaxTextBox tbName;
		private MaxComboBox cmbType;
		private PathBox pathApp;
		private MaxTextBox tbArguments;
		private MaxTextBox tbFunction;
		private CheckBox chkAllElements;
		private MaxComboBox cmbExtension;
		private CheckBox chkCustomIcon;
		private PathBox pathIcon;
		private MaxButton btnOk;
		private MaxButton btnCancel;

		public ExternalApplication NewApp
		{
			// A value given to the setter is not returned while the dialog is open; only after OK,
			// and then it is the app built from the controls.
			get { return DialogResult == DialogResult.OK ? newApp : null; }
			set
			{
				newApp = value;
				if (value != null)
					ShowApp(value);
			}
		}

		public NewExternalApp()
		{
			StartPosition = FormStartPosition.CenterParent;
			InitializeComponent();
			// Fills the controls from a default app, so they start with values before NewApp is
			// set.
			ShowApp(new ExternalApplication());
			InitColors();
		}

		private void ShowApp(ExternalApplication app)
		{
			tbName.Text = app.Name;
			cmbType.SelectedIndex = (int)app.AppType;
			pathApp.Path = app.Path;
			tbArguments.Text = app.Arguments;
			tbFunction.Text = app.FunctionName;
			chkAllElements.Checked = app.ExportAllElements;
			cmbExtension.Text = app.Extension;
			chkCustomIcon.Checked = app.UseCustomIcon;
			pathIcon.Path = app.CustomIconFile;
			// Called directly, since the handlers only fire when a value actually changes.
			UpdateEnabled(null, EventArgs.Empty);
		}

		private void UpdateEnabled(object sender, EventArgs e)
		{
			bool commandline = cmbType.SelectedIndex == (int)ExternalAppType.Commandline;
			pathApp.Enabled = tbArguments.Enabled = commandline;
			tbFunction.Enabled = chkAllElements.Enabled = !commandline;
			pathIcon.Enabled = chkCustomIcon.Checked;
		}

		/// <summary>
		/// Every app needs a name and an image format; a command line app needs its program, a
		/// script app its function.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			bool commandline = cmbType.SelectedIndex == (int)ExternalAppType.Commandline;
			// Spaces and leading dots are dropped: " .png" and "..png" both become "png".
			string extension = cmbExtension.Text.Trim().TrimStart('.');
			string error =
				tbName.Text.Trim().Length == 0 ? "Please enter a name." :
				extension.Length == 0 ? "Please choose the image format." :
				commandline && string.IsNullOrEmpty(pathApp.Path) ? "Please choose the program to run." :
				!commandline && tbFunction.Text.Trim().Length == 0 ? "Please enter the function name." : null;
			// DialogResult stays unset here, so the dialog remains open for a correction.
			if (error != null)
			{
				MessageBoxExt.ShowError(error);
				return;
			}

			// Null paths are stored as empty strings; name and function are trimmed, while
			// arguments are kept exactly as typed.
			newApp = new ExternalApplication
			{
				Name = tbName.Text.Trim(),
				AppType = (ExternalAppType)cmbType.SelectedIndex,
				Path = pathApp.Path ?? string.Empty,
				Arguments = tbArguments.Text,
				FunctionName = tbFunction.Text.Trim(),
				ExportAllElements = chkAllElements.Checked,
				Extension = extension,
				UseCustomIcon = chkCustomIcon.Checked,
				CustomIconFile = pathIcon.Path ?? string.Empty
			};
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Rows sit 28 units apart from 12 before scaling, so the icon row (index 7) is at 208; the
		/// all-elements row has no label and sits under the function field.
		/// </summary>
		private void InitializeComponent()
		{
			labName = new Label { Text = "Name" };
			labType = new Label { Text = "Type" };
			labPath = new Label { Text = "Program" };
			labArguments = new Label { Text = "Arguments" };
			labFunction = new Label { Text = "Function" };
			labExtension = new Label { Text = "Image format" };
			tbName = new MaxTextBox();
			cmbType = new MaxComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			// Items follow ExternalAppType.
			cmbType.Items.AddRange(new object[] { "Command line", "Script function" });
			pathApp = new PathBox { PathType = PathSelectionType.File, Filter = "Programs (*.exe)|*.exe|All files (*.*)|*.*" };
			tbArguments = new MaxTextBox();
			tbFunction = new MaxTextBox();
			chkAllElements = new CheckBox { Text = "Pass all render elements", AutoSize = true };
			cmbExtension = new MaxComboBox { DropDownStyle = ComboBoxStyle.DropDown };
			cmbExtension.Items.AddRange(new object[] { "png", "jpg", "tif", "bmp", "tga", "exr", "hdr", "psd" });
			chkCustomIcon = new CheckBox { Text = "Icon" };
			pathIcon = new PathBox { PathType = PathSelectionType.File, Filter = "Icons (*.exe;*.ico;*.png;*.bmp)|*.exe;*.ico;*.png;*.bmp|All files (*.*)|*.*" };
			btnOk = new MaxButton { Text = "Ok" };
			btnCancel = new MaxButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
			this.SuspendLayout();

			// One row per field: label on the left, editor on the right.
			Control[] labels = { labName, labType, labPath, labArguments, labFunction, null, labExtension, chkCustomIcon };
			Control[] editors = { tbName, cmbType, pathApp, tbArguments, tbFunction, chkAllElements, cmbExtension, pathIcon };
			for (int i = 0; i < editors.Length; i++)
			{
				int y = Dpi.Scale(12 + i * 28);
				if (labels[i] != null)
				{
					labels[i].Bounds = new Rectangle(Dpi.Scale(10), y + Dpi.Scale(3), Dpi.Scale(85), Dpi.Scale(20));
					Controls.Add(labels[i]);
				}
				editors[i].Location = new Point(Dpi.Scale(100), y);
				if (!(editors[i] is CheckBox))
					editors[i].Size = Dpi.Scale(new Size(270, 20));
				editors[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				editors[i].TabIndex = i;
				Controls.Add(editors[i]);
			}
			cmbExtension.Size = Dpi.Scale(new Size(80, 20));
			cmbExtension.Anchor = AnchorStyles.Top | AnchorStyles.Left;

			btnOk.Bounds = Dpi.Scale(new Rectangle(200, 250, 80, 26));
			btnCancel.Bounds = Dpi.Scale(new Rectangle(290, 250, 80, 26));
			btnOk.Anchor = btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnOk.TabIndex = editors.Length;
			btnCancel.TabIndex = editors.Length + 1;
			btnOk.Click += btnOk_Click;
			cmbType.SelectedIndexChanged += UpdateEnabled;
			chkCustomIcon.CheckedChanged += UpdateEnabled;
			Controls.AddRange(new Control[] { btnOk, btnCancel });

			this.AcceptButton = btnOk;
			this.CancelButton = btnCancel;
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = Dpi.Scale(new Size(382, 286));
			this.MinimumSize = Dpi.Scale(new Size(340, 320));
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.Name = "NewExternalApp";
			this.Text = "External Application";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
