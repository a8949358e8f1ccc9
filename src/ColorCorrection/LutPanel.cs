/*
 * Edits the 3D LUT part of CCInfo: .cube file, logarithmic input, reverse order and weight.
 * Handlers return early while UpdateUI holds ignoreEvents. LoadLUTFile stores the file, asks
 * CCInfo to load it, and keeps the name only when a LUT results. Option changes rewrite all three
 * options and reprocess only when LUTs are enabled and one is loaded.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	/// <summary>
	/// The 3D LUT: a .cube file, logarithmic input, reverse order and weight.
	/// </summary>
	internal class LutPanel : CollapsablePanel
	{
		PathLabel labFile;
		MaxButton btnLoad;
		CheckBox chkLog;
		CheckBox chkReverse;
		ParameterSlider sldWeight;
		Control[] content;

		public LutPanel(CCHostForm owner) : base(owner)
		{
			Title = "3D LUT";

			int row = Dpi.Scale(20);
			int y = Dpi.Scale(24);
			int width = ClientSize.Width - 3;

			labFile = new PathLabel { Bounds = new Rectangle(8, y + 3, width - row - 10, row - 4) };
			btnLoad = new MaxButton { Image = Root.IconProvider.GetIcon(MaxFileIcons.FileLoad_16), Bounds = new Rectangle(width - row + 1, y, row, row), FrameOnMouseOverOnly = true };
			owner.tooltip.SetControlTip(btnLoad, "Load LUT (.cube)");
			chkLog = new CheckBox { Text = "Logarithmic", Bounds = new Rectangle(8, y + row, width / 2 - 8, row) };
			chkReverse = new CheckBox { Text = "Reverse order", Bounds = new Rectangle(width / 2, y + row, width / 2, row) };
			sldWeight = new ParameterSlider(0f, 1f, 0.01f, 1f) { Text = "Weight", Bounds = new Rectangle(1, y + row * 2, width, row - 1) };

			labFile.Anchor = sldWeight.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			btnLoad.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			btnLoad.Click += delegate { LoadLUTFile(null); };
			chkLog.CheckedChanged += Options_Changed;
			chkReverse.CheckedChanged += Options_Changed;
			// The weight shares the options handler, so moving it also rewrites both check boxes'
			// values.
			sldWeight.ValueChanged += Options_Changed;

			content = new Control[] { labFile, btnLoad, chkLog, chkReverse, sldWeight };
			Controls.AddRange(content);
			ContentHeight = sldWeight.Bottom + 3 - Dpi.Scale(22);
		}

		internal override bool HasEffectOnImage
		{
			get { return CCInfo.LUT3D != null && sldWeight.Value > 0f; }
		}

		/// <summary>
		/// Loads a .cube file into CCInfo; null or empty asks for one. Returns false on cancel, a
		/// missing file or a file that does not parse (which Load3DLut reports).
		/// </summary>
		internal bool LoadLUTFile(string filename)
		{
			if (string.IsNullOrEmpty(filename))
				filename = Helpers.GetOpenFilename(FileCategory.Lut3D);
			// A cancelled or missing file returns before CCInfo is touched, so the current LUT
			// stays.
			if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
				return false;

			CCInfo.LUT3DFile = filename;
			CCInfo.Load3DLut();
			// A file that gives no LUT is cleared, so the label never names a LUT that is not
			// applied.
			if (CCInfo.LUT3D == null)
				CCInfo.LUT3DFile = string.Empty;

			UpdateUI();
			if (CCInfo.LUTEnabled)
				Root.VFB.OnColorCorrectionChanged();
			return CCInfo.LUT3D != null;
		}

		void Options_Changed(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.LUTisLogarithmic = chkLog.Checked;
			CCInfo.ReverseLutOrder = chkReverse.Checked;
			CCInfo.LUTWeight = sldWeight.Value;
			if (CCInfo.LUTEnabled && CCInfo.LUT3D != null)
				Root.VFB.OnColorCorrectionChanged();
		}

		/// <summary>
		/// Back to the defaults, which have no LUT.
		/// </summary>
		protected override void OnBtnResetClicked()
		{
			CCInfo.LUTisLogarithmic = CCInfo.ReverseLutOrder = false;
			CCInfo.LUTWeight = 1f;
			CCInfo.LUT3DFile = string.Empty;
			// The LUT is reloaded after the name is cleared, so LUT3D follows the empty file.
			// Unlike the other options, the reset always reprocesses.
			CCInfo.Load3DLut();
			UpdateUI();
			Root.VFB.OnColorCorrectionChanged();
		}

		protected override void OnChkEnabledChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.LUTEnabled = chkEnabled.Checked;
			foreach (Control c in content)
				c.Enabled = chkEnabled.Checked;
			// The image is reprocessed only when a loaded LUT with a weight above 0 is being
			// switched on or off.
			if (HasEffectOnImage)
				Root.VFB.OnColorCorrectionChanged();
			base.OnChkEnabledChanged(sender, e);
		}

		internal override void UpdateUI()
		{
			ignoreEvents = true;

			labFile.Text = CCInfo.LUT3DFile;
			chkLog.Checked = CCInfo.LUTisLogarithmic;
			chkReverse.Checked = CCInfo.ReverseLutOrder;
			sldWeight.Value = CCInfo.LUTWeight;
			// This runs under ignoreEvents, so OnChkEnabledChanged returns early, and the loop
			// below does its enabling.
			chkEnabled.Checked = CCInfo.LUTEnabled;
			foreach (Control c in content)
				c.Enabled = CCInfo.LUTEnabled;

			ignoreEvents = false;
			base.UpdateUI();
		}
	}
}
