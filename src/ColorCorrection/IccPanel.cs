/*
 * Edits the ICC part of CCInfo: profile file, rendering intent, black point compensation and
 * weight. Loading, removing and rebuilding all go through ApplyProfile. It stores the file name,
 * asks CCInfo to load the profile, and judges success by a non-zero IccTransformId. It then
 * reloads the controls and reprocesses when ICC is enabled. Handlers return early while UpdateUI
 * holds ignoreEvents.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	/// <summary>
	/// The ICC profile: file, rendering intent, black point compensation and weight. Changing the
	/// intent or black point rebuilds the transform.
	/// </summary>
	internal class IccPanel : CollapsablePanel
	{
		PathLabel labFile;
		MaxButton btnLoad;
		MaxButton btnRemove;
		MaxComboBox cmbIntent;
		CheckBox chkBlackpoint;
		ParameterSlider sldWeight;
		Control[] content;

		public IccPanel(CCHostForm owner) : base(owner)
		{
			Title = "ICC Profile";

			int row = Dpi.Scale(20);
			int y = Dpi.Scale(24);
			int width = ClientSize.Width - 3;

			// The label leaves room for the two buttons at the right.
			labFile = new PathLabel { Bounds = new Rectangle(8, y + 3, width - row * 2 - 10, row - 4) };
			btnLoad = new MaxButton { Image = Root.IconProvider.GetIcon(MaxFileIcons.FileLoad_16), Bounds = new Rectangle(width - row * 2 + 1, y, row, row), FrameOnMouseOverOnly = true };
			btnRemove = new MaxButton { Image = Root.IconProvider.GetIcon(53), Bounds = new Rectangle(width - row + 1, y, row, row), FrameOnMouseOverOnly = true };
			owner.tooltip.SetControlTip(btnLoad, "Load ICC profile");
			owner.tooltip.SetControlTip(btnRemove, "Remove ICC profile");
			// Items follow the intent numbers 0-3.
			cmbIntent = new MaxComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(8, y + row + 1, width * 3 / 5 - 8, row - 2) };
			cmbIntent.Items.AddRange(new object[] { "Perceptual", "Relative colorimetric", "Saturation", "Absolute colorimetric" });
			chkBlackpoint = new CheckBox { Text = "Black point", Bounds = new Rectangle(width * 3 / 5 + 4, y + row, width * 2 / 5 - 4, row) };
			sldWeight = new ParameterSlider(0f, 1f, 0.01f, 1f) { Text = "Weight", Bounds = new Rectangle(1, y + row * 2 + 2, width, row - 1) };

			labFile.Anchor = sldWeight.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			btnLoad.Anchor = btnRemove.Anchor = chkBlackpoint.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			btnLoad.Click += delegate { LoadIccFile(null, false); };
			btnRemove.Click += delegate { RemoveIccProfile(); };
			cmbIntent.SelectedIndexChanged += Transform_Changed;
			chkBlackpoint.CheckedChanged += Transform_Changed;
			sldWeight.ValueChanged += sldWeight_ValueChanged;

			content = new Control[] { labFile, btnLoad, btnRemove, cmbIntent, chkBlackpoint, sldWeight };
			Controls.AddRange(content);
			ContentHeight = sldWeight.Bottom + 3 - Dpi.Scale(22);
		}

		internal override bool HasEffectOnImage
		{
			// With no transform or a weight of 0 the profile changes nothing.
			get { return CCInfo.IccTransformId != 0 && sldWeight.Value > 0f; }
		}

		/// <summary>
		/// Builds the transform for filename (empty removes it) and shows the result. A failure is
		/// reported in a message box, or only logged when quiet.
		/// </summary>
		bool ApplyProfile(string filename, bool quiet)
		{
			CCInfo.IccFilename = filename;
			CCInfo.LoadIccProfile();
			// An empty name also yields false, but the error is reported only for a named file, so
			// removal never shows one.
			bool ok = CCInfo.IccTransformId != 0;
			if (!ok && !string.IsNullOrEmpty(filename))
			{
				int code;
				string message = IccManager.GetLastCmsError(out code);
				if (quiet)
					Logger.Log(message);
				else
					MessageBoxExt.ShowError(message);
			}

			// The controls are reloaded even after a failure, so they show what CCInfo now holds.
			UpdateUI();
			if (CCInfo.IccEnabled)
				Root.VFB.OnColorCorrectionChanged();
			return ok;
		}

		/// <summary>
		/// Null or empty asks for a file. Returns false on cancel, a missing file or a profile that
		/// gives no transform.
		/// </summary>
		internal bool LoadIccFile(string filename, bool quiet)
		{
			if (string.IsNullOrEmpty(filename))
				filename = Helpers.GetOpenFilename(FileCategory.IccProfile);
			// A cancelled or missing file returns before CCInfo is touched, so the current profile
			// stays.
			if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
				return false;
			return ApplyProfile(filename, quiet);
		}

		internal void RemoveIccProfile()
		{
			ApplyProfile(string.Empty, true);
		}

		void Transform_Changed(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			// Intent and black point are always stored. The transform is rebuilt only when a file
			// is set, and not quietly, so a failure shows a message box.
			CCInfo.IccRenderingIntent = cmbIntent.SelectedIndex;
			CCInfo.IccCompensateBlackpoint = chkBlackpoint.Checked;
			if (!string.IsNullOrEmpty(CCInfo.IccFilename))
				ApplyProfile(CCInfo.IccFilename, false);
		}

		void sldWeight_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.IccWeight = sldWeight.Value;
			// The weight does not rebuild the transform. It reprocesses only when ICC is enabled
			// and a transform exists.
			if (CCInfo.IccEnabled && CCInfo.IccTransformId != 0)
				Root.VFB.OnColorCorrectionChanged();
		}

		/// <summary>
		/// Back to the defaults, which have no profile.
		/// </summary>
		protected override void OnBtnResetClicked()
		{
			// The options are set before the quiet removal, so its UpdateUI shows them.
			// Reprocessing follows only when ICC is enabled.
			CCInfo.IccRenderingIntent = 0;
			CCInfo.IccCompensateBlackpoint = false;
			CCInfo.IccWeight = 1f;
			RemoveIccProfile();
		}

		protected override void OnChkEnabledChanged(object sender, EventArgs e)
		{
			if (ignoreEvents)
				return;

			CCInfo.IccEnabled = chkEnabled.Checked;
			foreach (Control c in content)
				c.Enabled = chkEnabled.Checked;
			if (HasEffectOnImage)
				Root.VFB.OnColorCorrectionChanged();
			base.OnChkEnabledChanged(sender, e);
		}

		internal override void UpdateUI()
		{
			ignoreEvents = true;

			labFile.Text = CCInfo.IccFilename;
			// The stored intent must be 0-3, since the combo box throws on an index outside its
			// four items.
			cmbIntent.SelectedIndex = CCInfo.IccRenderingIntent;
			chkBlackpoint.Checked = CCInfo.IccCompensateBlackpoint;
			sldWeight.Value = CCInfo.IccWeight;
			chkEnabled.Checked = CCInfo.IccEnabled;
			foreach (Control c in content)
				c.Enabled = CCInfo.IccEnabled;

			ignoreEvents = false;
			base.UpdateUI();
		}
	}
}
