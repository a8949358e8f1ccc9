/*
 * Edits depth-of-field settings in a collapsible colour-correction panel: aperture shape, depth
 * source, focal point, defocus amount, compression and highlight boost. Control handlers write
 * their values into CCInfo and then call Root.VFB.OnColorCorrectionChanged; most of them do so
 * only while DefocusAmount is above zero, because without blur the other settings change nothing.
 * UpdateUI works the other way: with ignoreEvents set, it rebuilds the depth-source list and loads
 * every control from CCInfo, so the handlers do not write back during the refresh. The panel also
 * listens for frame-buffer point picks, render-state changes, processing progress and changes to
 * DofManager's source list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;
using System.ComponentModel;
using System.Collections.Generic;

namespace VFBPlus2.ColorCorrection
{
	class DofPanel : CollapsablePanel
	{
		CheckButton chkHQ;
		CustomGroupBox grpAperture;
		ParameterSlider sldSides;
		ParameterSlider sldAngle;
		ParameterSlider sldRoundness;
		ParameterSlider sldBorder;

		CustomGroupBox grpBuffer;
		MaxComboBox cmbZSource;
		CheckButton chkWhiteNear, chkWhiteFar;

		CustomGroupBox grpDefocus;
		ParameterSlider sldFocalPoint;
		CheckButton chkPickFocalPoint;
		ParameterSlider sldAmount;
		ParameterSlider sldCompress;
		ParameterSlider sldHighlights;

		PictureBox picAperture;
		PictureBox pbWarning;


		/// <summary>
		/// True only when the amount slider has moved off its default. OnChkEnabledChanged uses
		/// this to skip reprocessing when blur is zero.
		/// </summary>
		internal override bool HasEffectOnImage
		{
			get { return sldAmount.Value != sldAmount.DefaultValue; }
		}


		public DofPanel(CCHostForm owner) :
			base(owner)
		{
			Title = Resources.DofPanelTitle;
			ContentHeight = Dpi.Scale(245);

			// Pixel-unit font scaled for DPI, used only for the HQ button in the title row.
			var smallFont = new Font(this.Font.FontFamily, Dpi.Scale(9f), GraphicsUnit.Pixel);

			// Sits in the panel's title row at y = 1, 60 scaled pixels from the right edge, and is
			// anchored right so it follows the panel's width.
			chkHQ = new CheckButton
			{
				Text = "HQ",
				Font = smallFont,
				Bounds = new Rectangle(ClientSize.Width - Dpi.Scale(60), 1, Dpi.Scale(31), Dpi.Scale(19)),
				Anchor = AnchorStyles.Top | AnchorStyles.Right
			};
			owner.tooltip.SetControlTip(chkHQ, Resources.DofHQ);

			picAperture = new PictureBox();
			picAperture.Image = DofManager.AperturePreview;
			grpAperture = new CustomGroupBox();
			grpAperture.Text = Resources.DofPanelAperture;
			sldSides = new ParameterSlider(3, 12, 1, 5) { DecimalPlaces = 0, Text = Resources.DofPanelSides };
			sldAngle = new ParameterSlider(-360, 360, 1, 0) { DecimalPlaces = 1, Text = Resources.DofPanelAngle };
			sldRoundness = new ParameterSlider(0, 1, 0.01f, 0.2f) { DecimalPlaces = 2, Text = Resources.DofPanelRoundness };
			sldBorder = new ParameterSlider(0, 1, 0.01f, 0) { DecimalPlaces = 2, Text = Resources.DofPanelBorder };

			grpBuffer = new CustomGroupBox();
			grpBuffer.Text = Resources.DofPanelDepthSource;
			chkWhiteFar = new CheckButton { Image = Root.IconProvider.GetIcon(86) };
			chkWhiteNear = new CheckButton { Image = Root.IconProvider.GetIcon(85) };
			chkWhiteNear.Anchor = chkWhiteFar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			owner.tooltip.SetControlTip(chkWhiteFar, Resources.DofPanelWhiteFar);
			owner.tooltip.SetControlTip(chkWhiteNear, Resources.DofPanelWhiteNear);

			cmbZSource = new MaxComboBox();
			cmbZSource.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbZSource.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			owner.tooltip.SetControlTip(cmbZSource, Resources.DofPanelDepthSourceTip);

			grpDefocus = new CustomGroupBox();
			grpDefocus.Text = Resources.DofPanelDefocus;
			sldFocalPoint = new ParameterSlider(0, 1, 0.01f, 0.5f) { Text = Resources.DofPanelFocalPoint, DecimalPlaces = 3 };
			chkPickFocalPoint = new CheckButton { Image = Root.IconProvider.GetIcon(84) };
			owner.tooltip.SetControlTip(chkPickFocalPoint, Resources.DofPanelSelectFocalPoint);

			// Picking and setting a focal point need a depth source, so both start disabled. They
			// are enabled at the end of cmbZSource_SelectedIndexChanged and UpdateUI once the
			// source is not None.
			sldFocalPoint.Enabled = chkPickFocalPoint.Enabled = false;

			sldAmount = new ParameterSlider(0, 1, 0.01f, 0) { Text = Resources.DofPanelAmount, DecimalPlaces = 3 };
			sldCompress = new ParameterSlider(0, 1, 0.01f, 0) { DecimalPlaces = 2, Text = Resources.DofPanelCompression };
			// Compression also depends on a depth source and is enabled by the same assignment as
			// the focal-point controls.
			sldCompress.Enabled = false;
			sldHighlights = new ParameterSlider(0, 10, 0.1f, 0) { Text = Resources.DofPanelHighlights };

			int lineHeight = Dpi.Scale(20);
			int y0 = Dpi.Scale(24);
			// A pad of -1 makes each row lineHeight + 1 tall, so neighbouring rows overlap by a
			// pixel; each group height subtracts the same pixel per row (pad * 4).
			int pad = -1;
			int width = ClientSize.Width - 3;

			int sldWidth = width - Dpi.Scale(14);
			// Leaves 80 scaled pixels beside the aperture sliders for the 74-pixel preview plus
			// its 3-pixel gap.
			int sldLabelWidth = sldWidth - Dpi.Scale(80);
			int inset = Dpi.Scale(15);

			// Title strip plus four slider rows: if lineHeight is 20, the height is 20 + 2 + 80 -
			// 4 = 98.
			grpAperture.Bounds = new Rectangle(1, y0, width, lineHeight + 2 + lineHeight * 4 + pad * 4);
			sldSides.Bounds = new Rectangle(8, inset, sldLabelWidth, lineHeight - pad);
			sldAngle.Bounds = new Rectangle(8, inset + lineHeight, sldLabelWidth, lineHeight - pad);
			sldRoundness.Bounds = new Rectangle(8, inset + lineHeight * 2, sldLabelWidth, lineHeight - pad);
			sldBorder.Bounds = new Rectangle(8, inset + lineHeight * 3, sldLabelWidth, lineHeight - pad);
			int pictureSize = Dpi.Scale(74);
			// Placed just right of the sliders and top-anchored, so it stays beside them when the
			// panel widens.
			picAperture.Bounds = new Rectangle(sldSides.Right + 3, inset + 2, pictureSize, pictureSize);
			picAperture.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			picAperture.SizeMode = PictureBoxSizeMode.CenterImage;
			picAperture.BackColor = Color.Black;

			// One row of content under a title strip: 20 + 20 + 2 = 42 when lineHeight is 20.
			grpBuffer.Bounds = new Rectangle(1, grpAperture.Bottom, width, lineHeight + lineHeight + 2);
			// Narrowed by two line heights so the two square white-far and white-near buttons fit
			// to its right on the same row.
			cmbZSource.Bounds = new Rectangle(8, inset, sldWidth - lineHeight * 2, lineHeight - pad);
			cmbZSource.SelectedIndexChanged += cmbZSource_SelectedIndexChanged;
			chkWhiteFar.Bounds = new Rectangle(8 + cmbZSource.Width, inset, lineHeight, lineHeight);
			chkWhiteNear.Bounds = new Rectangle(8 + cmbZSource.Width + lineHeight, inset, lineHeight, lineHeight);

			grpDefocus.Bounds = new Rectangle(1, grpBuffer.Bottom, width, lineHeight * 4 + lineHeight + 2 + pad * 4);
			// Shortened by one button width plus a 2-pixel gap to make room for the picker button
			// that follows.
			sldFocalPoint.Bounds = new Rectangle(8, inset, sldWidth - lineHeight - 2, lineHeight - pad);
			chkPickFocalPoint.Bounds = new Rectangle(sldFocalPoint.Right + 2, inset, lineHeight, lineHeight);
			chkPickFocalPoint.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			sldAmount.Bounds = new Rectangle(8, inset + lineHeight, sldWidth, lineHeight - pad);
			sldCompress.Bounds = new Rectangle(8, inset + lineHeight * 2, sldWidth, lineHeight - pad);
			sldHighlights.Bounds = new Rectangle(8, inset + lineHeight * 3, sldWidth, lineHeight - pad);
			sldFocalPoint.Anchor = sldAmount.Anchor = sldCompress.Anchor = sldHighlights.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// Handlers are attached only after every control is built and positioned.
			chkHQ.CheckedChanged += chkHQ_CheckedChanged;
			sldSides.ValueChanged += sldSides_ValueChanged;
			sldAngle.ValueChanged += sldAngle_ValueChanged;
			sldRoundness.ValueChanged += sldRoundness_ValueChanged;
			sldBorder.ValueChanged += sldBorder_ValueChanged;
			chkWhiteFar.CheckedChanged += chkWhiteFar_CheckedChanged;
			chkWhiteNear.CheckedChanged += chkWhiteNear_CheckedChanged;
			sldFocalPoint.ValueChanged += sldFocalPoint_ValueChanged;
			chkPickFocalPoint.CheckedChanged += chkPickFocalPoint_CheckedChanged;
			sldAmount.ValueChanged += sldAmount_ValueChanged;
			sldCompress.ValueChanged += SldCompress_ValueChanged;
			sldHighlights.ValueChanged += sldHighlights_ValueChanged;

			pbWarning = new PictureBox();
			// A 16x16 icon in the title row at scaled (128, 2). It stays hidden until
			// UpdateWarningVisible finds DoF active during a render.
			pbWarning.Bounds = Dpi.Scale(new Rectangle(128, 2, 16, 16));
			pbWarning.Image = Resources.warning;
			pbWarning.Visible = false;
			owner.tooltip.SetControlTip(pbWarning, Resources.DofActiveWarning);

			grpAperture.Controls.AddRange(new Control[] { sldSides, sldAngle, sldRoundness, sldBorder, picAperture });
			grpBuffer.Controls.AddRange(new Control[] { cmbZSource, chkWhiteFar, chkWhiteNear });
			grpDefocus.Controls.AddRange(new Control[] { sldFocalPoint, chkPickFocalPoint, sldAmount, sldCompress, sldHighlights });
			Controls.AddRange(new Control[] { chkHQ, grpAperture, grpBuffer, grpDefocus, pbWarning });

			// Builds the preview from the current CCInfo aperture values, then shows the image
			// that PrepareAperture leaves in AperturePreview.
			DofManager.PrepareAperture(CCInfo);
			picAperture.Image = DofManager.AperturePreview;

			// Point picks and pick-mode changes from the frame buffer drive the focal-point picker
			// button.
			Root.VFB.PointPicked += VFB_FocalPointSelected;
			Root.VFB.PickModeChanged += VFB_PickModeChanged;
			Root.IsRenderingChanged += Root_IsRenderingChanged;

			ImageEntry.ProcessingProgress += ImageEntry_ProcessingProgress;

			DofManager.AdditionalSourcesChanged += DofManager_AdditionalSourcesChanged;
		}


		/// <summary>
		/// A new or removed additional depth source means the combo list has to be rebuilt, which
		/// UpdateUI does.
		/// </summary>
		void DofManager_AdditionalSourcesChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}


		void chkHQ_CheckedChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.DofHighQuality = chkHQ.Checked;
			// HQ only affects the blur, so the image is reprocessed only while there is blur to
			// redo.
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}


		void ImageEntry_ProcessingProgress(object sender, ImageProcessingEventArgs e)
		{
			// Progress events cover all processing stages; only the DoF stage moves this panel's
			// progress.
			if (e.Stage == ProcessingPhase.DoF)
				Progress = e.Progress;
		}


		void Root_IsRenderingChanged(object sender, EventArgs e)
		{
			// The warning depends on Root.IsRendering, so it is recomputed on every change of
			// render state.
			UpdateWarningVisible();
			if (!Root.IsRendering && CCInfo.ZSourceType == DoFZSourceType.Element) //we've been rendering using the render element as source, the one this depth buffer has been created from may have been replaced since then.
			{
				CCInfo.DoFZSourceValid = false; //invalidate the depth buffer.
			}
		}


		void UpdateWarningVisible()
		{
			// All four conditions must hold. For example, DoF enabled during a render with amount
			// 0 keeps the icon hidden.
			pbWarning.Visible = Root.IsRendering && !Root.Settings.disableFiltersDuringRender
								&& CCInfo.DofEnabled && CCInfo.DefocusAmount > 0;
		}


		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			// When the panel is disabled, an active focal-point pick mode is cancelled, because
			// this panel is the one that consumes the picks.
			if (!Enabled && Root.VFB.PickMode == PickCommandMode.FocalPoint)
				Root.VFB.PickMode = PickCommandMode.None;
		}


		void VFB_PickModeChanged(object sender, EventArgs e)
		{
			// Detaching the handler while syncing the button stops the new Checked value from
			// writing PickMode back to the frame buffer.
			chkPickFocalPoint.CheckedChanged -= chkPickFocalPoint_CheckedChanged;
			chkPickFocalPoint.Checked = Root.VFB.PickMode == PickCommandMode.FocalPoint;
			chkPickFocalPoint.CheckedChanged += chkPickFocalPoint_CheckedChanged;
		}


		void VFB_FocalPointSelected(object sender, PointEventArgs e)
		{
			// Picks made for other commands reach this handler too and are ignored here.
			if (Root.VFB.PickMode != PickCommandMode.FocalPoint)
				return;
			// The depth at the clicked bitmap point becomes the focal point. Setting the slider
			// fires sldFocalPoint_ValueChanged, which stores the value and reprocesses.
			sldFocalPoint.Value = DofManager.GetDepthAtPoint(e.BitmapSpacePoint);
		}


		/// <summary>
		/// Combo layout: index 0 is None, then the image's element names, then the additional
		/// sources, and last "Load from file...". UpdateUI builds it in that order.
		/// </summary>
		void cmbZSource_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;

			if (cmbZSource.SelectedIndex == 0) //First item - "none"
			{
				CCInfo.ZSourceName = string.Empty;
				CCInfo.ZSourceType = DoFZSourceType.None;
				chkPickFocalPoint.Checked = false;
			}
			else if (cmbZSource.SelectedIndex == cmbZSource.Items.Count - 1) //Last item - "load from file..."
			{
				DofImageEntry de = DofManager.LoadExternalSource();
				if (de != null) //User picked a file
				{
					// The handler is detached so that selecting the entry in code does not
					// re-enter this method and open the file dialog again.
					cmbZSource.SelectedIndexChanged -= cmbZSource_SelectedIndexChanged;
					// Count - 2 is the entry just before "Load from file...", which is the last
					// additional source.
					cmbZSource.SelectedIndex = cmbZSource.Items.Count - 2; //Select ourselves the values we want to display
					CCInfo.ZSourceName = de.FullPath;
					CCInfo.ZSourceType = DoFZSourceType.External;
					cmbZSource.SelectedIndexChanged += cmbZSource_SelectedIndexChanged;
				}
				else //No file was picked -> fall back to no depth source.
				{
					cmbZSource.SelectedIndexChanged -= cmbZSource_SelectedIndexChanged;
					// Detached for the same reason: setting index 0 must not run this handler
					// again in the middle of the fallback.
					cmbZSource.SelectedIndex = 0;
					cmbZSource.SelectedIndexChanged += cmbZSource_SelectedIndexChanged;
					CCInfo.ZSourceName = string.Empty;
					CCInfo.ZSourceType = DoFZSourceType.None;
					chkPickFocalPoint.Checked = false;
				}
			}
			else //In all other cases, we want an element or additional source
			{
				// Additional sources sit just before the final "Load from file..." entry. Example:
				// Count 5 with one additional source gives 5 - 1 - 1 = 3, so index 3 maps to
				// AdditionalZSources[0].
				int indexFirstAdditionalSource = cmbZSource.Items.Count - 1 - DofManager.AdditionalZSources.Count;
				if (cmbZSource.SelectedIndex >= indexFirstAdditionalSource)
				{
					int index = cmbZSource.SelectedIndex - indexFirstAdditionalSource;
					CCInfo.ZSourceName = DofManager.AdditionalZSources[index].FullPath;
					CCInfo.ZSourceType = DoFZSourceType.External;
				}
				else
				{
					// Element entries are added as plain name strings, so the selected item is the
					// element name itself.
					CCInfo.ZSourceName = (string)cmbZSource.SelectedItem;
					CCInfo.ZSourceType = DoFZSourceType.Element;
				}
			}
			// Every control that reads the depth buffer is usable only while a depth source is
			// selected.
			chkWhiteFar.Enabled = chkWhiteNear.Enabled = sldFocalPoint.Enabled = sldCompress.Enabled = chkPickFocalPoint.Enabled = CCInfo.ZSourceType != DoFZSourceType.None;

			// The depth source changes which pixels blur, so the image is reprocessed even when
			// the amount is zero.
			Root.VFB.OnColorCorrectionChanged();
		}


		/// <summary>
		/// Runs after each change to an aperture parameter, so the preview matches CCInfo before
		/// any reprocessing.
		/// </summary>
		internal void UpdateAperturePreview()
		{
			DofManager.PrepareAperture(CCInfo); //This will check if the aperture parameters actually changed
			picAperture.Image = DofManager.AperturePreview; //Either generate the new image or use the cached one.
		}


		void sldSides_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			// The slider has 0 decimal places and a step of 1; the cast truncates any fractional
			// value.
			CCInfo.ApertureSides = (int)sldSides.Value;
			UpdateAperturePreview();
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}


		void sldAngle_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.ApertureAngle = sldAngle.Value;
			UpdateAperturePreview();
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}


		void sldRoundness_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.ApertureRoundness = sldRoundness.Value;
			UpdateAperturePreview();
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}


		void sldBorder_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.ApertureBorder = sldBorder.Value;
			UpdateAperturePreview();
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}


		void chkWhiteFar_CheckedChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			// Both handlers are detached so the two buttons act as a pair: whichever is clicked
			// ends up checked, even when the click was meant to uncheck it.
			chkWhiteFar.CheckedChanged -= chkWhiteFar_CheckedChanged;
			chkWhiteNear.CheckedChanged -= chkWhiteNear_CheckedChanged;
			chkWhiteFar.Checked = true;
			chkWhiteNear.Checked = false;
			chkWhiteFar.CheckedChanged += chkWhiteFar_CheckedChanged;
			chkWhiteNear.CheckedChanged += chkWhiteNear_CheckedChanged;
			bool oldInvertZ = CCInfo.InvertZ;
			CCInfo.InvertZ = false;
			// Reprocesses only when InvertZ actually flips and blur is active; clicking white-far
			// while already white-far does nothing.
			if (oldInvertZ && CCInfo.DefocusAmount > 0) Root.VFB.OnColorCorrectionChanged();
		}


		void chkWhiteNear_CheckedChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			chkWhiteFar.CheckedChanged -= chkWhiteFar_CheckedChanged;
			chkWhiteNear.CheckedChanged -= chkWhiteNear_CheckedChanged;
			chkWhiteFar.Checked = false;
			chkWhiteNear.Checked = true;
			chkWhiteFar.CheckedChanged += chkWhiteFar_CheckedChanged;
			chkWhiteNear.CheckedChanged += chkWhiteNear_CheckedChanged;
			bool oldInvertZ = CCInfo.InvertZ;
			CCInfo.InvertZ = true;
			// Mirror of the white-far case: a re-render happens only on a change from false to
			// true with a nonzero amount.
			if (!oldInvertZ && CCInfo.DefocusAmount > 0) Root.VFB.OnColorCorrectionChanged();
		}


		void chkPickFocalPoint_CheckedChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			// The button only switches the frame buffer's pick mode; the focal point itself
			// arrives later through VFB_FocalPointSelected.
			Root.VFB.PickMode = chkPickFocalPoint.Checked ? PickCommandMode.FocalPoint : PickCommandMode.None;
		}


		void sldFocalPoint_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.ZFocalPoint = sldFocalPoint.Value;
			// Reprocesses on every change, with no check on DefocusAmount.
			Root.VFB.OnColorCorrectionChanged();
		}


		void SldCompress_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.DofCompress = sldCompress.Value;
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}


		void sldAmount_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			// The amount decides whether any blur applies, so this handler reprocesses on every
			// change and recomputes the warning, which depends on it.
			CCInfo.DefocusAmount = sldAmount.Value;

			UpdateWarningVisible();

			Root.VFB.OnColorCorrectionChanged();
		}

		void sldHighlights_ValueChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;
			CCInfo.BoostHighlights = sldHighlights.Value;
			if (CCInfo.DefocusAmount > 0)
				Root.VFB.OnColorCorrectionChanged();
		}

		protected override void OnBtnResetClicked()
		{
			//No need to explicitly deal with UpdateImage() here, it will be called anyway when we reset the DefocusAmount, since we dont ignore events
			sldAmount.ResetValue();
			// sldAmount is reset first, to 0. Later handlers that check DefocusAmount > 0 then
			// skip reprocessing, but the combo and focal-point handlers still reprocess.
			sldSides.ResetValue();
			sldAngle.ResetValue();
			sldRoundness.ResetValue();
			sldBorder.ResetValue();
			// Fires cmbZSource_SelectedIndexChanged, which clears the source name and type and
			// disables the depth-dependent controls.
			cmbZSource.SelectedIndex = 0;
			// Goes through chkWhiteFar_CheckedChanged, which also unchecks white-near and sets
			// InvertZ to false.
			chkWhiteFar.Checked = true;
			sldCompress.ResetValue();
			chkPickFocalPoint.Checked = false;
			sldFocalPoint.ResetValue();
			sldHighlights.ResetValue();
		}


		protected  override void OnChkEnabledChanged(object sender, EventArgs e)
		{
			if (ignoreEvents) return;

			// CCInfo is updated first, so UpdateWarningVisible and HasEffectOnImage below see the
			// new state.
			CCInfo.DofEnabled = chkEnabled.Checked;

			grpBuffer.Enabled = grpDefocus.Enabled = grpAperture.Enabled = chkEnabled.Checked;
			chkHQ.Enabled = chkEnabled.Checked;

			// Its handler puts the frame buffer's pick mode back to None, so no focal-point
			// picking survives a toggle.
			chkPickFocalPoint.Checked = false;

			UpdateWarningVisible();

			if (HasEffectOnImage) //If the amount of blur is 0 (default value) this will have no effect, and must not require to rerender.
				Root.VFB.OnColorCorrectionChanged();

			// The base is called only after the DoF state has been stored and the image updated.
			base.OnChkEnabledChanged(sender, e);
		}


		internal override void UpdateUI()
		{
			// A depth file not loaded yet is loaded first, so it is listed below.
			if (CCInfo.ZSourceType == DoFZSourceType.External)
				DofManager.IsZSourceValid(CCInfo, Root.CCHostForm.Image);
			// base.UpdateUI runs here and again at the end, once while ignoreEvents is still false
			// and once after it is cleared.
			base.UpdateUI();
			// Set before any control is written, so assigning values below does not run handlers
			// that would write back to CCInfo or reprocess.
			ignoreEvents = true;

			sldSides.Value = CCInfo.ApertureSides;
			sldAngle.Value = CCInfo.ApertureAngle;
			sldRoundness.Value = CCInfo.ApertureRoundness;
			sldBorder.Value = CCInfo.ApertureBorder;
			chkWhiteFar.Checked = !CCInfo.InvertZ;
			chkWhiteNear.Checked = CCInfo.InvertZ;
			chkHQ.Checked = CCInfo.DofHighQuality;

			//Update list of available sources.
			string zSource = CCInfo.ZSourceName;
			// An empty name is treated as no source, so it takes the None branch below.
			if (string.IsNullOrEmpty(zSource)) zSource = null;
			cmbZSource.Items.Clear();

			ImageEntry image = Root.CCHostForm.Image;
			cmbZSource.Items.Add("None (uniform blur)");
			if (image != null)
			{
				// Starts at 1, so element 0 is never offered as a depth source.
				for (int i = 1; i < image.elements.Count; i++)
					cmbZSource.Items.Add(image.elements[i].name);
			}
			for (int i = 0; i < DofManager.AdditionalZSources.Count; i++)
				cmbZSource.Items.Add(DofManager.AdditionalZSources[i].TitleString);
			cmbZSource.Items.Add("Load from file...");

			//Check if our defocus source still exists, or if it's a file that still exists.
			if (zSource != null)
			{
				if (CCInfo.ZSourceType == DoFZSourceType.External)
				{
					// External sources are stored as full paths but listed by title, so the path
					// is mapped to its title before the lookup. The match ignores case.
					for (int i = 0; i < DofManager.AdditionalZSources.Count; i++)
						if (string.Equals(DofManager.AdditionalZSources[i].FullPath, CCInfo.ZSourceName, StringComparison.InvariantCultureIgnoreCase))
						{
							zSource = DofManager.AdditionalZSources[i].TitleString; break;
						}
				}

				if (cmbZSource.Items.Contains(zSource))
				{
					int index = cmbZSource.Items.IndexOf(zSource);
					// With N image elements, indexes 1 to N - 1 are elements and anything beyond
					// is external. With 3 elements, index 3 or higher counts as External.
					if (image == null || index > image.elements.Count - 1)
					{
						CCInfo.ZSourceType = DoFZSourceType.External;
					}
					else
					{
						CCInfo.ZSourceType = DoFZSourceType.Element;
					}
					cmbZSource.SelectedItem = zSource;
				}
				else
				{
					// The stored source is no longer listed, so the panel falls back to None and
					// clears the name.
					CCInfo.ZSourceType = DoFZSourceType.None;
					CCInfo.ZSourceName = string.Empty;
					cmbZSource.SelectedIndex = 0; //Default source - "none"
				}
			}
			else
			{
				CCInfo.ZSourceType = DoFZSourceType.None;
				CCInfo.ZSourceName = string.Empty;
				cmbZSource.SelectedIndex = 0; //Default source - "none"
			}
			// Marked invalid on every refresh, so the depth buffer is rebuilt before it is next
			// used.
			CCInfo.DoFZSourceValid = false;
			// Same enabling rule as in the combo handler, now applied to the type just resolved.
			chkWhiteFar.Enabled = chkWhiteNear.Enabled = sldFocalPoint.Enabled = sldCompress.Enabled = chkPickFocalPoint.Enabled = CCInfo.ZSourceType != DoFZSourceType.None;
			chkPickFocalPoint.Checked = false;
			sldFocalPoint.Value = CCInfo.ZFocalPoint;
			sldCompress.Value = CCInfo.DofCompress;
			sldAmount.Value = CCInfo.DefocusAmount;
			sldHighlights.Value = CCInfo.BoostHighlights;

			// One chained assignment sets the enabled checkbox and the usability of every group
			// from CCInfo.DofEnabled.
			chkEnabled.Checked = chkHQ.Enabled = grpAperture.Enabled = grpBuffer.Enabled = grpDefocus.Enabled = CCInfo.DofEnabled;
			UpdateWarningVisible();

			// Cleared before the second base.UpdateUI, so that call runs with events live again.
			ignoreEvents = false;
			base.UpdateUI();
		}


		protected override void OnCollapsedChanged()
		{
			base.OnCollapsedChanged();
			// The HQ button is made visible again after the base class has handled the collapse,
			// and the warning is recomputed.
			chkHQ.Visible = true;
			UpdateWarningVisible();
		}

		protected override void Dispose(bool disposing)
		{
			// The static and root events would keep a disposed panel alive and calling.
			if (disposing)
			{
				Root.IsRenderingChanged -= Root_IsRenderingChanged;
				ImageEntry.ProcessingProgress -= ImageEntry_ProcessingProgress;
				DofManager.AdditionalSourcesChanged -= DofManager_AdditionalSourcesChanged;
			}
			base.Dispose(disposing);
		}
	}
}
