/*
 * Hosts the curves editor in a collapsible color-correction panel: a curve editor, four channel
 * buttons that pick which curve (index 0 to 3) is edited, and buttons that save or load curve
 * files. Edits in the curve control rebuild that curve's table in CCInfo and, when the control
 * asks for it, redraw the image through Root.VFB. UpdateUI copies CCInfo's enabled flag and curves
 * into the controls while ignoreEvents is set, so the checkbox handler does not write them back or
 * redraw. Loading replaces CCInfo.CurvesInfo, then runs UpdateUI and a redraw; saving writes the
 * serialized bytes of CCInfo.CurvesInfo.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
    public class CurvesPanel : CollapsablePanel
    {
        internal CurveControl curveControl;

        MaxRadioButton btnM;
        MaxRadioButton btnR;
        MaxRadioButton btnG;
        MaxRadioButton btnB;
        MaxButton btnSave;
        MaxButton btnLoad;

        public CurvesPanel(CCHostForm owner)
            : base(owner)
        {
            Title = "Curves";

            ContentHeight = Dpi.Scale(80);

            ShowCheckbox = true;

            curveControl = new CurveControl();

            int sz = Dpi.Scale(20);
            int space = Dpi.Scale(22);

            // The curve area is offset by space on both axes, leaving room for the channel buttons
            // on the left and the title row on top.
            curveControl.Bounds = new Rectangle(space, space, Width - space - 2, Height - space);

            btnM = new MaxRadioButton(true);
            btnM.Checked = true;

            btnR = new MaxRadioButton(true);
            btnG = new MaxRadioButton(true);
            btnB = new MaxRadioButton(true);
            btnM.Text = "M";
            btnR.Text = "R";
            btnG.Text = "G";
            btnB.Text = "B";
           
            // The channel buttons stack downward from the curve area's top edge, each sz pixels
            // below the last.
            btnM.Bounds = new Rectangle(1, space, sz, sz);
            btnR.Bounds = new Rectangle(1, space + sz, sz, sz);
            btnG.Bounds = new Rectangle(1, space + sz * 2, sz, sz);
            btnB.Bounds = new Rectangle(1, space + sz * 3, sz, sz);

            btnSave = new MaxButton();
            btnLoad = new MaxButton();
            // Save and Load sit left of the inherited reset button on the title row; the right
            // anchor keeps them beside it when the panel resizes.
            btnSave.Bounds = new Rectangle(btnReset.Left - sz * 2, 0, sz, sz);
            btnLoad.Bounds = new Rectangle(btnReset.Left - sz, 0, sz, sz);
            btnSave.Click += new EventHandler(btnSave_Click);
            btnLoad.Click += new EventHandler(btnLoad_Click);

            btnLoad.Image = Root.IconProvider.GetIcon(MaxFileIcons.FileLoad_16);
            btnSave.Image = Root.IconProvider.GetIcon(MaxFileIcons.FileSave_16);
            btnSave.Anchor = btnLoad.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            owner.tooltip.SetControlTip(btnLoad, Resources.CCLoadCurves);
            owner.tooltip.SetControlTip(btnSave, Resources.CCSaveCurves);

            Controls.AddRange(new Control[] { curveControl, btnM, btnR, btnG, btnB, btnSave, btnLoad });

            curveControl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
          
            curveControl.Changed += new CurveControl.CurveChangedHandler(curveControl_Changed);
            // Button-to-curve mapping used by the handlers below: M is 0, R is 1, G is 2, B is 3.
            btnM.Click += new EventHandler(btnRGB_Click);
            btnR.Click += new EventHandler(btnR_Click);
            btnG.Click += new EventHandler(btnG_Click);
            btnB.Click += new EventHandler(btnB_Click);
        }

        protected override void OnCollapsedChanged()
        {
            // Base state changes run first, then both file buttons are forced visible whatever the
            // collapsed state.
            base.OnCollapsedChanged();
            //although some file open options don't change the panels states or positions
            //this seems more reliable
            btnSave.Visible = btnLoad.Visible = true;
        }

        internal override bool HasEffectOnImage
        {
            get
            {
                // Always true, so toggling the enabled checkbox always triggers a redraw.
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the changed curve's table in CCInfo; the image redraws only when updateImage
        /// is true.
        /// </summary>
        void curveControl_Changed(Curve c, bool updateImage)
        {
            // The table is rebuilt before any redraw, so the redraw uses the new curve.
            CCInfo.SetCurveLut(c.Index, c.Spline);
            if (updateImage)
            {
                Root.VFB.OnColorCorrectionChanged();
            }
        }

        void btnRGB_Click(object sender, EventArgs e)
        {
            curveControl.SetActiveCurve(0);
        }

        void btnR_Click(object sender, EventArgs e)
        {
            curveControl.SetActiveCurve(1);
        }

        void btnG_Click(object sender, EventArgs e)
        {
            curveControl.SetActiveCurve(2);
        }

        void btnB_Click(object sender, EventArgs e)
        {
            curveControl.SetActiveCurve(3);
        }

        protected override void OnBtnResetClicked()
        {
            curveControl.Reset();
        }

        protected override void  OnChkEnabledChanged(object sender, EventArgs e)
        {
            // Set by UpdateUI while it assigns chkEnabled.Checked, so loaded state is not echoed
            // back into CCInfo.
            if (ignoreEvents)
            {
                return;
            }
            // One checkbox value drives CCInfo.CurvesEnabled, the curve control and all four
            // channel buttons.
            CCInfo.CurvesEnabled = curveControl.Enabled = (btnM.Enabled = (btnR.Enabled = btnG.Enabled = btnB.Enabled = chkEnabled.Checked));
            if (HasEffectOnImage) Root.VFB.OnColorCorrectionChanged();
            base.OnChkEnabledChanged(sender, e);
        }

        internal override void UpdateUI()
        {
            // Guards OnChkEnabledChanged, which the chkEnabled.Checked assignment below can raise.
            ignoreEvents = true;
            base.UpdateUI();
            chkEnabled.Checked = (curveControl.Enabled = (btnM.Enabled = (btnR.Enabled = btnG.Enabled = btnB.Enabled = CCInfo.CurvesEnabled)));
            curveControl.ActiveCurvesInfo = CCInfo.CurvesInfo;
            ignoreEvents = false;
            base.UpdateUI();
        }

        /// <summary>
        /// Saves the curves file using the filename provided or opens a savefile dialog
        /// </summary>
        /// <param name="filename">full path file name</param>
        /// <returns>True if file saved or false to indicate an error</returns>
        internal bool SaveCurvesFile(string filename)
		{
            if (string.IsNullOrEmpty(filename))
            {
                // With no name given, a save dialog supplies one; a cancelled dialog leaves it
                // empty and the check below returns false.
                filename = Helpers.GetSaveFilename(FileCategory.Curves);
            }
            // A path whose folder does not exist returns false without attempting a write.
            if (string.IsNullOrEmpty(filename)
                || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filename)))
            {
                return false;
            }

            byte[] info = CCInfo.CurvesInfo.Serialize();
            // A read-only or locked file is an error too.
            try
            {
                System.IO.File.WriteAllBytes(filename, info);
            }
            catch
            {
                return false;
            }
            return true;
		}

        void btnSave_Click(object sender, EventArgs e)
        {
            // Null makes SaveCurvesFile ask for a name; its result is ignored here.
            SaveCurvesFile(null);
        }
       
        internal bool LoadCurvesFile(string filename)
        {
            //if no filename is specified let the user chose one
            if (string.IsNullOrEmpty(filename))
            {
                filename = Helpers.GetOpenFilename(FileCategory.Curves);
                if (string.IsNullOrEmpty(filename))
                {
                    return false;
                }
            }
            if (!System.IO.File.Exists(filename))
            {
                return false;
            }
            CurvesInfo ci = null;
            try
            {
                // FromFile reads fixed offsets such as byte 3, so a truncated file throws; that is
                // reported as an invalid curves file.
                ci = CurvesInfo.FromFile(filename);
            }
            catch
            {
                MessageBoxExt.ShowError(Resources.CurvesInfoInvalid);
                return false;
            }
            // Order matters: the curves are stored first, UpdateUI then shows them in the
            // controls, and only then is the image redrawn.
            CCInfo.CurvesInfo = ci;
            UpdateUI();
            Root.VFB.OnColorCorrectionChanged();
            return true;
        }

        void btnLoad_Click(object sender, EventArgs e)
        {
            // An empty name makes LoadCurvesFile show the open dialog.
            LoadCurvesFile(string.Empty);
        }
    }
}
