/*
 * Collects a list of image files (a numbered frame sequence, an .ifl listing, or the images in one
 * folder), an output naming rule and optional color correction and stamp settings, then passes
 * each file to Root.History.AddCCBatchImage. Each browse rebuilds sequenceFiles, which
 * UpdateBtnOkEnabled, ValidateSettings and btnOk_Click all read. On OK, ValidateSettings first
 * loads any chosen CC or stamp file and asks about overwriting, and only then does the loop run.
 * The chosen stamp is put into Root.VFB.StampingInfo for the loop and put back afterwards, and the
 * history A index is restored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.Controls;
using VFBPlus2.ColorCorrection;

namespace VFBPlus2
{
	public class BatchApplyCC : FloatingWindow
	{
		/// <summary>
		/// Input files for the batch, replaced by each successful browse; it stays null until the
		/// first one, which keeps OK disabled.
		/// </summary>
		private List<string> sequenceFiles;
		/// <summary>
		/// File name with its trailing digits removed, e.g. "shot_" for "shot_0042".
		/// </summary>
		private string sequencePattern;
		/// <summary>
		/// Lowest and highest frame strings after sorting; used only to build the displayed range.
		/// </summary>
		private string firstFrame;
		private string lastFrame;
		/// <summary>
		/// Set by ValidateSettings from pathCC and reset to null when loading fails.
		/// </summary>
		private ColorInfo ccInfo;
		private Stamper.StampingInfo stampInfo;

		#region Controls

		private IContainer components;
		private PathBox pathSource;
		private Button btnOk;
		private Button btnCancel;
		private Label labSelectInputSeq;
		private MaxRadioButton radCCCurrent;
		private MaxRadioButton radCCFromFile;
		private ProgressBar progBar;
		private CheckBox chkApplyStamp;
		private MaxRadioButton radStampCurrent;
		private MaxRadioButton radStampFromFile;
		private GroupBox groupBox1;
		/// <summary>
		/// Index 0 is a frame sequence and 1 is all images in a folder; the switches in the
		/// handlers below use these indexes.
		/// </summary>
		private MaxComboBox cmbSourceType;
		private GroupBox groupBox2;
		private Label labExample;
		private TextBox tbPreSuf;
		private MaxComboBox cmbPreSuf;
		private MaxComboBox cmbDestType;
		private Label labSelectOutputFolder;
		private CheckBox chkApplyCC;
		private GroupBox groupBox3;
		private GroupBox groupBox4;
		private PathBox pathDest;
		private PathBox pathCC;
		private PathBox pathStamp;
		private Label labSource;
		private Label label1;

		#endregion Controls

		public BatchApplyCC()
		{
			InitializeComponent();
			// Setting each index fires its SelectedIndexChanged handler, so the labels, the
			// example text and the OK state start out consistent.
			cmbSourceType.SelectedIndex = 0;
			cmbDestType.SelectedIndex = 0;
			cmbPreSuf.SelectedIndex = 0;
			pathCC.PathType = PathSelectionType.File;
			pathCC.Filter = Resources.BatchApplyCCFilter;
			pathStamp.PathType = PathSelectionType.File;
			pathStamp.Filter = Resources.StamperFilter;
		}

		/// <summary>
		/// Reads each line as a path, resolving relative entries against the listing's folder and
		/// dropping entries with no existing file, so the count can be lower than the line count.
		/// </summary>
		private string ParseIfl(string filename)
		{
			var folder = Path.GetDirectoryName(filename);
			var listing = File.ReadAllLines(filename);
			sequenceFiles = new List<string>();
			foreach (var entry in listing)
			{
				var file = entry;
				if (!Path.IsPathRooted(entry))
					file = Path.Combine(folder, entry);
				if (File.Exists(file))
					sequenceFiles.Add(file);
			}
			return $"{filename} ({sequenceFiles.Count} files)";
		}

		private string DeriveSequencePattern(string filename)
		{
			var folder = Path.GetDirectoryName(filename);
			var ext = Path.GetExtension(filename);
			if (string.Equals(ext, ".ifl", StringComparison.OrdinalIgnoreCase))
				return ParseIfl(filename);

			var name = Path.GetFileNameWithoutExtension(filename);
			// Stripping digits from the end finds the frame number: "shot_0042" gives "shot_",
			// while a name like "plate" is left unchanged.
			sequencePattern = name.TrimEnd(
				'0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
			if (sequencePattern == name)
			{	// Could not find a sequence pattern
				// use the selected file the only file in the list
				sequenceFiles = new List<string> {filename};
				return filename;
			}

			// Find and parse all files and frames that match the pattern
			var files = Directory.GetFiles(folder, $"{sequencePattern}*{ext}");
			sequenceFiles = new List<string>();
			var frames = new List<string>();
			foreach (var file in files)
			{
				var frame = Path.GetFileNameWithoutExtension(file).Substring(sequencePattern.Length);
				int n;
				// Files that match the pattern but have a non-numeric tail, such as "shot_final",
				// are skipped.
				if (!int.TryParse(frame, out n)) continue;
				sequenceFiles.Add(file);
				frames.Add(frame);
			}
			// Ordinal string sort, which matches numeric order when frames share one padded width;
			// for frames 0001 to 0100 the result reads "shot_0001-0100.exr".
			frames.Sort();
			firstFrame = frames[0];
			lastFrame = frames[frames.Count - 1];
			return $"{folder}\\{sequencePattern}{firstFrame}-{lastFrame}{ext}";
		}

		private string BrowseSequence()
		{
			int width = 0;
			int height = 0;
			// The width and height filled in here are not used by this dialog.
			var filename = Helpers.GetImageOpenFilename(ref width, ref height);
			if (string.IsNullOrEmpty(filename))
				return null;

			return DeriveSequencePattern(filename);
		}

		/// <summary>
		/// For "shot_0042.exr" and the text "_cc", prefix mode gives "_ccshot_0042.exr" and suffix
		/// mode gives "shot__cc0042.exr", because the suffix goes in before the trailing frame
		/// digits.
		/// </summary>
		private string GetOutputFile(string inputFile)
		{
			var inputDir = Path.GetDirectoryName(inputFile);
			// Split off frame numbers so prefix and suffix can be
			// places in the middle of the name.
			var name = Path.GetFileNameWithoutExtension(inputFile);
			var namePart = name.TrimEnd(
				'0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
			var numberPart = name.Substring(namePart.Length);
			var ext = Path.GetExtension(inputFile);
			string newFileName = null;
			if (cmbPreSuf.SelectedIndex == 0)
				newFileName = tbPreSuf.Text + name + ext;
			else
				newFileName = namePart + tbPreSuf.Text + numberPart + ext;

			// Index 0 writes to the chosen folder and index 1 writes next to each input file.
			if (cmbDestType.SelectedIndex == 0)
				return Path.Combine(pathDest.Path, newFileName);
			else
				return Path.Combine(inputDir, newFileName);
		}

		private bool IsLegitExtension(string filename)
		{
			var ext = Path.GetExtension(filename).ToLower();
			// Rejects an empty extension and one- or two-letter extensions before the list lookup.
			if (ext.Length < 4 || ext[0] != '.')
				return false;
			const string legitExts =
				".jpg.jpeg.tif.tga.png.exr.hdr.bmp.pic.gif.cin.cws.psd.rgb.sgi.rla.rpf.yuv.dds";
			// The lookup is a substring search of the lowercase extension in the concatenated
			// list.
			return legitExts.Contains(ext);
		}

		private string BrowseFolder()
		{
			string folder = null;
			using (var fbd = new FolderBrowserDialog())
			{
				if (fbd.ShowDialog(this) == DialogResult.OK)
					folder = fbd.SelectedPath;
			}
			if (folder == null)
				return null;
			sequenceFiles = new List<string>();
			// Only the folder's top level is scanned; subfolders are not searched.
			var allFiles = Directory.GetFiles(folder);
			foreach (var file in allFiles)
				if (IsLegitExtension(file)) sequenceFiles.Add(file);
			return folder;
		}

		private bool CCorStampValid()
		{
			return (chkApplyCC.Checked && (radCCCurrent.Checked || (ccInfo != null))) ||
				(chkApplyStamp.Checked && (radStampCurrent.Checked || (stampInfo != null)));
		}

		private void UpdateBtnOkEnabled()
		{
			// Only the file list and the destination decide this; the CC and stamp choices are
			// checked later, in ValidateSettings.
			btnOk.Enabled =
				(sequenceFiles != null) && (sequenceFiles.Count > 0) &&
				((cmbDestType.SelectedIndex == 1) || Directory.Exists(pathDest.Path));
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			if (!ValidateSettings()) return;

			Cursor.Current = Cursors.WaitCursor;
			// The batch adds history entries, so the current A index is kept and restored
			// afterwards.
			var origIndex = Root.History.IndexA;
			// When a box is unchecked, a newly constructed settings object is passed instead of
			// the current or loaded one.
			var ccToApply = chkApplyCC.Checked ?
				(radCCFromFile.Checked ? ccInfo : ColorInfo.Global) : new ColorInfo();
			var stampToApply = chkApplyStamp.Checked ?
				(radStampFromFile.Checked ? stampInfo : Stamper.StampingInfo.Global)
				: new Stamper.StampingInfo();
			var curStamp = Root.VFB.StampingInfo;
			// The window's own stamp settings are swapped out for the loop and restored after it.
			Root.VFB.StampingInfo = stampToApply;
			progBar.Value = 0;
			for (int i = 0; i < sequenceFiles.Count; i++)
			{
				var inFile = sequenceFiles[i];
				var outFile = GetOutputFile(inFile);
				Root.History.AddCCBatchImage(inFile, outFile, ccToApply);
				// Percent done after each file: with 4 files, the first one sets 25.
				progBar.Value =
					(int) ((float) (i + 1)/(float) sequenceFiles.Count*100.0f);
			}
			Root.VFB.StampingInfo = curStamp;
			try
			{
				// A failure to restore is only logged, and the window still closes.
				Root.History.SetA(origIndex);
			}
			catch (Exception ex)
			{
				Logger.Log("Failed on SetA: {0}", ex);
			}
			Cursor.Current = Cursors.Arrow;
			Close();
		}

		private bool ValidateSettings()
		{
			// Load color correction file if checked
			if (chkApplyCC.Checked && radCCFromFile.Checked)
			{
				if (string.IsNullOrEmpty(pathCC.Path))
				{
					MessageBoxExt.ShowError(Resources.BatchApplyNoCCSelected);
					return false;
				}
				// Reloaded on every OK press, so edits to the file since the last press are picked
				// up.
				ccInfo = new ColorInfo();
				try
				{
					ccInfo.LoadFromFile(pathCC.Path);
				}
				catch (Exception ex)
				{
					Logger.Log(ex);
					MessageBoxExt.ShowError(Resources.BatchApplyInvalidCCFile);
					ccInfo = null;
					return false;
				}
			}
			// Load stamp file if checked
			if (chkApplyStamp.Checked && radStampFromFile.Checked)
			{
				if (string.IsNullOrEmpty(pathStamp.Path))
				{
					MessageBoxExt.ShowError(Resources.BatchApplyNoStampSelected);
					return false;
				}
				stampInfo = new Stamper.StampingInfo();
				try
				{
					stampInfo.LoadFromFile(pathStamp.Path, false);
					// An old-format file carries no Active flag; the stamp chosen here is applied.
					stampInfo.Active = true;
				}
				catch (Exception ex)
				{
					Logger.Log(ex);
					MessageBoxExt.ShowError(Resources.BatchApplyInvalidStamperFile);
					stampInfo = null;
					return false;
				}
			}
			// Find out if destination files exist
			foreach (var srcFile in sequenceFiles)
			{
				var destFile = GetOutputFile(srcFile);
				if (File.Exists(destFile))
				{
					// Asks once, at the first existing output; choosing OK allows every later
					// overwrite without asking again.
					var result = MessageBoxExt.ShowMessage(
						Resources.BatchApplyOverwriteWarning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
					if (result == DialogResult.Cancel)
						return false;
					break;
				}
			}
			return true;
		}

		private void cmbSourceType_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (cmbSourceType.SelectedIndex)
			{
				case 0:	// Frame sequence
					labSelectInputSeq.Text = "Select input sequence:";
					break;
				case 1:	// All images in folder
					labSelectInputSeq.Text = "Select input folder:";
					break;
			}
			UpdateBtnOkEnabled();
		}

		private void cmbDestType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Outputs that go beside the inputs need no folder, so the picker is hidden.
			bool hideFolder = (cmbDestType.SelectedIndex == 1);
			labSelectOutputFolder.Visible = pathDest.Visible = !hideFolder;
			UpdateBtnOkEnabled();
		}

		private void chkApplyCC_CheckedChanged(object sender, EventArgs e)
		{
			radCCCurrent.Enabled = radCCFromFile.Enabled = chkApplyCC.Checked;
			pathCC.Enabled = chkApplyCC.Checked && radCCFromFile.Checked;
			UpdateBtnOkEnabled();
		}

		private void chkApplyStamp_CheckedChanged(object sender, EventArgs e)
		{
			radStampCurrent.Enabled = radStampFromFile.Enabled = chkApplyStamp.Checked;
			pathStamp.Enabled = chkApplyStamp.Checked && radStampFromFile.Checked;
			UpdateBtnOkEnabled();
		}

		private void radStampFromFile_CheckedChanged(object sender, EventArgs e)
		{
			// This and the checkbox handler both set the path box, which is enabled only when the
			// radio and the checkbox are both on.
			pathStamp.Enabled = radStampFromFile.Checked;
			UpdateBtnOkEnabled();
		}

		private void radCCFromFile_CheckedChanged(object sender, EventArgs e)
		{
			pathCC.Enabled = radCCFromFile.Checked;
			UpdateBtnOkEnabled();
		}

		/// <summary>
		/// Updates only the preview label; the actual names come from GetOutputFile.
		/// </summary>
		private void tbPreSuf_TextChanged(object sender, EventArgs e)
		{
			if (cmbPreSuf.SelectedIndex == 0)
				labExample.Text = $"Example: {tbPreSuf.Text}Filename_0001.ext";
			else
				labExample.Text = $"Example: Filename{tbPreSuf.Text}_0001.ext";
		}

		private void cmbPreSuf_SelectedIndexChanged(object sender, EventArgs e)
		{
			tbPreSuf_TextChanged(sender, e);
		}

		private void pathDest_PathSelected(object sender, PathEventArgs e)
		{
			UpdateBtnOkEnabled();
		}

		private void pathSource_BrowseClicked(object sender, PathEventArgs e)
		{
			switch (cmbSourceType.SelectedIndex)
			{
				case 0:	// Frame sequence
					e.Path = BrowseSequence();
					break;
				case 1:	// All images in folder
					e.Path = BrowseFolder();
					break;
			}
			// A null path means the dialog was cancelled, and sequenceFiles then keeps the list
			// from the previous browse.
			if (e.Path != null)
			{
				MessageBoxExt.ShowMessage($"{sequenceFiles.Count} files found.",
					MessageBoxButtons.OK, sequenceFiles.Count == 0
					? MessageBoxIcon.Error : MessageBoxIcon.Information);
			}
			e.Handled = true;
			UpdateBtnOkEnabled();
		}

		#region Window Controls Code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Every position and size goes through Dpi.Scale, and AutoScaleMode is None, so scaling is
		/// not applied twice; OK, the radios and the CC and stamp paths start disabled until the
		/// handlers enable them.
		/// </summary>
		private void InitializeComponent()
		{
			this.pathSource = new VFBPlus2.Controls.PathBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.labSelectInputSeq = new System.Windows.Forms.Label();
			this.radCCCurrent = new VFBPlus2.Controls.MaxRadioButton();
			this.radCCFromFile = new VFBPlus2.Controls.MaxRadioButton();
			this.progBar = new System.Windows.Forms.ProgressBar();
			this.chkApplyStamp = new System.Windows.Forms.CheckBox();
			this.radStampCurrent = new VFBPlus2.Controls.MaxRadioButton();
			this.radStampFromFile = new VFBPlus2.Controls.MaxRadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.labSource = new System.Windows.Forms.Label();
			this.cmbSourceType = new VFBPlus2.Controls.MaxComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pathDest = new VFBPlus2.Controls.PathBox();
			this.labExample = new System.Windows.Forms.Label();
			this.tbPreSuf = new System.Windows.Forms.TextBox();
			this.cmbPreSuf = new VFBPlus2.Controls.MaxComboBox();
			this.labSelectOutputFolder = new System.Windows.Forms.Label();
			this.cmbDestType = new VFBPlus2.Controls.MaxComboBox();
			this.chkApplyCC = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.pathCC = new VFBPlus2.Controls.PathBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.pathStamp = new VFBPlus2.Controls.PathBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// pathSource
			// 
			this.pathSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pathSource.Description = null;
			this.pathSource.Filter = null;
			this.pathSource.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(12, 48));
			this.pathSource.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.pathSource.MaximumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(2000, 20));
			this.pathSource.MinimumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(40, 20));
			this.pathSource.Name = "pathSource";
			this.pathSource.Path = "";
			this.pathSource.PathType = VFBPlus2.Controls.PathSelectionType.File;
			this.pathSource.ReadOnly = true;
			this.pathSource.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(432, 20));
			this.pathSource.TabIndex = 0;
			this.pathSource.BrowseClicked += new System.EventHandler<VFBPlus2.Controls.PathEventArgs>(this.pathSource_BrowseClicked);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.Enabled = false;
			this.btnOk.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(277, 502));
			this.btnOk.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(93, 31));
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "Ok";
			this.btnOk.UseVisualStyleBackColor = false;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(378, 502));
			this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(93, 31));
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// labSelectInputSeq
			// 
			this.labSelectInputSeq.AutoSize = true;
			this.labSelectInputSeq.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(11, 26));
			this.labSelectInputSeq.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labSelectInputSeq.Name = "labSelectInputSeq";
			this.labSelectInputSeq.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(119, 13));
			this.labSelectInputSeq.TabIndex = 4;
			this.labSelectInputSeq.Text = "Select Input Sequence:";
			// 
			// radCCCurrent
			// 
			this.radCCCurrent.AutoSize = true;
			this.radCCCurrent.Checked = true;
			this.radCCCurrent.Enabled = false;
			this.radCCCurrent.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(11, 25));
			this.radCCCurrent.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.radCCCurrent.Name = "radCCCurrent";
			this.radCCCurrent.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(174, 17));
			this.radCCCurrent.TabIndex = 13;
			this.radCCCurrent.TabStop = true;
			this.radCCCurrent.Text = "Current color correction settings";
			this.radCCCurrent.UseVisualStyleBackColor = true;
			// 
			// radCCFromFile
			// 
			this.radCCFromFile.AutoSize = true;
			this.radCCFromFile.Enabled = false;
			this.radCCFromFile.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(11, 50));
			this.radCCFromFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.radCCFromFile.Name = "radCCFromFile";
			this.radCCFromFile.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(67, 17));
			this.radCCFromFile.TabIndex = 14;
			this.radCCFromFile.Text = "From file:";
			this.radCCFromFile.UseVisualStyleBackColor = true;
			this.radCCFromFile.CheckedChanged += new System.EventHandler(this.radCCFromFile_CheckedChanged);
			// 
			// progBar
			// 
			this.progBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progBar.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(17, 463));
			this.progBar.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.progBar.Name = "progBar";
			this.progBar.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(454, 31));
			this.progBar.TabIndex = 18;
			// 
			// chkApplyStamp
			// 
			this.chkApplyStamp.AutoSize = true;
			this.chkApplyStamp.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(11, 0));
			this.chkApplyStamp.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.chkApplyStamp.Name = "chkApplyStamp";
			this.chkApplyStamp.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(99, 17));
			this.chkApplyStamp.TabIndex = 19;
			this.chkApplyStamp.Text = "Apply Stamping";
			this.chkApplyStamp.UseVisualStyleBackColor = true;
			this.chkApplyStamp.CheckedChanged += new System.EventHandler(this.chkApplyStamp_CheckedChanged);
			// 
			// radStampCurrent
			// 
			this.radStampCurrent.AutoSize = true;
			this.radStampCurrent.Checked = true;
			this.radStampCurrent.Enabled = false;
			this.radStampCurrent.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(12, 25));
			this.radStampCurrent.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.radStampCurrent.Name = "radStampCurrent";
			this.radStampCurrent.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(140, 17));
			this.radStampCurrent.TabIndex = 20;
			this.radStampCurrent.TabStop = true;
			this.radStampCurrent.Text = "Current Stamper settings";
			this.radStampCurrent.UseVisualStyleBackColor = true;
			// 
			// radStampFromFile
			// 
			this.radStampFromFile.AutoSize = true;
			this.radStampFromFile.Enabled = false;
			this.radStampFromFile.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(12, 50));
			this.radStampFromFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.radStampFromFile.Name = "radStampFromFile";
			this.radStampFromFile.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(67, 17));
			this.radStampFromFile.TabIndex = 21;
			this.radStampFromFile.Text = "From file:";
			this.radStampFromFile.UseVisualStyleBackColor = true;
			this.radStampFromFile.CheckedChanged += new System.EventHandler(this.radStampFromFile_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.labSource);
			this.groupBox1.Controls.Add(this.labSelectInputSeq);
			this.groupBox1.Controls.Add(this.pathSource);
			this.groupBox1.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(16, 14));
			this.groupBox1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox1.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(452, 92));
			this.groupBox1.TabIndex = 24;
			this.groupBox1.TabStop = false;
			// 
			// labSource
			// 
			this.labSource.AutoSize = true;
			this.labSource.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(9, 0));
			this.labSource.Name = "labSource";
			this.labSource.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(44, 13));
			this.labSource.TabIndex = 30;
			this.labSource.Text = "Source:";
			// 
			// cmbSourceType
			// 
			this.cmbSourceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSourceType.FormattingEnabled = true;
			this.cmbSourceType.Items.AddRange(new object[] {
            "Frame sequence",
            "All images in folder"});
			this.cmbSourceType.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(92, 10));
			this.cmbSourceType.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.cmbSourceType.Name = "cmbSourceType";
			this.cmbSourceType.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(204, 21));
			this.cmbSourceType.TabIndex = 25;
			this.cmbSourceType.SelectedIndexChanged += new System.EventHandler(this.cmbSourceType_SelectedIndexChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.pathDest);
			this.groupBox2.Controls.Add(this.labExample);
			this.groupBox2.Controls.Add(this.tbPreSuf);
			this.groupBox2.Controls.Add(this.cmbPreSuf);
			this.groupBox2.Controls.Add(this.labSelectOutputFolder);
			this.groupBox2.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(17, 113));
			this.groupBox2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox2.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(452, 140));
			this.groupBox2.TabIndex = 26;
			this.groupBox2.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(8, -2));
			this.label1.Name = "label1";
			this.label1.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(63, 13));
			this.label1.TabIndex = 31;
			this.label1.Text = "Destination:";
			// 
			// pathDest
			// 
			this.pathDest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pathDest.Description = null;
			this.pathDest.Filter = null;
			this.pathDest.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(8, 46));
			this.pathDest.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.pathDest.MaximumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(2000, 20));
			this.pathDest.MinimumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(40, 20));
			this.pathDest.Name = "pathDest";
			this.pathDest.Path = "";
			this.pathDest.PathType = VFBPlus2.Controls.PathSelectionType.Folder;
			this.pathDest.ReadOnly = false;
			this.pathDest.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(432, 20));
			this.pathDest.TabIndex = 5;
			this.pathDest.PathSelected += new System.EventHandler<VFBPlus2.Controls.PathEventArgs>(this.pathDest_PathSelected);
			// 
			// labExample
			// 
			this.labExample.AutoSize = true;
			this.labExample.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(6, 113));
			this.labExample.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labExample.Name = "labExample";
			this.labExample.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(112, 13));
			this.labExample.TabIndex = 28;
			this.labExample.Text = "Example: Filename.ext";
			// 
			// tbPreSuf
			// 
			this.tbPreSuf.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tbPreSuf.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(178, 81));
			this.tbPreSuf.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.tbPreSuf.Name = "tbPreSuf";
			this.tbPreSuf.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(264, 20));
			this.tbPreSuf.TabIndex = 27;
			this.tbPreSuf.TextChanged += new System.EventHandler(this.tbPreSuf_TextChanged);
			// 
			// cmbPreSuf
			// 
			this.cmbPreSuf.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbPreSuf.FormattingEnabled = true;
			this.cmbPreSuf.Items.AddRange(new object[] {
            "Add Prefix",
            "Add Suffix"});
			this.cmbPreSuf.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(8, 80));
			this.cmbPreSuf.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.cmbPreSuf.Name = "cmbPreSuf";
			this.cmbPreSuf.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(160, 21));
			this.cmbPreSuf.TabIndex = 26;
			this.cmbPreSuf.SelectedIndexChanged += new System.EventHandler(this.cmbPreSuf_SelectedIndexChanged);
			// 
			// labSelectOutputFolder
			// 
			this.labSelectOutputFolder.AutoSize = true;
			this.labSelectOutputFolder.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(11, 26));
			this.labSelectOutputFolder.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labSelectOutputFolder.Name = "labSelectOutputFolder";
			this.labSelectOutputFolder.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(107, 13));
			this.labSelectOutputFolder.TabIndex = 4;
			this.labSelectOutputFolder.Text = "Select Output Folder:";
			// 
			// cmbDestType
			// 
			this.cmbDestType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDestType.FormattingEnabled = true;
			this.cmbDestType.Items.AddRange(new object[] {
            "Specify Folder",
            "Same as Input Folder"});
			this.cmbDestType.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(117, 108));
			this.cmbDestType.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.cmbDestType.Name = "cmbDestType";
			this.cmbDestType.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(180, 21));
			this.cmbDestType.TabIndex = 25;
			this.cmbDestType.SelectedIndexChanged += new System.EventHandler(this.cmbDestType_SelectedIndexChanged);
			// 
			// chkApplyCC
			// 
			this.chkApplyCC.AutoSize = true;
			this.chkApplyCC.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(9, 0));
			this.chkApplyCC.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.chkApplyCC.Name = "chkApplyCC";
			this.chkApplyCC.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(130, 17));
			this.chkApplyCC.TabIndex = 27;
			this.chkApplyCC.Text = "Apply Color Correction";
			this.chkApplyCC.UseVisualStyleBackColor = true;
			this.chkApplyCC.CheckedChanged += new System.EventHandler(this.chkApplyCC_CheckedChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.pathCC);
			this.groupBox3.Controls.Add(this.chkApplyCC);
			this.groupBox3.Controls.Add(this.radCCCurrent);
			this.groupBox3.Controls.Add(this.radCCFromFile);
			this.groupBox3.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(17, 261));
			this.groupBox3.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox3.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(450, 84));
			this.groupBox3.TabIndex = 28;
			this.groupBox3.TabStop = false;
			// 
			// pathCC
			// 
			this.pathCC.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pathCC.Description = null;
			this.pathCC.Enabled = false;
			this.pathCC.Filter = null;
			this.pathCC.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(86, 50));
			this.pathCC.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.pathCC.MaximumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(2000, 20));
			this.pathCC.MinimumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(40, 20));
			this.pathCC.Name = "pathCC";
			this.pathCC.Path = "";
			this.pathCC.PathType = VFBPlus2.Controls.PathSelectionType.File;
			this.pathCC.ReadOnly = false;
			this.pathCC.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(354, 20));
			this.pathCC.TabIndex = 29;
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox4.Controls.Add(this.pathStamp);
			this.groupBox4.Controls.Add(this.chkApplyStamp);
			this.groupBox4.Controls.Add(this.radStampCurrent);
			this.groupBox4.Controls.Add(this.radStampFromFile);
			this.groupBox4.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(16, 353));
			this.groupBox4.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.groupBox4.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(452, 87));
			this.groupBox4.TabIndex = 29;
			this.groupBox4.TabStop = false;
			// 
			// pathStamp
			// 
			this.pathStamp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pathStamp.Description = null;
			this.pathStamp.Enabled = false;
			this.pathStamp.Filter = null;
			this.pathStamp.Location = VFBPlus2.Dpi.Scale(new System.Drawing.Point(87, 50));
			this.pathStamp.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.pathStamp.MaximumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(2000, 20));
			this.pathStamp.MinimumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(40, 20));
			this.pathStamp.Name = "pathStamp";
			this.pathStamp.Path = "";
			this.pathStamp.PathType = VFBPlus2.Controls.PathSelectionType.File;
			this.pathStamp.ReadOnly = false;
			this.pathStamp.Size = VFBPlus2.Dpi.Scale(new System.Drawing.Size(354, 20));
			this.pathStamp.TabIndex = 30;
			// 
			// BatchApplyCC
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(484, 548));
			this.Controls.Add(this.cmbSourceType);
			this.Controls.Add(this.cmbDestType);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.progBar);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.MinimumSize = VFBPlus2.Dpi.Scale(new System.Drawing.Size(400, 575));
			this.Name = "BatchApplyCC";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Batch Apply CC to Sequence";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion Window Controls Code
	}
}
