/*
 * Builds the collapsible panel for vignette and chromatic aberration settings. Each slider handler
 * copies its value into CCInfo and asks Root.VFB to refresh the color correction. UpdateUI does
 * the reverse: it pushes CCInfo into the controls with ignoreEvents set, so the handlers do not
 * write back. The pick button and the viewer's pick mode are kept in step both ways. A picked
 * point becomes the vignette offset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
    class LensPanel : CollapsablePanel
    {
        private CustomGroupBox grpVignette;
        private ParameterSlider sldIntensity;
        private ParameterSlider sldOffsetX;
        private ParameterSlider sldOffsetY;
        private ParameterSlider sldFalloff;
        private CheckButton chkPickOffset;
        private ChromaticAberrationSlider sldCA;

        
        public LensPanel(CCHostForm owner) : base(owner)
        {
            Title = Resources.VignettePanelTitle;

            ContentHeight = Dpi.Scale(105);

            this.sldIntensity = new ParameterSlider(0f, 10f, 0.01f, 0f, 0f, 1f);
            this.sldOffsetX = new ParameterSlider(-1f, 1f, 0.001f, 0f);
            this.sldOffsetY = new ParameterSlider(-1f, 1f, 0.001f, 0f);
            this.sldFalloff = new ParameterSlider(0f, 1f, 0.01f, 0f);
            this.sldCA = new ChromaticAberrationSlider(0f, 10f, 0.01f, 0f, 0f, 1f);
            this.chkPickOffset = new CheckButton() { Image = Root.IconProvider.GetIcon(84) };
            owner.tooltip.SetControlTip(chkPickOffset, Resources.VignettePanelPickOffset);

            this.grpVignette = new CustomGroupBox();

            // Text
            this.grpVignette.Text = Resources.VignettePanelVignette;
            this.sldIntensity.Text = Resources.VignettePanelIntensity;
            this.sldOffsetX.Text = Resources.VignettePanelOffsetX;
            this.sldOffsetY.Text = Resources.VignettePanelOffsetY;
            this.sldFalloff.Text = Resources.VignettePanelFalloff;
            this.sldCA.Text = Resources.VignettePanelCA;

            // Layout

            // group 1

            var rowSpacing = Dpi.Scale(20);
            // The group box sits below the panel's title area. Three slider rows plus spacing give
            // its height.
            var top = Dpi.Scale(24);
            int left;
            int margin;
            {
                margin = 8;
                // The inset keeps the full-width sliders inside the group box border.
                var inset = Dpi.Scale(14);
                left = 1;
                int end = ClientSize.Width - 3;

                var sliderHeight = rowSpacing - 1;

                // now layout the sliders.
                int width;
                // width is assigned inline here and then shrunk by inset for the full-width sliders
                // inside the group.
                this.grpVignette.Bounds = new Rectangle(left, top, width = end, sliderHeight * 3 + rowSpacing + 2);
                this.sldIntensity.Bounds = new Rectangle(margin, Dpi.Scale(15), width -= inset, sliderHeight);

                // Splits the row into two equal columns with room for the square pick button of
                // size rowSpacing after them.
                var col = width/2 - rowSpacing/2;
                this.sldOffsetX.Bounds = new Rectangle(margin, Dpi.Scale(15) + rowSpacing, col, sliderHeight);
                this.sldOffsetY.Bounds = new Rectangle(sldOffsetX.Bounds.Right , Dpi.Scale(15) +  rowSpacing, col, sliderHeight);
                // Falloff goes on the third row, directly under the offset row, at full inner
                // width.
                this.sldFalloff.Bounds = new Rectangle(margin, this.sldOffsetX.Bounds.Bottom+1, width, sliderHeight);
                this.chkPickOffset.Bounds = new Rectangle(sldOffsetY.Bounds.Right + 1, Dpi.Scale(15) + rowSpacing, rowSpacing, rowSpacing);

                // The chromatic aberration slider sits outside the group, just below it, and spans
                // the panel width.
                sldCA.Bounds = new Rectangle(left, grpVignette.Bottom + 3, end, sliderHeight);
                
            }


            // Anchors
            this.grpVignette.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // The offset sliders are anchored left only. OnSizeChanged recomputes their widths so
            // the two columns stay equal.
            this.sldOffsetX.Anchor =
                this.sldOffsetY.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            this.chkPickOffset.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // Add controls
            this.grpVignette.Controls.AddRange(new Control[] { this.sldIntensity, sldOffsetX, sldOffsetY, sldFalloff, chkPickOffset});


            this.sldIntensity.ValueChanged += sldIntensity_ValueChanged;
            this.sldOffsetX.ValueChanged += sldOffsetX_ValueChanged;
            this.sldOffsetY.ValueChanged += sldOffsetY_ValueChanged;
            this.sldFalloff.ValueChanged += sldFalloff_ValueChanged;
            chkPickOffset.CheckedChanged += ChkPickOffset_CheckedChanged;
            this.sldCA.ValueChanged += sldCA_ValueChanged;
            this.sldCA.ChannelsChanged += sldCA_ChannelsChanged;

            Root.VFB.PointPicked += VFB_PointPicked;
            Root.VFB.PickModeChanged += VFB_PickModeChanged;

            this.Controls.AddRange(new Control[] { this.grpVignette, this.sldCA });
        }
        #region Properties

        /// <summary>
        /// True when intensity or chromatic aberration differs from its default. Offsets and
        /// falloff alone do not count.
        /// </summary>
        internal override bool HasEffectOnImage
        {
            get
            {
                return this.sldIntensity.Value != this.sldIntensity.DefaultValue || this.sldCA.Value != this.sldCA.DefaultValue;
            }
        }

        #endregion
        #region Events

        private void ChkPickOffset_CheckedChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            // Turning the button off clears the viewer's pick mode, even if another mode was set
            // since.
            Root.VFB.PickMode = chkPickOffset.Checked ? PickCommandMode.VignetteCenter : PickCommandMode.None;
        }

        private void VFB_PickModeChanged(object sender, EventArgs e)
        {
            // The handler is detached while Checked is set. Otherwise this change would write
            // PickMode back to the viewer and start a loop.
            chkPickOffset.CheckedChanged -= ChkPickOffset_CheckedChanged;
            chkPickOffset.Checked = Root.VFB.PickMode == PickCommandMode.VignetteCenter;
            chkPickOffset.CheckedChanged += ChkPickOffset_CheckedChanged;
        }

        private void VFB_PointPicked(object sender, PointEventArgs e)
        {
            // Points picked for other pick modes are ignored.
            if (Root.VFB.PickMode != PickCommandMode.VignetteCenter)
                return;

            // The pixel position is turned into an offset from the image center. For example, X
            // 300 in a 1200-wide image gives 0.25 - 0.5 = -0.25.
            this.sldOffsetX.Value = (float)e.BitmapSpacePoint.X / e.BitmapSize.Width - .5f;
            this.sldOffsetY.Value = (float)e.BitmapSpacePoint.Y / e.BitmapSize.Height - .5f;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Layout is skipped until both offset sliders exist.
            if (this.sldOffsetX != null && this.sldOffsetY != null)
            {
                const int GroupSpacing = 8;

                var spacing = Dpi.Scale(20);
                var height = spacing - 1;
                // This repeats the constructor's column split. It uses the button's current width
                // in place of rowSpacing, which is the same after construction.
                var width = ClientSize.Width - Dpi.Scale(17);
                var col = width / 2 - chkPickOffset.Width / 2;

                var y = Dpi.Scale(15) + spacing;
                this.sldOffsetX.Bounds = new Rectangle(GroupSpacing, y, col, height);
                this.sldOffsetY.Bounds = new Rectangle(sldOffsetX.Bounds.Right, y, col, height);
            }
        }

        private void sldCA_ChannelsChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            CCInfo.ChromaticRed = sldCA.UseR;
            CCInfo.ChromaticGreen = sldCA.UseG;
            CCInfo.ChromaticBlue = sldCA.UseB;
            Root.VFB.OnColorCorrectionChanged();
        }

        private void sldCA_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            CCInfo.ChromaticAberration = this.sldCA.Value;
            Root.VFB.OnColorCorrectionChanged();
        }

        private void sldFalloff_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            CCInfo.VignetteFalloff = sldFalloff.Value;
            // A refresh is only requested while intensity is positive. At zero the value is still
            // stored and takes effect later, because sldIntensity_ValueChanged always refreshes.
            if (CCInfo.VignetteIntensity > 0)
                Root.VFB.OnColorCorrectionChanged();
        }

        private void sldOffsetY_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            CCInfo.VignetteOffsetY = sldOffsetY.Value;
            if (CCInfo.VignetteIntensity > 0)
                Root.VFB.OnColorCorrectionChanged();
        }

        private void sldOffsetX_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            CCInfo.VignetteOffsetX = sldOffsetX.Value;
            if (CCInfo.VignetteIntensity > 0)
                Root.VFB.OnColorCorrectionChanged();
        }

        private void sldIntensity_ValueChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            CCInfo.VignetteIntensity = this.sldIntensity.Value;
            // Intensity always triggers a refresh, including a change back to zero, so the
            // vignette can be removed.
            Root.VFB.OnColorCorrectionChanged();
        }

        #endregion
        #region Methods

        protected override void OnBtnResetClicked()
        {
            this.sldCA.ResetValue();
            this.sldIntensity.ResetValue();
            this.sldOffsetX.ResetValue();
            this.sldOffsetY.ResetValue();
            this.sldFalloff.ResetValue();
        }

        protected override void OnChkEnabledChanged(object sender, EventArgs e)
        {
            if (ignoreEvents)
                return;

            // The state is stored before the check, so HasEffectOnImage and the refresh see the
            // new enabled value.
            CCInfo.VignetteEnabled = this.chkEnabled.Checked;
            this.sldCA.Enabled = this.grpVignette.Enabled = this.chkEnabled.Checked;
            // Enabling or disabling only redraws when the panel's settings would change the image.
            if (HasEffectOnImage)
                Root.VFB.OnColorCorrectionChanged();
            base.OnChkEnabledChanged(sender, e);
        }

        internal override void UpdateUI()
        {
            // Setting slider values here raises their events. The flag makes those handlers return
            // without touching CCInfo or the viewer.
            ignoreEvents = true;

            this.sldIntensity.Value = CCInfo.VignetteIntensity;
            this.sldOffsetX.Value = CCInfo.VignetteOffsetX;
            this.sldOffsetY.Value = CCInfo.VignetteOffsetY;
            this.sldFalloff.Value = CCInfo.VignetteFalloff;

            this.sldCA.Value = CCInfo.ChromaticAberration;
            this.sldCA.UseR = CCInfo.ChromaticRed;
            this.sldCA.UseG = CCInfo.ChromaticGreen;
            this.sldCA.UseB = CCInfo.ChromaticBlue;

            // Setting chkEnabled here also relies on ignoreEvents, so OnChkEnabledChanged does not
            // refresh during the sync.
            this.grpVignette.Enabled = this.sldCA.Enabled = this.chkEnabled.Checked = CCInfo.VignetteEnabled;

            // The flag is cleared before the base call, so the base UpdateUI runs with normal
            // event handling.
            ignoreEvents = false;
            base.UpdateUI();
        }

        #endregion
    }
}
