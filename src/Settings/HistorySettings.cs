/*
 * Backs the history page of the settings dialog. Read copies values from Root.Settings into the
 * controls and Write copies them back, inverting or combining a few on the way. Dependent check
 * boxes are enabled only while their parent box is checked. Checking the Render-To-Texture box
 * asks for confirmation and administrator rights, then calls the native PatchRTTScript and reports
 * what happened. Read detaches that handler while it loads the saved value, so loading never
 * starts a patch.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
    public class HistorySettings : SettingsPage
    {
        private IContainer components;
        private CheckBox chkStoreDisabled;
        private Label label1;
        private Label label2;
        private PathLabel labPath;
        private MaxButton btnSetPath;
        private MaxButton btnOpenPath;
        private Spinner spnMaxHist;
        /// <summary>
        /// Item 0 is "First Image" and item 1 is "Last Image". Read and Write map this box to the
        /// discardLastImage flag by that index.
        /// </summary>
        private MaxComboBox cmbDiscardLast;
        private Label label3;
        private CheckBox chkElements;
        private CheckBox chkSuppressDisplay;
        private CheckBox chkStoreGBuffer;
        private CheckBox chkRTT;
        private CheckBox chkKeepImages;
        private MaxButton btnHelpKeepImages;
        private CheckBox chkIgnoreGBufferOutput;

        #region  Imports
        /// <summary>
        /// Native export that writes a backup file name into the caller's buffer and returns a
        /// status code. The codes are interpreted in chkRTT_CheckedChanged.
        /// </summary>
        [DllImport("VFBPlus2.dlx")]
        private static extern int PatchRTTScript(System.Text.StringBuilder backupFilename, int bufferLength);
        #endregion
        
        public HistorySettings()
        {
            InitializeComponent();
            
            // These run after InitializeComponent, so they replace the designer values (Minimum 0,
            // DecimalPlaces 2) with a whole-number range of 1 to 100.
            spnMaxHist.Minimum = 1;
            spnMaxHist.Maximum = 100;
            spnMaxHist.Increment = 1;
            spnMaxHist.DecimalPlaces = 0;
            // Keeps chkSuppressDisplay enabled only while chkElements is checked.
            chkElements.CheckedChanged += chkElements_CheckedChanged;
            
            btnOpenPath.Click += btnOpenPath_Click;
            btnSetPath.Click += btnSetPath_Click;
            
            btnOpenPath.Image = Root.IconProvider.GetIcon(27);
        }
        
        private void btnSetPath_Click(object sender, EventArgs e)
        {
            using(var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Resources.HistorySettingsSetPathDesc;
                // The dialog opens at the parent of the current path. For example, "D:\hist\temp"
                // starts the dialog in "D:\hist".
                dialog.SelectedPath = Path.GetDirectoryName(labPath.Text);
                
                var result = dialog.ShowDialog(this);
                // Cancelling, or picking a folder that does not exist, leaves labPath unchanged.
                if(result == DialogResult.OK && Directory.Exists(dialog.SelectedPath))
                {
                    labPath.Text = dialog.SelectedPath;
                }
            }
        }
        
        private void btnOpenPath_Click(object sender, EventArgs e)
        {
            // The folder path is handed to Process.Start, so the shell opens that folder.
            Process.Start(labPath.Text);
        }
        
        private void chkElements_CheckedChanged(object sender, EventArgs e)
        {
            chkSuppressDisplay.Enabled = chkElements.Checked;
        }
        
        internal override void Read()
        {
            labPath.Text = Root.Settings.historyPath;
            
            chkStoreDisabled.Checked = Root.Settings.storeWhenDisabled;

            // The box shows the inverse of deleteHistoryOnShutdown: checked means images are kept.
            chkKeepImages.Checked = !Root.Settings.deleteHistoryOnShutdown;

            spnMaxHist.IntValue = Root.Settings.maxHistorySize;
            // A stored true selects index 1, "Last Image".
            cmbDiscardLast.SelectedIndex = Root.Settings.discardLastImage ? 1 : 0;
            
            chkElements.Checked = Root.Settings.storeRenderElements;
            // Assigning Checked raises CheckedChanged only when the value actually changes, so the
            // enabled state is set explicitly here.
            chkSuppressDisplay.Enabled = chkElements.Checked;
            chkSuppressDisplay.Checked = Root.Settings.suppressDisplayElements;
            
            chkStoreGBuffer.Checked = Root.Settings.storeGBufferChannel;
            // Set directly for the same reason as chkSuppressDisplay, since the handler may not
            // fire during loading.
            chkIgnoreGBufferOutput.Enabled = chkStoreGBuffer.Checked;
            chkIgnoreGBufferOutput.Checked = Root.Settings.ignoreGBufferForOutput;
               
            // The handler is detached while loading so a stored true does not show the
            // confirmation or run the patch. Reattaching it afterwards lets later user clicks
            // trigger it.
            chkRTT.CheckedChanged -= chkRTT_CheckedChanged;
            chkRTT.Checked = Root.Settings.StoreRTTImage;
            chkRTT.CheckedChanged += chkRTT_CheckedChanged;
        }
        
        internal override void Write()
        {
            Root.Settings.historyPath = labPath.Text;
            
            Root.Settings.storeWhenDisabled = chkStoreDisabled.Checked;
            
            Root.Settings.deleteHistoryOnShutdown = !chkKeepImages.Checked;
            
            Root.Settings.maxHistorySize = spnMaxHist.IntValue;
            // Only index 1 stores true. Index 0, or -1 with no selection, stores false.
            Root.Settings.discardLastImage = cmbDiscardLast.SelectedIndex == 1;
            
            Root.Settings.storeRenderElements = chkElements.Checked;
            Root.Settings.suppressDisplayElements = chkSuppressDisplay.Checked;
            
            Root.Settings.storeGBufferChannel = chkStoreGBuffer.Checked;

            Root.Settings.StoreRTTImage = chkRTT.Checked;
            
            // Stored true only when both boxes are checked, so a checked but disabled box does not
            // count while G-buffer storage is off.
            Root.Settings.ignoreGBufferForOutput = chkStoreGBuffer.Checked && chkIgnoreGBufferOutput.Checked;
        }

        /// <summary>
        /// Reports whether the current Windows identity is in the built-in Administrators role. The
        /// patch step below requires this.
        /// </summary>
        private static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void chkRTT_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking does nothing here. Only turning the option on runs the confirmation and
            // the patch.
            if(!chkRTT.Checked )
            {
                return;
            }

            DialogResult result = MessageBoxExt.ShowMessage(Resources.SettingsEnableRTTConfirm, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if(result != DialogResult.Yes)
            {
                // Clearing Checked raises this handler again with false, and that call returns at
                // the top.
                chkRTT.Checked = false;
                return;
            }

            // Without administrator rights nothing is patched, and the check box is cleared.
            if(!IsAdministrator())
            {
                chkRTT.Checked = false;
                MessageBoxExt.ShowError(Resources.SettingsEnableRTTAdministrator);
                return;
            }

            // The buffer's capacity is passed as the length, giving the native call its limit for
            // the backup name.
            var backupFilename = new System.Text.StringBuilder(512);
            int patchResult = PatchRTTScript(backupFilename, 512);

            switch(patchResult)
            {
                // Code 0 means success. An empty backup name selects the message that has no
                // backup path.
                case 0:
                    {
                        string backup = backupFilename.ToString();
                        string message = string.IsNullOrEmpty(backup)
                            ? Resources.SettingsEnableRTTSuccessNoBackup
                            : string.Format(Resources.SettingsEnableRTTSuccess, backup);
                        MessageBoxExt.ShowInfo(message);
                        break;
                    }
                // Code 1 means the script is already patched, so the box stays checked.
                case 1:
                    {
                        MessageBoxExt.ShowInfo(Resources.SettingsEnableRTTAlreadyPatched);
                        break;
                    }
                // Codes 2 to 6 map to a text. Any other code leaves the error text empty but still
                // shows the failure message.
                default:
                    {
                        string error = string.Empty;
                        switch(patchResult)
                        {
                            case 2:
                                error = "Render To Texture Macroscript not found.";
                                break;
                            case 3:
                                error = "Macroscript file not found.";
                                break;
                            case 4:
                                error = "Macroscript patched but could not be reloaded. Please try restarting 3dsmax.";
                                break;
                            case 5:
                                error = "Unknown version of Render To Texture detected, or error reading file. Can not patch.";
                                break;
                            case 6:
                                error = "Could not write output. The file Macro_BakeTextures.mcr may be read-only. Please remove read-only attribute from file and try again.";
                                break;
                        }

                        // Code 4 says the script was patched but not reloaded, so the box stays
                        // checked. Every other failure clears it.
                        if(patchResult != 4)
                        {
                            chkRTT.Checked = false;
                        }
                        MessageBoxExt.ShowError(string.Format(Resources.SettingsEnableRTTFail, error));
                        break;
                    }
            }
            
        }

        private void btnHelpKeepImages_Click(object sender, EventArgs e)
        {
            MessageBoxExt.ShowInfo(Resources.SettingsHistoryKeepImagesHelp);
        }

        private void chkStoreGBuffer_CheckedChanged(object sender, EventArgs e)
        {
            chkIgnoreGBufferOutput.Enabled = chkStoreGBuffer.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            chkStoreDisabled = new CheckBox();
            label1 = new Label();
            label2 = new Label();
            labPath = new PathLabel();
            btnSetPath = new MaxButton();
            btnOpenPath = new MaxButton();
            spnMaxHist = new Spinner();
            cmbDiscardLast = new MaxComboBox();
            label3 = new Label();
            chkElements = new CheckBox();
            chkSuppressDisplay = new CheckBox();
            chkStoreGBuffer = new CheckBox();
            chkRTT = new CheckBox();
            chkKeepImages = new CheckBox();
            btnHelpKeepImages = new MaxButton();
            chkIgnoreGBufferOutput = new CheckBox();
            ((ISupportInitialize)spnMaxHist).BeginInit();
            this.SuspendLayout();
            // 
            // chkStoreDisabled
            // 
            chkStoreDisabled.AutoSize = true;
            chkStoreDisabled.Location = new Point(6, 98);
            chkStoreDisabled.Name = "chkStoreDisabled";
            chkStoreDisabled.Size = new Size(197, 17);
            chkStoreDisabled.TabIndex = 0;
            chkStoreDisabled.Text = "Store images when VFB+ is disabled";
            chkStoreDisabled.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(4, 47);
            label1.Name = "label1";
            label1.Size = new Size(104, 13);
            label1.TabIndex = 2;
            label1.Text = "Max. images to store";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(3, 4);
            label2.Name = "label2";
            label2.Size = new Size(126, 13);
            label2.TabIndex = 3;
            label2.Text = "Temporary Images Folder";
            // 
            // labPath
            // 
            labPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labPath.AutoEllipsis = true;
            labPath.BorderStyle = BorderStyle.Fixed3D;
            labPath.Location = new Point(6, 19);
            labPath.Margin = new Padding(0);
            labPath.Name = "labPath";
            labPath.Size = new Size(234, 20);
            labPath.TabIndex = 4;
            labPath.Text = "path";
            labPath.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnSetPath
            // 
            btnSetPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSetPath.Location = new Point(240, 19);
            btnSetPath.Margin = new Padding(0);
            btnSetPath.Name = "btnSetPath";
            btnSetPath.Size = new Size(25, 20);
            btnSetPath.TabIndex = 5;
            btnSetPath.Text = "...";
            btnSetPath.UseVisualStyleBackColor = false;
            // 
            // btnOpenPath
            // 
            btnOpenPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOpenPath.Location = new Point(265, 19);
            btnOpenPath.Margin = new Padding(0);
            btnOpenPath.Name = "btnOpenPath";
            btnOpenPath.Size = new Size(25, 20);
            btnOpenPath.TabIndex = 6;
            btnOpenPath.UseVisualStyleBackColor = false;
            // 
            // spnMaxHist
            // 
            spnMaxHist.DecimalPlaces = 2;
            spnMaxHist.DefaultValue = 0;
            spnMaxHist.FloatValue = 0f;
            spnMaxHist.Increment = 1;
            spnMaxHist.IntValue = 0;
            spnMaxHist.Location = new Point(150, 46);
            spnMaxHist.Maximum = 100;
            spnMaxHist.Minimum = 0;
            spnMaxHist.Name = "spnMaxHist";
            spnMaxHist.Size = new Size(52, 16);
            spnMaxHist.TabIndex = 7;
            spnMaxHist.TabStop = false;
            spnMaxHist.Value = 0;
            // 
            // cmbDiscardLast
            // 
            cmbDiscardLast.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbDiscardLast.FormattingEnabled = true;
            cmbDiscardLast.Items.AddRange(new object[] { "First Image", "Last Image" });
            cmbDiscardLast.Location = new Point(150, 70);
            cmbDiscardLast.Name = "cmbDiscardLast";
            cmbDiscardLast.Size = new Size(111, 21);
            cmbDiscardLast.TabIndex = 8;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(4, 74);
            label3.Name = "label3";
            label3.Size = new Size(135, 13);
            label3.TabIndex = 9;
            label3.Text = "When limit reached discard";
            // 
            // chkElements
            // 
            chkElements.AutoSize = true;
            chkElements.Location = new Point(6, 121);
            chkElements.Name = "chkElements";
            chkElements.Size = new Size(135, 17);
            chkElements.TabIndex = 10;
            chkElements.Text = "Store Render Elements";
            chkElements.UseVisualStyleBackColor = true;
            // 
            // chkSuppressDisplay
            // 
            chkSuppressDisplay.AutoSize = true;
            chkSuppressDisplay.Location = new Point(40, 144);
            chkSuppressDisplay.Name = "chkSuppressDisplay";
            chkSuppressDisplay.Size = new Size(232, 17);
            chkSuppressDisplay.TabIndex = 11;
            chkSuppressDisplay.Text = "Disable 3dsmax 'Display Elements' Checbox";
            chkSuppressDisplay.UseVisualStyleBackColor = true;
            // 
            // chkStoreGBuffer
            // 
            chkStoreGBuffer.AutoSize = true;
            chkStoreGBuffer.Location = new Point(6, 167);
            chkStoreGBuffer.Name = "chkStoreGBuffer";
            chkStoreGBuffer.Size = new Size(140, 17);
            chkStoreGBuffer.TabIndex = 12;
            chkStoreGBuffer.Text = "Store G-Buffer Channels";
            chkStoreGBuffer.UseVisualStyleBackColor = true;
            chkStoreGBuffer.CheckedChanged += chkStoreGBuffer_CheckedChanged;
            // 
            // chkRTT
            // 
            chkRTT.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            chkRTT.Location = new Point(7, 212);
            chkRTT.Name = "chkRTT";
            chkRTT.Size = new Size(294, 22);
            chkRTT.TabIndex = 13;
            chkRTT.Text = "Capture image from Render-To-Texture";
            chkRTT.UseVisualStyleBackColor = true;
            // 
            // chkKeepImages
            // 
            chkKeepImages.AutoSize = true;
            chkKeepImages.Location = new Point(7, 240);
            chkKeepImages.Name = "chkKeepImages";
            chkKeepImages.Size = new Size(219, 17);
            chkKeepImages.TabIndex = 14;
            chkKeepImages.Text = "Persist images between 3dsmax sessions";
            chkKeepImages.UseVisualStyleBackColor = true;
            // 
            // btnHelpKeepImages
            // 
            btnHelpKeepImages.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnHelpKeepImages.Location = new Point(274, 236);
            btnHelpKeepImages.Name = "btnHelpKeepImages";
            btnHelpKeepImages.Size = new Size(23, 23);
            btnHelpKeepImages.TabIndex = 15;
            btnHelpKeepImages.Text = "?";
            btnHelpKeepImages.UseVisualStyleBackColor = true;
            btnHelpKeepImages.Click += btnHelpKeepImages_Click;
            // 
            // chkIgnoreGBufferOutput
            // 
            chkIgnoreGBufferOutput.AutoSize = true;
            chkIgnoreGBufferOutput.Location = new Point(40, 189);
            chkIgnoreGBufferOutput.Name = "chkIgnoreGBufferOutput";
            chkIgnoreGBufferOutput.Size = new Size(224, 17);
            chkIgnoreGBufferOutput.TabIndex = 16;
            chkIgnoreGBufferOutput.Text = "Exclude G-Buffer channels from file output";
            chkIgnoreGBufferOutput.UseVisualStyleBackColor = true;
            // 
            // HistorySettings
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(chkIgnoreGBufferOutput);
            this.Controls.Add(btnHelpKeepImages);
            this.Controls.Add(chkKeepImages);
            this.Controls.Add(chkRTT);
            this.Controls.Add(chkStoreGBuffer);
            this.Controls.Add(chkSuppressDisplay);
            this.Controls.Add(chkElements);
            this.Controls.Add(label3);
            this.Controls.Add(cmbDiscardLast);
            this.Controls.Add(spnMaxHist);
            this.Controls.Add(btnOpenPath);
            this.Controls.Add(btnSetPath);
            this.Controls.Add(labPath);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(chkStoreDisabled);
            this.Name = "HistorySettings";
            this.Size = new Size(300, 267);
            ((ISupportInitialize)spnMaxHist).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
