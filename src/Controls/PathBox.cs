using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
	/// <summary>
	/// Path text box with a browse button. Browse first raises BrowseClicked: a handler that sets
	/// Handled supplies the path itself (a null Path leaves it unchanged), Cancel stops. Otherwise
	/// a file or folder dialog is shown per PathType. A path chosen in the dialog, or typed and
	/// left, is stored and then reported through PathSelected.
	/// </summary>
	public class PathBox : UserControl
	{
		MaxTextBox textBox;
		MaxButton btnBrowse;

		public event EventHandler<PathEventArgs> BrowseClicked;
		public event EventHandler<PathEventArgs> PathSelected;

		public PathSelectionType PathType { get; set; }
		// File dialog filter, e.g. "Files (*.vcs)|*.vcs".
		public string Filter { get; set; }
		// Folder dialog description.
		public string Description { get; set; }

		public string Path
		{
			get { return textBox.Text; }
			set { textBox.Text = value; textBox.Modified = false; }
		}

		public bool ReadOnly
		{
			get { return textBox.ReadOnly; }
			set { textBox.ReadOnly = value; }
		}

		public PathBox()
		{
			textBox = new MaxTextBox();
			btnBrowse = new MaxButton();
			int w = Dpi.Scale(25);
			Size = new Size(200, 20);
			textBox.Bounds = new Rectangle(0, 0, Width - w, Height);
			textBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			textBox.Leave += textBox_Leave;
			btnBrowse.Bounds = new Rectangle(Width - w, 0, w, Height);
			btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			btnBrowse.Text = "...";
			btnBrowse.Click += btnBrowse_Click;
			Controls.Add(textBox);
			Controls.Add(btnBrowse);
		}

		void textBox_Leave(object sender, EventArgs e)
		{
			if (textBox.Modified) SelectPath(textBox.Text);
		}

		void btnBrowse_Click(object sender, EventArgs e)
		{
			PathEventArgs args = new PathEventArgs(Path);
			if (BrowseClicked != null) BrowseClicked(this, args);
			if (args.Cancel) return;
			if (args.Handled)
			{
				if (args.Path != null) Path = args.Path;
				return;
			}

			string path = null;
			if (PathType == PathSelectionType.Folder)
			{
				using (FolderBrowserDialog dlg = new FolderBrowserDialog())
				{
					dlg.Description = Description ?? "";
					dlg.SelectedPath = Path;
					if (dlg.ShowDialog(this) == DialogResult.OK) path = dlg.SelectedPath;
				}
			}
			else
			{
				using (OpenFileDialog dlg = new OpenFileDialog())
				{
					dlg.Filter = Filter ?? "";
					dlg.Title = Description;
					dlg.FileName = Path;
					if (dlg.ShowDialog(this) == DialogResult.OK) path = dlg.FileName;
				}
			}
			if (path != null) SelectPath(path);
		}

		void SelectPath(string path)
		{
			Path = path;
			if (PathSelected != null) PathSelected(this, new PathEventArgs(path));
		}
	}
}
