/*
 * Moves display options between Root.Settings and this page's controls. Read copies the stored
 * values into check boxes, combo boxes and colour swatch panels, and Write copies them back. Each
 * swatch keeps its colour in its BackColor. Clicking a swatch opens a picker that starts from the
 * current colour. The render-time location combo is enabled only while the render-time check box
 * is ticked, which is set in Read and again on every CheckedChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections.Generic;
using VFBPlus2.Controls;

namespace VFBPlus2.Settings
{
    public class DisplaySettings : SettingsPage
    {
        private System.ComponentModel.IContainer components;
        private CheckBox chkShowSplit;
        private CheckBox chkShowTitle;
        private CheckBox chkShowScroll;
        private MaxComboBox cmbInterpolation;
        private Label labInterpolation;
        private Panel pnlCanvasColor;
        private Panel pnlControlsColor;
        private Label labCanvasColor;
        private Label labCtrlColor;
        private Label label1;
        private Panel pnlCompGuidesColor;
        private MaxComboBox cmbRenderTimeLocation;

        public DisplaySettings()
		{
			this.InitializeComponent();
		}

        internal override void Read()
		{
			this.chkShowSplit.Checked = Root.Settings.showSplitline;
			this.chkShowTitle.Checked = Root.Settings.showRenderTime;
            this.cmbRenderTimeLocation.Enabled = this.chkShowTitle.Checked;
            // Values above 1 are clamped to the last of the two items, so a stored 2 shows "At the
            // bottom".
            this.cmbRenderTimeLocation.SelectedIndex = Math.Min(Root.Settings.showRenderTimeLocation, 1);
            this.chkShowScroll.Checked = Root.Settings.showScrollbars;
			// true maps to index 1 (Bicubic) and false to index 0 (Nearest Neighbour). Write maps
			// back with == 1.
			this.cmbInterpolation.SelectedIndex = (Root.Settings.interpolatedZoom ? 1 : 0);
			this.pnlCanvasColor.BackColor = Root.Settings.canvasColor;
			this.pnlControlsColor.BackColor = Root.Settings.controlsColor;
			this.pnlCompGuidesColor.BackColor = Root.Settings.guidesColor;
		}

        internal override void Write()
		{
			Root.Settings.showSplitline = this.chkShowSplit.Checked;
			Root.Settings.showRenderTime = this.chkShowTitle.Checked;
            Root.Settings.showRenderTimeLocation = this.cmbRenderTimeLocation.SelectedIndex;
            Root.Settings.showScrollbars = this.chkShowScroll.Checked;
			Root.Settings.interpolatedZoom = (this.cmbInterpolation.SelectedIndex == 1);
			Root.Settings.canvasColor = this.pnlCanvasColor.BackColor;
			Root.Settings.controlsColor = this.pnlControlsColor.BackColor;
			Root.Settings.guidesColor = this.pnlCompGuidesColor.BackColor;
		}

		private void pnlCanvasColor_Click(object sender, EventArgs e)
		{
			Color pickedColor = this.pnlCanvasColor.BackColor;
			// The current colour is passed by ref as the starting value. The panel changes only
			// when PickColor returns true, so a cancelled pick keeps the previous colour.
			if (Helpers.PickColor(ref pickedColor, Point.Empty, "Select Canvas Color"))
			{
				this.pnlCanvasColor.BackColor = pickedColor;
			}
		}

		private void pnlControlsColor_Click(object sender, EventArgs e)
		{
			Color pickedColor = this.pnlControlsColor.BackColor;
			if (Helpers.PickColor(ref pickedColor, Point.Empty, "Select Controls Color"))
			{
				this.pnlControlsColor.BackColor = pickedColor;
			}
		}

		private void pnlCompGuidesColor_Click(object sender, EventArgs e)
		{
			Color pickedColor = this.pnlCompGuidesColor.BackColor;
			if (Helpers.PickColor(ref pickedColor, Point.Empty, "Select Composition Guides Color"))
			{
				this.pnlCompGuidesColor.BackColor = pickedColor;
			}
		}

		private void chkShowTitle_CheckedChanged(object sender, EventArgs e)
		{
			// Keeps the location combo usable only while the render time is shown, as the user
			// toggles the box.
			this.cmbRenderTimeLocation.Enabled = this.chkShowTitle.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			// The designer container is released only on an explicit dispose. Base.Dispose then
			// releases the child controls.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and places the controls and wires the CheckedChanged and Click handlers. The red
		/// swatch colours set here are overwritten by Read.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkShowSplit = new CheckBox();
			this.chkShowTitle = new CheckBox();
			this.chkShowScroll = new CheckBox();
			this.cmbInterpolation = new MaxComboBox();
			this.labInterpolation = new Label();
			this.pnlCanvasColor = new Panel();
			this.pnlControlsColor = new Panel();
			this.labCanvasColor = new Label();
			this.labCtrlColor = new Label();
			this.label1 = new Label();
			this.pnlCompGuidesColor = new Panel();
			this.cmbRenderTimeLocation = new MaxComboBox();
			this.SuspendLayout();
			// 
			// chkShowSplit
			// 
			this.chkShowSplit.AutoSize = true;
			this.chkShowSplit.Location = new Point(3, 3);
			this.chkShowSplit.Name = "chkShowSplit";
			this.chkShowSplit.Size = new Size(112, 17);
			this.chkShowSplit.TabIndex = 0;
			this.chkShowSplit.Text = "Show A|B split line";
			this.chkShowSplit.UseVisualStyleBackColor = true;
			// 
			// chkShowTitle
			// 
			this.chkShowTitle.AutoSize = true;
			this.chkShowTitle.Location = new Point(3, 26);
			this.chkShowTitle.Name = "chkShowTitle";
			this.chkShowTitle.Size = new Size(194, 17);
			this.chkShowTitle.TabIndex = 1;
			this.chkShowTitle.Text = "Show render time and title on image";
			this.chkShowTitle.UseVisualStyleBackColor = true;
			this.chkShowTitle.CheckedChanged += new EventHandler(this.chkShowTitle_CheckedChanged);
			// 
			// chkShowScroll
			// 
			this.chkShowScroll.AutoSize = true;
			this.chkShowScroll.Location = new Point(3, 76);
			this.chkShowScroll.Name = "chkShowScroll";
			this.chkShowScroll.Size = new Size(169, 17);
			this.chkShowScroll.TabIndex = 2;
			this.chkShowScroll.Text = "Show scrollbars when zoomed";
			this.chkShowScroll.UseVisualStyleBackColor = true;
			// 
			// cmbInterpolation
			// 
			this.cmbInterpolation.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbInterpolation.FormattingEnabled = true;
			this.cmbInterpolation.Items.AddRange(new object[] { "Nearest Neighbour", "Bicubic" });
			this.cmbInterpolation.Location = new Point(6, 125);
			this.cmbInterpolation.Name = "cmbInterpolation";
			this.cmbInterpolation.Size = new Size(156, 21);
			this.cmbInterpolation.TabIndex = 3;
			// 
			// labInterpolation
			// 
			this.labInterpolation.AutoSize = true;
			this.labInterpolation.Location = new Point(3, 107);
			this.labInterpolation.Name = "labInterpolation";
			this.labInterpolation.Size = new Size(125, 13);
			this.labInterpolation.TabIndex = 4;
			this.labInterpolation.Text = "Zoom Interpolation Mode";
			// 
			// pnlCanvasColor
			// 
			this.pnlCanvasColor.BackColor = Color.FromArgb(192, 0, 0);
			this.pnlCanvasColor.BorderStyle = BorderStyle.FixedSingle;
			this.pnlCanvasColor.Location = new Point(6, 161);
			this.pnlCanvasColor.Name = "pnlCanvasColor";
			this.pnlCanvasColor.Size = new Size(20, 20);
			this.pnlCanvasColor.TabIndex = 5;
			this.pnlCanvasColor.Click += new EventHandler(this.pnlCanvasColor_Click);
			// 
			// pnlControlsColor
			// 
			this.pnlControlsColor.BackColor = Color.FromArgb(192, 0, 0);
			this.pnlControlsColor.BorderStyle = BorderStyle.FixedSingle;
			this.pnlControlsColor.Location = new Point(6, 187);
			this.pnlControlsColor.Name = "pnlControlsColor";
			this.pnlControlsColor.Size = new Size(20, 20);
			this.pnlControlsColor.TabIndex = 6;
			this.pnlControlsColor.Click += new EventHandler(this.pnlControlsColor_Click);
			// 
			// labCanvasColor
			// 
			this.labCanvasColor.AutoSize = true;
			this.labCanvasColor.Location = new Point(31, 164);
			this.labCanvasColor.Name = "labCanvasColor";
			this.labCanvasColor.Size = new Size(70, 13);
			this.labCanvasColor.TabIndex = 7;
			this.labCanvasColor.Text = "Canvas Color";
			// 
			// labCtrlColor
			// 
			this.labCtrlColor.AutoSize = true;
			this.labCtrlColor.Location = new Point(32, 190);
			this.labCtrlColor.Name = "labCtrlColor";
			this.labCtrlColor.Size = new Size(72, 13);
			this.labCtrlColor.TabIndex = 8;
			this.labCtrlColor.Text = "Controls Color";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(32, 216);
			this.label1.Name = "label1";
			this.label1.Size = new Size(185, 13);
			this.label1.TabIndex = 10;
			this.label1.Text = "Composition Guides / CC Active Color";
			// 
			// pnlCompGuidesColor
			// 
			this.pnlCompGuidesColor.BackColor = Color.FromArgb(192, 0, 0);
			this.pnlCompGuidesColor.BorderStyle = BorderStyle.FixedSingle;
			this.pnlCompGuidesColor.Location = new Point(6, 213);
			this.pnlCompGuidesColor.Name = "pnlCompGuidesColor";
			this.pnlCompGuidesColor.Size = new Size(20, 20);
			this.pnlCompGuidesColor.TabIndex = 9;
			this.pnlCompGuidesColor.Click += new EventHandler(this.pnlCompGuidesColor_Click);
			// 
			// cmbRenderTimeLocation
			// 
			this.cmbRenderTimeLocation.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbRenderTimeLocation.FormattingEnabled = true;
			this.cmbRenderTimeLocation.Items.AddRange(new object[] { "At the top", "At the bottom" });
			this.cmbRenderTimeLocation.Location = new Point(25, 49);
			this.cmbRenderTimeLocation.Name = "cmbRenderTimeLocation";
			this.cmbRenderTimeLocation.Size = new Size(156, 21);
			this.cmbRenderTimeLocation.TabIndex = 11;
			// 
			// DisplaySettings
			// 
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.cmbRenderTimeLocation);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pnlCompGuidesColor);
			this.Controls.Add(this.labCtrlColor);
			this.Controls.Add(this.labCanvasColor);
			this.Controls.Add(this.pnlControlsColor);
			this.Controls.Add(this.pnlCanvasColor);
			this.Controls.Add(this.labInterpolation);
			this.Controls.Add(this.cmbInterpolation);
			this.Controls.Add(this.chkShowScroll);
			this.Controls.Add(this.chkShowTitle);
			this.Controls.Add(this.chkShowSplit);
			this.Name = "DisplaySettings";
			this.Size = new Size(300, 240);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
