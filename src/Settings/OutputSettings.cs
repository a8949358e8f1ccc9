/*
 * A settings page that copies output options from Root.Settings into its controls in Read and back
 * in Write. The options cover whether VFB+ output is saved, the output folder, a filename prefix
 * or suffix, the autosave interval and PSD export. UpdateSubControls derives which controls are
 * enabled and visible: folder and filename controls are enabled when either output checkbox is on.
 * The autosave controls follow chkOutput alone. Event handlers keep the example filename and these
 * states current while the user edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
	internal class OutputSettings : SettingsPage
	{
		private TextBox tbSubFolder;
		private MaxButton btnOpenPath;
		private MaxButton btnSetPath;
		private PathLabel labPath;
		private MaxTextBox tbPrefixSuffix;
		private MaxRadioButton radSuffix;
		private MaxRadioButton radPrefix;
		private Label label1;
		private Label labExample;
		private GroupBox gbFilename;
		private ComboBox cmbFolderType;
		private GroupBox gbSaveIn;
		private CheckBox chkBBOutput;
		private Button btnBBHelp;
		private Label label2;
		private CheckBox chkAutosave;
		private Spinner spnAutosave;
		private Label labAutosave;
		private CheckBox chkOutput;
		private GroupBox grpPsd;
		private CheckBox chkPsdElements;
		private MaxRadioButton radPsdAlphaTrans;
		private MaxRadioButton radPsdAlphaMask;
		private Label labPsdAlpha;


		internal override void Read()
		{
			chkOutput.Checked = Root.Settings.outputAfterRender;
			// Autosave can only be turned on when output after render is on; a stored autosave
			// flag is ignored while it is off.
			chkAutosave.Enabled = labAutosave.Enabled = chkOutput.Checked;
			chkAutosave.Checked = chkAutosave.Enabled && Root.Settings.autoSaveTimer;
			spnAutosave.Enabled = chkAutosave.Enabled && chkAutosave.Checked;
			spnAutosave.IntValue = Root.Settings.autoSaveInterval;

			chkBBOutput.Checked = Root.Settings.outputBackburnerRenders;

			// The handler is detached so that loading a stored permanent-folder mode does not pop
			// up the warning. Stored modes are 1-based and combo indices are 0-based, so mode 3
			// selects index 2.
			cmbFolderType.SelectedIndexChanged -= cmbFolderType_SelectedIndexChanged;
			cmbFolderType.SelectedIndex = Root.Settings.outputFolderMode - 1;
			cmbFolderType.SelectedIndexChanged += cmbFolderType_SelectedIndexChanged;

			tbSubFolder.Text = Root.Settings.outputSubFolder;
			labPath.Text = Root.Settings.outputPermFolder;

			// A stored mode other than 1 or 2 leaves both radio buttons unchecked.
			radPrefix.Checked = Root.Settings.outputPrefixSuffixMode == 1;
			radSuffix.Checked = Root.Settings.outputPrefixSuffixMode == 2;
			tbPrefixSuffix.Text = Root.Settings.outputPrefixSuffix;

			UpdateExampleFilename();
			UpdateSubControls();

			chkPsdElements.Checked = Root.Settings.IncludeAllElementsInPsd;
			radPsdAlphaMask.Checked = Root.Settings.PsdAlphaAsMask;
			radPsdAlphaTrans.Checked = !Root.Settings.PsdAlphaAsMask;
		}


		internal override void Write()
		{
			Root.Settings.outputAfterRender = chkOutput.Checked;
			// A checked but disabled autosave box is saved as off.
			Root.Settings.autoSaveTimer = chkAutosave.Checked && chkAutosave.Enabled;
			Root.Settings.autoSaveInterval = spnAutosave.IntValue;
			Root.Settings.outputBackburnerRenders = chkBBOutput.Checked;
			Root.Settings.outputFolderMode = cmbFolderType.SelectedIndex + 1;
			Root.Settings.outputSubFolder = tbSubFolder.Text;
			Root.Settings.outputPermFolder = labPath.Text;
			// Any state where prefix is not checked is written as mode 2 (suffix).
			Root.Settings.outputPrefixSuffixMode = radPrefix.Checked ? 1 : 2;
			Root.Settings.outputPrefixSuffix = tbPrefixSuffix.Text;

			Root.Settings.IncludeAllElementsInPsd = chkPsdElements.Checked;
			Root.Settings.PsdAlphaAsMask = radPsdAlphaMask.Checked;
		}


		/// <summary>
		/// With "_VFBPlus", prefix mode shows "_VFBPlusMyImage.jpg" and suffix mode shows
		/// "MyImage_VFBPlus.jpg".
		/// </summary>
		void UpdateExampleFilename()
		{
			string exampleFilename = "MyImage";
			string exampleExtension = ".jpg";
			string exampleSpecial = tbPrefixSuffix.Text;

			labExample.Text = radPrefix.Checked ? exampleSpecial + exampleFilename + exampleExtension :
				exampleFilename + exampleSpecial + exampleExtension;
		}


		void UpdateSubControls()
		{
			bool enable = chkOutput.Checked || chkBBOutput.Checked;

			cmbFolderType.Enabled = enable;
			// Index 0 shows neither the sub-folder box nor the path row, index 1 shows the
			// sub-folder box, and index 2 shows the path row.
			tbSubFolder.Visible = cmbFolderType.SelectedIndex == 1;	// Sub-folder of 3dsmax output
			tbSubFolder.Enabled = enable;
			labPath.Visible = btnOpenPath.Visible = btnSetPath.Visible = cmbFolderType.SelectedIndex == 2;	// Permanent folder
			labPath.Enabled = btnOpenPath.Enabled = btnSetPath.Enabled = enable;

			radPrefix.Enabled = radSuffix.Enabled = tbPrefixSuffix.Enabled = enable;
		}


		public OutputSettings()
		{
			InitializeComponent();
			btnOpenPath.Image = Root.IconProvider.GetIcon(27);
		}


		private void InitializeComponent()
		{
			this.chkOutput = new CheckBox();
			this.tbSubFolder = new TextBox();
			this.btnOpenPath = new MaxButton();
			this.btnSetPath = new MaxButton();
			this.labPath = new PathLabel();
			this.tbPrefixSuffix = new MaxTextBox();
			this.radSuffix = new MaxRadioButton();
			this.radPrefix = new MaxRadioButton();
			this.label1 = new Label();
			this.labExample = new Label();
			this.gbFilename = new GroupBox();
			this.cmbFolderType = new MaxComboBox();
			this.gbSaveIn = new GroupBox();
			this.label2 = new Label();
			this.chkBBOutput = new CheckBox();
			this.btnBBHelp = new MaxButton();
			this.chkAutosave = new CheckBox();
			this.spnAutosave = new Spinner();
			this.labAutosave = new Label();
			this.chkPsdElements = new CheckBox();
			this.grpPsd = new GroupBox();
			this.labPsdAlpha = new Label();
			this.radPsdAlphaTrans = new MaxRadioButton();
			this.radPsdAlphaMask = new MaxRadioButton();
			this.grpPsd.SuspendLayout();
			this.gbFilename.SuspendLayout();
			this.gbSaveIn.SuspendLayout();
			((ISupportInitialize)(this.spnAutosave)).BeginInit();
			this.SuspendLayout();
			// 
			// chkOutput
			// 
			this.chkOutput.AutoSize = true;
			this.chkOutput.Location = new Point(3, 3);
			this.chkOutput.Name = "chkOutput";
			this.chkOutput.Size = new Size(265, 17);
			this.chkOutput.TabIndex = 12;
			this.chkOutput.Text = "Save VFB+ output when 3dsmax output is enabled";
			this.chkOutput.UseVisualStyleBackColor = true;
			this.chkOutput.CheckedChanged += new EventHandler(this.chkOutput_CheckedChanged);
			// 
			// tbSubFolder
			// 
			this.tbSubFolder.Location = new Point(16, 49);
			this.tbSubFolder.Name = "tbSubFolder";
			this.tbSubFolder.Size = new Size(269, 20);
			this.tbSubFolder.TabIndex = 15;
			this.tbSubFolder.Text = "\\VFBPlus\\";
			this.tbSubFolder.Validating += new CancelEventHandler(this.tbSubFolder_Validating);
			// 
			// btnOpenPath
			// 
			this.btnOpenPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnOpenPath.Location = new Point(254, 49);
			this.btnOpenPath.Margin = new Padding(0);
			this.btnOpenPath.Name = "btnOpenPath";
			this.btnOpenPath.Size = new Size(25, 20);
			this.btnOpenPath.TabIndex = 19;
			this.btnOpenPath.UseVisualStyleBackColor = false;
			this.btnOpenPath.Click += new EventHandler(this.btnOpenPath_Click);
			// 
			// btnSetPath
			// 
			this.btnSetPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnSetPath.Location = new Point(229, 49);
			this.btnSetPath.Margin = new Padding(0);
			this.btnSetPath.Name = "btnSetPath";
			this.btnSetPath.Size = new Size(25, 20);
			this.btnSetPath.TabIndex = 18;
			this.btnSetPath.Text = "...";
			this.btnSetPath.UseVisualStyleBackColor = false;
			this.btnSetPath.Click += new EventHandler(this.btnSetPath_Click);
			// 
			// labPath
			// 
			this.labPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.labPath.AutoEllipsis = true;
			this.labPath.BorderStyle = BorderStyle.Fixed3D;
			this.labPath.Location = new Point(10, 49);
			this.labPath.Margin = new Padding(0);
			this.labPath.Name = "labPath";
			this.labPath.Size = new Size(219, 20);
			this.labPath.TabIndex = 20;
			this.labPath.Text = "path";
			this.labPath.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// tbPrefixSuffix
			// 
			this.tbPrefixSuffix.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tbPrefixSuffix.Location = new Point(119, 18);
			this.tbPrefixSuffix.Name = "tbPrefixSuffix";
			this.tbPrefixSuffix.Size = new Size(160, 20);
			this.tbPrefixSuffix.TabIndex = 21;
			this.tbPrefixSuffix.Text = "_VFBPlus";
			this.tbPrefixSuffix.TextChanged += new EventHandler(this.tbPrefixSuffix_TextChanged);
			// 
			// radSuffix
			// 
			this.radSuffix.AutoSize = true;
			this.radSuffix.Location = new Point(62, 19);
			this.radSuffix.Name = "radSuffix";
			this.radSuffix.Size = new Size(51, 17);
			this.radSuffix.TabIndex = 23;
			this.radSuffix.TabStop = true;
			this.radSuffix.Text = "Suffix";
			this.radSuffix.UseVisualStyleBackColor = true;
			this.radSuffix.CheckedChanged += new EventHandler(this.radSuffix_CheckedChanged);
			// 
			// radPrefix
			// 
			this.radPrefix.AutoSize = true;
			this.radPrefix.Location = new Point(6, 19);
			this.radPrefix.Name = "radPrefix";
			this.radPrefix.Size = new Size(51, 17);
			this.radPrefix.TabIndex = 24;
			this.radPrefix.TabStop = true;
			this.radPrefix.Text = "Prefix";
			this.radPrefix.UseVisualStyleBackColor = true;
			this.radPrefix.CheckedChanged += new EventHandler(this.radPrefix_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(3, 44);
			this.label1.Name = "label1";
			this.label1.Size = new Size(95, 13);
			this.label1.TabIndex = 25;
			this.label1.Text = "Example Filename:";
			// 
			// labExample
			// 
			this.labExample.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.labExample.BorderStyle = BorderStyle.Fixed3D;
			this.labExample.Location = new Point(6, 61);
			this.labExample.Name = "labExample";
			this.labExample.Size = new Size(273, 21);
			this.labExample.TabIndex = 26;
			this.labExample.Text = "label2";
			// 
			// gbFilename
			// 
			this.gbFilename.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.gbFilename.Controls.Add(this.radSuffix);
			this.gbFilename.Controls.Add(this.label1);
			this.gbFilename.Controls.Add(this.labExample);
			this.gbFilename.Controls.Add(this.radPrefix);
			this.gbFilename.Controls.Add(this.tbPrefixSuffix);
			this.gbFilename.Location = new Point(6, 155);
			this.gbFilename.Name = "gbFilename";
			this.gbFilename.Size = new Size(285, 88);
			this.gbFilename.TabIndex = 27;
			this.gbFilename.TabStop = false;
			this.gbFilename.Text = "Filename";
			// 
			// cmbFolderType
			// 
			this.cmbFolderType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbFolderType.FormattingEnabled = true;
			this.cmbFolderType.Items.AddRange(new object[] {
				"Same folder as 3dsmax output",
				"Sub-folder of 3dsmax output",
				"Permanent folder"});
			this.cmbFolderType.Location = new Point(62, 19);
			this.cmbFolderType.Name = "cmbFolderType";
			this.cmbFolderType.Size = new Size(223, 21);
			this.cmbFolderType.TabIndex = 28;
			this.cmbFolderType.SelectedIndexChanged += new EventHandler(this.cmbFolderType_SelectedIndexChanged);
			// 
			// gbSaveIn
			// 
			this.gbSaveIn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.gbSaveIn.Controls.Add(this.label2);
			this.gbSaveIn.Controls.Add(this.cmbFolderType);
			this.gbSaveIn.Controls.Add(this.btnOpenPath);
			this.gbSaveIn.Controls.Add(this.labPath);
			this.gbSaveIn.Controls.Add(this.btnSetPath);
			this.gbSaveIn.Controls.Add(this.tbSubFolder);
			this.gbSaveIn.Location = new Point(6, 72);
			this.gbSaveIn.Name = "gbSaveIn";
			this.gbSaveIn.Size = new Size(285, 77);
			this.gbSaveIn.TabIndex = 29;
			this.gbSaveIn.TabStop = false;
			this.gbSaveIn.Text = "Output Folder";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(7, 22);
			this.label2.Name = "label2";
			this.label2.Size = new Size(46, 13);
			this.label2.TabIndex = 29;
			this.label2.Text = "Save in:";
			// 
			// chkBBOutput
			// 
			this.chkBBOutput.AutoSize = true;
			this.chkBBOutput.Location = new Point(3, 49);
			this.chkBBOutput.Name = "chkBBOutput";
			this.chkBBOutput.Size = new Size(232, 17);
			this.chkBBOutput.TabIndex = 30;
			this.chkBBOutput.Text = "Save VFB+ output from Backburner renders";
			this.chkBBOutput.UseVisualStyleBackColor = true;
			this.chkBBOutput.CheckedChanged += new EventHandler(this.chkBBOutput_CheckedChanged);
			// 
			// btnBBHelp
			// 
			this.btnBBHelp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnBBHelp.Location = new Point(277, 46);
			this.btnBBHelp.Name = "btnBBHelp";
			this.btnBBHelp.Size = new Size(20, 20);
			this.btnBBHelp.TabIndex = 31;
			this.btnBBHelp.Text = "?";
			this.btnBBHelp.UseVisualStyleBackColor = true;
			this.btnBBHelp.Click += new EventHandler(this.btnBBHelp_Click);
			// 
			// chkAutosave
			// 
			this.chkAutosave.AutoSize = true;
			this.chkAutosave.Location = new Point(26, 24);
			this.chkAutosave.Name = "chkAutosave";
			this.chkAutosave.Size = new Size(131, 17);
			this.chkAutosave.TabIndex = 32;
			this.chkAutosave.Text = "Autosave image every";
			this.chkAutosave.UseVisualStyleBackColor = true;
			this.chkAutosave.CheckedChanged += new EventHandler(this.chkAutosave_CheckedChanged);
			// 
			// spnAutosave
			// 
			this.spnAutosave.DecimalPlaces = 0;
			this.spnAutosave.DefaultValue = new decimal(new int[] {
				0,
				0,
				0,
				0});
			this.spnAutosave.FloatValue = 10F;
			this.spnAutosave.Increment = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.spnAutosave.IntValue = 10;
			this.spnAutosave.Location = new Point(163, 24);
			this.spnAutosave.Maximum = new decimal(new int[] {
				999,
				0,
				0,
				0});
			this.spnAutosave.Minimum = new decimal(new int[] {
				3,
				0,
				0,
				0});
			this.spnAutosave.Name = "spnAutosave";
			this.spnAutosave.Size = new Size(52, 16);
			this.spnAutosave.TabIndex = 33;
			this.spnAutosave.TabStop = false;
			this.spnAutosave.Value = new decimal(new int[] {
				10,
				0,
				0,
				0});
			// 
			// labAutosave
			// 
			this.labAutosave.AutoSize = true;
			this.labAutosave.Location = new Point(221, 25);
			this.labAutosave.Name = "labAutosave";
			this.labAutosave.Size = new Size(43, 13);
			this.labAutosave.TabIndex = 34;
			this.labAutosave.Text = "minutes";
			// 
			// grpPsd
			// 
			this.grpPsd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.grpPsd.Controls.Add(this.chkPsdElements);
			this.grpPsd.Controls.Add(this.radPsdAlphaTrans);
			this.grpPsd.Controls.Add(this.radPsdAlphaMask);
			this.grpPsd.Controls.Add(this.labPsdAlpha);
			this.grpPsd.Location = new Point(6, 250);
			this.grpPsd.Name = "grpPsd";
			this.grpPsd.Size = new Size(285, 68);
			this.grpPsd.TabIndex = 35;
			this.grpPsd.TabStop = false;
			this.grpPsd.Text = "PSD export settings";
			// 
			// chkPsdElements
			// 
			this.chkPsdElements.AutoSize = true;
			this.chkPsdElements.Location = new Point(10, 19);
			this.chkPsdElements.Name = "chkPsdElements";
			this.chkPsdElements.Size = new Size(232, 17);
			this.chkPsdElements.TabIndex = 30;
			this.chkPsdElements.Text = "Include all elements in PSD output";
			this.chkPsdElements.UseVisualStyleBackColor = true;
			// 
			// radPsdAlphaTrans
			// 
			this.radPsdAlphaTrans.AutoSize = true;
			this.radPsdAlphaTrans.Location = new Point(90, 41);
			this.radPsdAlphaTrans.Name = "radPsdAlphaTrans";
			this.radPsdAlphaTrans.Size = new Size(51, 17);
			this.radPsdAlphaTrans.TabIndex = 36;
			this.radPsdAlphaTrans.TabStop = true;
			this.radPsdAlphaTrans.Text = "Transparency";
			this.radPsdAlphaTrans.UseVisualStyleBackColor = true;
			// 
			// radPsdAlphaMask
			// 
			this.radPsdAlphaMask.AutoSize = true;
			this.radPsdAlphaMask.Location = new Point(185, 41);
			this.radPsdAlphaMask.Name = "radPsdAlphaMask";
			this.radPsdAlphaMask.Size = new Size(51, 17);
			this.radPsdAlphaMask.TabIndex = 37;
			this.radPsdAlphaMask.TabStop = true;
			this.radPsdAlphaMask.Text = "Mask";
			this.radPsdAlphaMask.UseVisualStyleBackColor = true;
			// 
			// labPsdAlpha
			// 
			this.labPsdAlpha.AutoSize = true;
			this.labPsdAlpha.Location = new Point(10, 43);
			this.labPsdAlpha.Name = "labPsdAlpha";
			this.labPsdAlpha.Size = new Size(95, 13);
			this.labPsdAlpha.TabIndex = 38;
			this.labPsdAlpha.Text = "Save alpha as";
			// 
			// OutputSettings
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.Controls.Add(this.labAutosave);
			this.Controls.Add(this.spnAutosave);
			this.Controls.Add(this.chkAutosave);
			this.Controls.Add(this.btnBBHelp);
			this.Controls.Add(this.chkBBOutput);
			this.Controls.Add(this.gbFilename);
			this.Controls.Add(this.chkOutput);
			this.Controls.Add(this.gbSaveIn);
			this.Controls.Add(this.grpPsd);
			this.Name = "OutputSettings";
			this.Size = new Size(300, 250);
			this.gbFilename.ResumeLayout(false);
			this.gbFilename.PerformLayout();
			this.gbSaveIn.ResumeLayout(false);
			this.gbSaveIn.PerformLayout();
			this.grpPsd.ResumeLayout(false);
			this.grpPsd.PerformLayout();
			((ISupportInitialize)(this.spnAutosave)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}


		void radPrefix_CheckedChanged(object sender, EventArgs e)
		{
			UpdateExampleFilename();
		}


		void radSuffix_CheckedChanged(object sender, EventArgs e)
		{
			UpdateExampleFilename();
		}


		void tbPrefixSuffix_TextChanged(object sender, EventArgs e)
		{
			// Clearing the box writes "_", which raises TextChanged once more; the text is then
			// non-empty, so the handler does not recurse further.
			if (String.IsNullOrEmpty(tbPrefixSuffix.Text))
				tbPrefixSuffix.Text = "_";

			UpdateExampleFilename();
		}


		void chkOutput_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSubControls();
			// This repeats the enable rule from Read so that the autosave controls track chkOutput
			// live.
			chkAutosave.Enabled = labAutosave.Enabled = chkOutput.Checked;
			spnAutosave.Enabled = chkAutosave.Enabled && chkAutosave.Checked;
		}


		void chkBBOutput_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSubControls();
		}


		void btnSetPath_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog fbd = new FolderBrowserDialog())
			{
				fbd.Description = Resources.OutputSettingsSetPathDesc;
				// The dialog starts at the parent of the stored folder, so "C:\a\b" opens at
				// "C:\a".
				fbd.SelectedPath = Path.GetDirectoryName(labPath.Text);

				if (fbd.ShowDialog(this) == DialogResult.OK)
					if (Directory.Exists(fbd.SelectedPath))
						labPath.Text = fbd.SelectedPath;
			}
		}


		void btnOpenPath_Click(object sender, EventArgs e)
		{
			// Passing a folder path to Process.Start opens it in the shell.
			Process.Start(labPath.Text);
		}


		void tbSubFolder_Validating(object sender, CancelEventArgs e)
		{
			// Normalizes the entry to a relative form with a trailing separator, e.g. "\sub"
			// becomes "sub\"; only one leading backslash is removed.
			if (tbSubFolder.Text.StartsWith("\\"))
				tbSubFolder.Text = tbSubFolder.Text.Substring(1);

			if (!tbSubFolder.Text.EndsWith("\\"))
				tbSubFolder.Text += "\\";
		}


		void cmbFolderType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The warning is shown only on user changes, because Read detaches this handler while
			// it sets the index.
			if (cmbFolderType.SelectedIndex == 2)	// Permanent folder
				MessageBoxExt.ShowInfo(Resources.SettingsOutputPermanentFolderWarning);

			UpdateSubControls();
		}

		void btnBBHelp_Click(object sender, EventArgs e)
		{
			MessageBoxExt.ShowInfo(Resources.SettingsBBOutputHelp);
		}

		void chkAutosave_CheckedChanged(object sender, EventArgs e)
		{
			// The spinner is usable only when its checkbox is both enabled and checked.
			spnAutosave.Enabled = chkAutosave.Enabled && chkAutosave.Checked;
		}
	}
}
