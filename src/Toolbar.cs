/*
 * Builds and runs a custom toolbar laid over a host frame-buffer window. InitializeButtons creates
 * each button, label, dropdown and separator into the inherited controls list, and each control's
 * Click, Flyoff, RightClick or CtrlClick event calls a handler that drives Root services (VFB,
 * History, Settings, the host forms) or native exports of VFBPlus2.dlx. The VFBPlusActive switch
 * moves between the host's native controls, whose handles arrive through OriginalControls,
 * ShowOverlaysButton and ShowUIButton, and this toolbar's controls, which are painted only while
 * it is on, apart from the toggle and render buttons. Update and UpdateImageProperties re-read
 * rendering, history and window state to set each control's enabled, checked and visible flags.
 * They run again on settings changes, activation and mode switches.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VFBPlus2.Controls;
using System.IO;
using VFBPlus2.Settings;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using VFBPlus2.Stamper;

namespace VFBPlus2
{
    /// <summary>
    /// Adds the application's controls and handlers on top of ToolbarBase. InitializeButtons fills
    /// the inherited controls list once, and InitializeExternalApplicationsMenu later swaps the
    /// external-apps button in at its old list position.
    /// </summary>
    public class Toolbar : ToolbarBase
    {
        /// <summary>
        /// Side length in pixels of a full-size square button, for example 26 for a 24-pixel icon.
        /// As a field initializer it runs before any constructor body, so Root.IconProvider must
        /// already exist when a Toolbar is created.
        /// </summary>
        internal int btnSize = Root.IconProvider.IconSize + 2; // add 2px for the button border
        /// <summary>
        /// Native handles of the host's own toolbar controls, which SetOriginalButtonsVisible shows
        /// or hides as a group. Null until assigned and again after OnDestroy.
        /// </summary>
        nint[] originalControls;
        /// <summary>
        /// Handle of the host's native overlays check button. IntPtr.Zero means there is none, and
        /// then Update leaves btnShowOverlays' checked state unchanged.
        /// </summary>
        nint showOverlaysButton = IntPtr.Zero;
        /// <summary>
        /// Handle of the host's native show-UI check button. While it is IntPtr.Zero, Update hides
        /// btnShowUI.
        /// </summary>
        nint showUIButton = IntPtr.Zero;
        /// <summary>
        /// Backing field of VFBPlusActive, also read by painting (OnPrePaint, ShouldPaintControl)
        /// and by Update.
        /// </summary>
        bool vfbplusActive = false;
        /// <summary>
        /// Set by InitializeExternalApplicationsMenu. When true, the external-apps list has an
        /// extra entry at index 0, which shifts every configured app's menu index up by one.
        /// </summary>
        bool showPhotoshopButton;
        /// <summary>
        /// Swatch image for the custom background display mode, held as btnAlpha's image at index
        /// 9. UpdateCustomBGButton disposes the old one and builds a new one.
        /// </summary>
        Bitmap customBGIcon;

        // dll imports
        [DllImport("VFBPlus2.dlx")]
        static extern bool GetButtonChecked(nint hWnd);

        /// <summary>
        /// Starts a render at a fraction of the output size. btnRender_Click passes 1.0 down to
        /// 0.1.
        /// </summary>
        [DllImport("VFBPlus2.dlx")]
        static extern void InvokeQuickRender(float percentage);

        /// <summary>
        /// Fills a caller-sized buffer with a save path and sets a gamma value. btnSave_Flyoff
        /// passes a 512-character buffer and saves nothing when this returns false.
        /// </summary>
        [DllImport("VFBPlus2.dlx")]
        static extern bool GetImageSaveFilename(StringBuilder sb, ref float customGamma);

        /// <summary>
        /// Reports the full render output width and height, which SetRenderButtonTooltip scales for
        /// each size choice.
        /// </summary>
        [DllImport("VFBPlus2.dlx")]
        static extern void GetRenderOutputSize(ref int width, ref int height);

        /// <summary>
        /// btnViewport_Click treats a result of zero or less as failure and shows an error.
        /// </summary>
        [DllImport("VFBPlus2.dlx")]
        internal static extern int GrabViewport();

        /// <summary>
        /// Filled at the end of InitializeButtons with exactly btnToggle and btnRender, so its
        /// capacity of 2 matches.
        /// </summary>
        List<ToolbarControl> toggleControls;


        /// <summary>
        /// Turns VFBPlusActive on and off. Along with btnRender it is still painted while the
        /// custom toolbar is off.
        /// </summary>
        ToolbarButton btnToggle;
        ToolbarButton btnSave;
        ToolbarButton btnLoad;
        ToolbarButton btnClip;
        ToolbarButton btnViewport;
        ToolbarButton btnDelete;
        ToolbarButton btnExternalApps;
        ToolbarButton btnFilmstrip;
        ToolbarButton btnStamper;
        /// <summary>
        /// Display channel selector. DisplayModeChanged maps its SelectedIndex 0 to 9 to a
        /// DisplayChannel.
        /// </summary>
        internal ToolbarButton btnAlpha;
        ToolbarButton btnPixelAspect;
        internal ToolbarButton btnCompGuides;
        ToolbarButton btnCC;
        ToolbarButton btnAPrev;
        ToolbarButton btnANext;
        /// <summary>
        /// A/B split toggle. Flyoff indices 0 to 3 pick a SplitType, and index 4 swaps A and B.
        /// </summary>
        internal ToolbarButton btnSplit;
        ToolbarButton btnBPrev;
        ToolbarButton btnBNext;
        ToolbarButton btnPrefs;
        ToolbarButton btnShowOverlays;
        ToolbarButton btnShowUI;
        /// <summary>
        /// Quick-render button with five size choices. VFBPlusActive makes it a flyoff only while
        /// the custom toolbar is on.
        /// </summary>
        internal ToolbarButton btnRender;
        /// <summary>
        /// Lists the element names of image A. A selection sets VFB.ActiveElement.
        /// </summary>
        internal ToolbarDropdown ddlElements;
        /// <summary>
        /// One-based history index of image A, or 0 when history is empty.
        /// </summary>
        ToolbarLabel labIndexA;
        ToolbarLabel labIndexB;
        ToolbarButton btnTrackMouse;
        Font bigFont;
        Font smallFont;

        /// <summary>
        /// Assigning the handle the window already has does nothing. A new handle goes to the base
        /// and is followed by OnSizeChanged, so the controls are laid out for the new window.
        /// </summary>
        public override IntPtr Hwnd 
        { 
            set 
            {
                if (Handle != value)
                {
                    base.Hwnd = value;
                    OnSizeChanged();
                }
            } 
        }

        public bool VFBPlusActive
        {
            get
            {
                return vfbplusActive;
            }
            // A negative Root.LicenseState forces the state off whatever value is passed. Only -4
            // shows a message, and only once Root.Initialized is true, so other negative states
            // switch off without notice.
            internal set
            {
                if(Root.LicenseState < 0)
                {
                    if (Root.Initialized)
                        switch (Root.LicenseState)
                        {
                            case -4:
                                MessageBoxExt.ShowError(Resources.EULANotApproved);
                                break;
                        }
                    vfbplusActive = false;
                    return;
                }
                // The host's zoom is captured before MainWindow.Active and the other switches
                // change state. It is written back to VFB.Zoom below only when it is above 0, so a
                // 0 leaves the current zoom as it is.
                float originalZoom = 0;

                if (value == true)
                {
                    originalZoom = Root.MainWindow.GetOriginalZoom();
                }
                vfbplusActive = value;
                Root.MainWindow.Active = value;
                // Native controls are shown exactly when the custom toolbar is off, and the render
                // button acts as a flyoff only while it is on.
                SetOriginalButtonsVisible(!value);
                btnRender.IsFlyoff = value;
                Root.VFB.SetScrollbarsVisible(!value);

                if (value == true)
                {
                    if (originalZoom > 0)
                        Root.VFB.Zoom = originalZoom;

                    // Switching on copies the host's pan into VFB as a percentage and refreshes
                    // the title and child windows. Update runs last so the button states reflect
                    // the new mode.
                    Root.VFB.SetTranslationByPercentage(Root.VFB.GetOriginalTranslation());
                    Root.MainWindow.UpdateTitle();
                    Root.MainWindow.ShowChildren();
                    Update();
                }
                else
                {
                    // Switching off restores the host title, hands VFB's pan back to the host and
                    // hides the child windows.
                    Root.MainWindow.RestoreOriginalTitle();
                    Root.VFB.SetOriginalTranslation();
                    Root.MainWindow.HideChildren();
                }

                // Both branches refresh the CC and stamper icons and repaint. The script
                // notification goes out only when switching on.
                UpdateStamperandCCIcons();
                Root.VFB.Invalidate();
                Invalidate();

                if (value == true)
                    Root.ExecuteMaxScript("vfbPlus2Rol.vfbplusActiveChanged()");

            }
        }

        /// <summary>
        /// The getter returns the base field. Setting it re-syncs native button visibility with
        /// vfbplusActive, and then Update runs, which does nothing itself unless Active is true.
        /// </summary>
        public override bool Active 
        { 
            get 
            { 
                return active; 
            }
            set 
            {
                base.Active = value;
                SetOriginalButtonsVisible(!vfbplusActive);
                Update();
            } 
        }

        public nint[] OriginalControls
        {
            get { return originalControls; }
            set { originalControls = value; }
        }

        public nint ShowOverlaysButton
        {
            get { return showOverlaysButton; }
            set { showOverlaysButton = value; }
        }

        public nint ShowUIButton
        {
            get { return showUIButton; }
            set { showUIButton = value; }
        }

        /// <summary>
        /// The render tooltip is rebuilt on every hover because its text holds pixel sizes computed
        /// from the current output size. Other controls show their stored ActiveTooltip.
        /// </summary>
        protected override void OnMouseHover()
        {
            if (mouseOverControl == btnRender)
                SetRenderButtonTooltip(mouseOverControl.SelectedIndex);
            else if (mouseOverControl != null)
                toolTip.SetTip(mouseOverControl.ActiveTooltip);
        }

        /// <summary>
        /// While the custom toolbar is on, each visible control's rectangle is validated, which
        /// removes it from the window's pending update region after the base pre-paint step.
        /// </summary>
        protected override void OnPrePaint(Rectangle updateRect)
        {
            base.OnPrePaint(updateRect);
            if (vfbplusActive)
                foreach (ToolbarControl ctr in controls)
                    if (ctr.Visible)
                    {
                        OverridenWindow.RECT r = new OverridenWindow.RECT(ctr.Bounds);
                        OverridenWindow.ValidateRect(Handle, ref r);
                    }
        }

        /// <summary>
        /// Only visible controls are painted. With the custom toolbar off, only btnToggle and
        /// btnRender qualify, so the user can still switch it on or start a render.
        /// </summary>
        protected override bool ShouldPaintControl(ToolbarControl c)
        {
            return c.Visible && (vfbplusActive || c == btnToggle || c == btnRender);
        }

        /// <summary>
        /// The three host handles are dropped after the base teardown. SetOriginalButtonsVisible
        /// and Update test for null or IntPtr.Zero and then skip them.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            showOverlaysButton = IntPtr.Zero;
            showUIButton = IntPtr.Zero;
            originalControls = null;
        }

        internal int ButtonSize
        {
            get { return btnSize; }
        }

        private Bitmap GetIcon(int index)
        {
            return Root.IconProvider.GetIcon(index);
        }

        /// <summary>
        /// Order matters: UpdateCustomBGButton must build customBGIcon before InitializeButtons
        /// passes it to btnAlpha as the image for index 9.
        /// </summary>
        public Toolbar()
            : base()
        {
            UpdateCustomBGButton();

            InitializeButtons();

            // Sizes are scaled by DPI, for example 11 and 8 become 13.75 and 10 at a factor of
            // 1.25.
            bigFont = new Font(SystemFonts.DefaultFont.FontFamily, 11 * Dpi.DpiScalingFactor);
            smallFont = new Font(SystemFonts.DefaultFont.FontFamily, 8 * Dpi.DpiScalingFactor);

            // Settings changes refresh the button states, and main-window resizes trigger a new
            // layout.
            Root.SettingsChanged += new EventHandler(Root_SettingsChanged);
            Root.MainWindowSizeChanged += new EventHandler(Root_MainWindowSizeChanged);
        }

        void Root_MainWindowSizeChanged(object sender, EventArgs e)
        {
            OnSizeChanged();
        }

        void Root_SettingsChanged(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// In every ToolbarButton call here the image after the tooltip array is followed by one
        /// image per tooltip. Those later images are the EnabledImages indexed by SelectedIndex,
        /// which DisplayModeChanged and UpdateStamperandCCIcons rely on.
        /// </summary>
        private void InitializeButtons()
        {
            toggleControls = new List<ToolbarControl>(2);

            float dpiScalingFactor = Dpi.DpiScalingFactor;
            int size = btnSize;

            ToolbarAlignment left = ToolbarAlignment.Left;
            ToolbarAlignment right = ToolbarAlignment.Right;

            // toggle button
            btnToggle = new ToolbarButton(this, size, size, right, false, true, new string[] { Resources.btnToggleTT }, Root.IconProvider.GetIcon(IconType.Toggle), Root.IconProvider.GetIcon(IconType.Toggle));
            btnToggle.Click += new EventHandler<IndexEventArgs>(btnToggle_Click);
            controls.Add(btnToggle);

            // render button
            btnRender = new ToolbarButton(this, size, size, right, true, false, 
                new string[] { Resources.btnRenderTT1, Resources.btnRenderTT2, Resources.btnRenderTT3, Resources.btnRenderTT4, Resources.btnRenderTT5 },
                GetIcon(39),
                GetIcon(38), GetIcon(40), GetIcon(41), GetIcon(42), GetIcon(64) // 1,3/4,1/2,1/4,1/10
                );
            btnRender.Click += new EventHandler<IndexEventArgs>(btnRender_Click);
            btnRender.Flyoff += new EventHandler<IndexEventArgs>(btnRender_Flyoff);
            // btnToggle and btnRender use right alignment, and every other control is
            // left-aligned.
            controls.Add(btnRender);

            // save button
            btnSave = new ToolbarButton(this, size, size, left, true, false,
                new string[] { Resources.btnSaveTT1, Resources.btnSaveTT2, Resources.btnSaveTT3, Resources.btnSaveTT4 },
                GetIcon(17), GetIcon(16), GetIcon(44), GetIcon(65), GetIcon(82)
                );
            btnSave.Click += new EventHandler<IndexEventArgs>(btnSave_Click);
            btnSave.Flyoff += new EventHandler<IndexEventArgs>(btnSave_Flyoff);
            btnSave.Collapsible = false;
            controls.Add(btnSave);

            // load button
            btnLoad = new ToolbarButton(this, size, size, left, true, false, 
                new string[] { Resources.btnLoadTT, Resources.btnLoadVfbTT },
                GetIcon(33), GetIcon(32), GetIcon(72)
                );
            btnLoad.Click += new EventHandler<IndexEventArgs>(btnLoad_Click);
            btnLoad.Flyoff += new EventHandler<IndexEventArgs>(btnLoad_Flyoff);
            btnLoad.Collapsible = false;
            controls.Add(btnLoad);

            // clip button
            btnClip = new ToolbarButton(this, size, size, left, true, false,
                new string[] { Resources.btnClipTT1, Resources.btnClipTT2 },
                GetIcon(22), GetIcon(21), GetIcon(23)
                );
            btnClip.Click += new EventHandler<IndexEventArgs>(btnClip_Click);
            btnClip.Flyoff += new EventHandler<IndexEventArgs>(btnClip_Flyoff);
            btnClip.Collapsible = false;
            controls.Add(btnClip);

            // viewport grab button
            btnViewport = new ToolbarButton(this, size, size, left, false, false,
                new string[] { Resources.btnGrab },
                GetIcon(35), GetIcon(34)
                );
            btnViewport.Click += new EventHandler<IndexEventArgs>(btnViewport_Click);
            btnViewport.Collapsible = false;
            // btnViewport is added just before InitializeExternalApplicationsMenu, whose first run
            // appends btnExternalApps right after it.
            controls.Add(btnViewport);

            // external applications
            InitializeExternalApplicationsMenu();

            // seprarator
            controls.Add(new ToolbarSeparator(this, ToolbarAlignment.Left));

            // clear history
            btnDelete = new ToolbarButton(this, size, size, left, true, false, new string[] { Resources.btnDeleteTT1, Resources.btnDeleteTT2 }, GetIcon(19), GetIcon(18), GetIcon(20));
            btnDelete.Click += new EventHandler<IndexEventArgs>(btnDelete_Click);
            btnDelete.Flyoff += new EventHandler<IndexEventArgs>(btnDelete_Flyoff);
            btnDelete.Collapsible = false;
            controls.Add(btnDelete);

            // seprarator
            controls.Add(new ToolbarSeparator(this, ToolbarAlignment.Left));

            // Arrow buttons are 85% of full width, truncated. For example a size of 26 gives 22
            // (from 22.1).
            int smallWidth = (int)(size * .85);

            // A prev
            btnAPrev = new ToolbarButton(this, smallWidth, size, left, false, false,
                new string[] { Resources.btnPrevTT },
                GetIcon(4), GetIcon(0));
            btnAPrev.Click += new EventHandler<IndexEventArgs>(btnAPrev_Click);
            // Right-click jumps A to the first entry, and right-click on btnANext jumps to the
            // last.
            btnAPrev.RightClick += new EventHandler<IndexEventArgs>(btnAPrev_RightClick);
            btnAPrev.Collapsible = false;
            controls.Add(btnAPrev);

            // A index
            int idxWidth = (int)(6 * 3 * dpiScalingFactor);
            // Index labels are 18 pixels scaled by DPI and truncated, for example 22 at 1.25 (from
            // 22.5).
            labIndexA = new ToolbarLabel(this, idxWidth, size, ToolbarAlignment.Left);
            controls.Add(labIndexA);

            // A next
            btnANext = new ToolbarButton(this, smallWidth, size, left, false, false, new string[] { Resources.btnNextTT },
                GetIcon(5), GetIcon(1));
            btnANext.Click += new EventHandler<IndexEventArgs>(btnANext_Click);
            btnANext.RightClick += new EventHandler<IndexEventArgs>(btnANext_RightClick);
            btnANext.Collapsible = false;
            controls.Add(btnANext);

            // AB Switch
            btnSplit = new ToolbarButton(this, size, size, left, true, true,
                new string[] { Resources.btnSplitTT1, Resources.btnSplitTT2, Resources.btnSplitTT3, Resources.btnSplitTT4, Resources.btnSplitTT5 },
                GetIcon(8), GetIcon(7), GetIcon(6), GetIcon(57), GetIcon(58), GetIcon(59));
            // Clicking only switches split mode on or off. The split type comes from the flyoff.
            btnSplit.Click += new EventHandler<IndexEventArgs>(btnSplit_Click);
            btnSplit.Flyoff += new EventHandler<IndexEventArgs>(btnSplit_Flyoff);
            btnSplit.Collapsible = false;
            controls.Add(btnSplit);


            // B prev
            btnBPrev = new ToolbarButton(this, smallWidth, size, left, false, false, 
                new string[] { Resources.btnPrevBTT },
                GetIcon(4), GetIcon(2));
            btnBPrev.Click += new EventHandler<IndexEventArgs>(btnBPrev_Click);
            btnBPrev.RightClick += new EventHandler<IndexEventArgs>(btnBPrev_RightClick);
            btnBPrev.Collapsible = false;
            controls.Add(btnBPrev);

            // B index
            labIndexB = new ToolbarLabel(this, idxWidth, size, ToolbarAlignment.Left);
            // The B arrows and label are hidden until split mode is on (UpdateImageProperties).
            controls.Add(labIndexB);

            // B next
            btnBNext = new ToolbarButton(this, smallWidth, size, left, false, false, 
                new string[] { Resources.btnNextBTT },
                GetIcon(5), GetIcon(3));
            btnBNext.Click += new EventHandler<IndexEventArgs>(btnBNext_Click);
            btnBNext.RightClick += new EventHandler<IndexEventArgs>(btnBNext_RightClick);
            btnBNext.Collapsible = false;
            controls.Add(btnBNext);

            // RGBA
            btnAlpha = new ToolbarButton(this, size, size, left, true, false,
                new string[] { Resources.btnAlphaTT1, Resources.btnAlphaTT2, Resources.btnAlphaTT3, Resources.btnAlphaTT4,
                               Resources.btnAlphaTT8, Resources.btnAlphaTT5, Resources.btnAlphaTT9, Resources.btnAlphaTT6,
                               Resources.btnAlphaTT10, Resources.btnAlphaTT7, },
                GetIcon(48),
                GetIcon(9), GetIcon(10), GetIcon(11),
                GetIcon(60), GetIcon(68), // red, red intensity
                GetIcon(61), GetIcon(69), // green, green intensity
                GetIcon(62), GetIcon(70), // blue, blue intensity
                customBGIcon
                );
            // Main click toggles between two modes, and the flyoff picks any of the ten.
            btnAlpha.Click += new EventHandler<IndexEventArgs>(btnAlpha_Click);
            btnAlpha.Flyoff += new EventHandler<IndexEventArgs>(btnAlpha_Flyoff);
            controls.Add(btnAlpha);

            // pixel aspect
            btnPixelAspect = new ToolbarButton(this, size, size, left, false, true,
                new string[] { Resources.btnPARTT, Resources.btnPARTT }, GetIcon(45), 
                GetIcon(45), GetIcon(47)
                );
            // The pixel-aspect state is stored in Settings on each click and read back by Update.
            btnPixelAspect.Click += new EventHandler<IndexEventArgs>(btnPixelAspect_Click);
            controls.Add(btnPixelAspect);

            // guides
            btnCompGuides = new ToolbarButton(this, size, size, left, true, true,
                new string[] { Resources.btnGuidesTT2, Resources.btnGuidesTT3, Resources.btnGuidesTT4 }, GetIcon(81),
                GetIcon(78), GetIcon(79), GetIcon(80)
                );
            btnCompGuides.Click += new EventHandler<IndexEventArgs>(btnCompGuides_Click);
            btnCompGuides.Flyoff += new EventHandler<IndexEventArgs>(btnCompGuides_Flyoff);
            controls.Add(btnCompGuides);

            // elements
            int ddlWidth = (int)(65.0f * dpiScalingFactor);
            // 65 pixels wide scaled by DPI. Its titles are filled later by UpdateImageProperties
            // from image A's element names.
            ddlElements = new ToolbarDropdown(this, ddlWidth, size, left, true, false, Resources.btnElementsTT);
            ddlElements.ImmediateFlyoff = true;
            ddlElements.Flyoff += new EventHandler<IndexEventArgs>(ddlElements_Flyoff);
            controls.Add(ddlElements);

            // separator
            controls.Add(new ToolbarSeparator(this, ToolbarAlignment.Left));

            // cc button
            btnCC = new ToolbarButton(this, size, size, left, false, true, new string[] { Resources.btnCCTT }, GetIcon(49), GetIcon(28), GetIcon(28));
            btnCC.Click += new EventHandler<IndexEventArgs>(btnCC_Click);
            // Ctrl-click calls CCHostForm.Toggle and then refreshes the icon, which reflects
            // CCHostForm.AnyEnabled.
            btnCC.CtrlClick += new EventHandler<IndexEventArgs>(btnCC_CtrlClick);
            controls.Add(btnCC);

            // stamper button
            btnStamper = new ToolbarButton(this, size, size, left, false, true, new string[] { Resources.btnStamperTT }, GetIcon(50), GetIcon(36), GetIcon(36));
            btnStamper.Click += new EventHandler<IndexEventArgs>(btnStamper_Click);
            btnStamper.CtrlClick += new EventHandler<IndexEventArgs>(btnStamper_CtrlClick);
            controls.Add(btnStamper);

            // filmstrip button
            btnFilmstrip = new ToolbarButton(this, size, size, left, false, true, new string[] { Resources.btnFilmStripTT }, GetIcon(73), GetIcon(29), GetIcon(29));
            btnFilmstrip.Click += new EventHandler<IndexEventArgs>(btnFilmstrip_Click);
            controls.Add(btnFilmstrip);

            // overlays button
            btnShowOverlays = new ToolbarButton(this, size, size, left, false, true, new string[] { Resources.btnOverlayTT },
                GetIcon(46), GetIcon(46)
                );
            btnShowOverlays.Click += new EventHandler<IndexEventArgs>(btnShowOverlays_Click);
            controls.Add(btnShowOverlays);

            // show ui button
            btnShowUI = new ToolbarButton(this, size, size, left, false, true, new string[] { Resources.btnShowUITT }, GetIcon(43), GetIcon(43));
            btnShowUI.Click += new EventHandler<IndexEventArgs>(btnShowUI_Click);
            controls.Add(btnShowUI);

            // preferences button
            btnPrefs = new ToolbarButton(this, size, size, left, true, false, new string[] { Resources.btnPrefs, Resources.btnBatch, Resources.btnHelp }, GetIcon(26), GetIcon(25), GetIcon(67), GetIcon(71));
            btnPrefs.Click += new EventHandler<IndexEventArgs>(btnPrefs_Click);
            btnPrefs.Flyoff += new EventHandler<IndexEventArgs>(btnPrefs_Flyoff);
            controls.Add(btnPrefs);

            // seprarator
            controls.Add(new ToolbarSeparator(this, ToolbarAlignment.Left));

            // track mouse button
            btnTrackMouse = new ToolbarButton(this, size, size, left, false, true, new string[] { "Track mouse while rendering (V-Ray only)"}, GetIcon(100), GetIcon(100));
            // Update shows this button only when MouseTracking.Supported is true.
            btnTrackMouse.Click += new EventHandler<IndexEventArgs>(btnTrackMouse_Click);
            controls.Add(btnTrackMouse);

            // store buttons that are always visible
            toggleControls.AddRange(new ToolbarControl[] { btnToggle, btnRender });
        }

        /// <summary>
        /// Rebuilds the apps button from the current settings and lays the toolbar out again, since
        /// the number of entries may have changed.
        /// </summary>
        internal void UpdateExternalApplicationsMenu()
        {
            InitializeExternalApplicationsMenu();
            PerformLayout();
        }

        /// <summary>
        /// Builds parallel icon and name lists: configured apps first, then the showPhotoshopButton
        /// entry inserted at index 0, then a configuration entry always last. For example two apps
        /// plus that entry give 0 editor, 1 and 2 apps, 3 configure.
        /// </summary>
        private void InitializeExternalApplicationsMenu()
        {
            ExternalApplication[] apps = Root.Settings.Apps;
            int appCount = apps.Length;
            var appIcons = new List<Bitmap>(appCount);
            var appNames = new List<string>(appCount);
            for (int i = 0; i < appCount; i++)
            {
                appIcons.Add(apps[i].GenerateIcon());
                appNames.Add(Resources.btnPSTT1 + apps[i].Name);
            }
            // The editor entry needs the setting on, PhotoshopDetector.Installed, and a file icon
            // that loads. A failed icon load is logged and the entry is left out.
            showPhotoshopButton = Root.Settings.showPhotoshopIfAvailable && PhotoshopDetector.Installed;
            if (showPhotoshopButton)
            {
                Bitmap psIcon = null;
                try
                {
                    psIcon = Root.IconProvider.GetFileIcon(PhotoshopDetector.PhotoshopExe);
                }
                catch (Exception e)
                {
                    Logger.Log("Failed to initialize Photoshop icon. Exception: " + e.Message);
                    showPhotoshopButton = false;
                }
                if (showPhotoshopButton)
                {
                    appIcons.Insert(0, psIcon);
                    appNames.Insert(0, Resources.btnPSTT2);
                }
            }

            appIcons.Add(GetIcon(12));
            appNames.Add(Resources.btnPSTT3);

            // On a rebuild the old button is removed from its list position with its handlers
            // detached, and the new one is inserted there. On the first call appIndex stays -1 and
            // the button is appended.
            int appIndex = -1;
            if (btnExternalApps != null && controls.Contains(btnExternalApps))
            {
                appIndex = controls.IndexOf(btnExternalApps);
                controls.Remove(btnExternalApps);
                btnExternalApps.Click -= btnExternalApps_Click;
                btnExternalApps.Flyoff -= btnExternalApps_Flyoff;
            }
            // The default image is the editor icon when that entry exists, otherwise a fixed icon.
            btnExternalApps = new ToolbarButton(
                    this, btnSize, btnSize, ToolbarAlignment.Left, true, false, appNames.ToArray(),
                    showPhotoshopButton ? appIcons[0] : GetIcon(63), appIcons.ToArray()
                );
            btnExternalApps.Click += new EventHandler<IndexEventArgs>(btnExternalApps_Click);
            btnExternalApps.Flyoff += new EventHandler<IndexEventArgs>(btnExternalApps_Flyoff);
            btnExternalApps.Collapsible = false;

            // lastUsedApp is restored only when it is below the configuration entry's index. For
            // example with four entries the values 0 to 2 are kept.
            if (Root.Settings.lastUsedApp < btnExternalApps.EnabledImages.Length - 1)
                btnExternalApps.SelectedIndex = Root.Settings.lastUsedApp;

            if (appIndex == -1)
                controls.Add(btnExternalApps);
            else
                controls.Insert(appIndex, btnExternalApps);
        }

        /// <summary>
        /// Maps indices 0 to 4 to the fractions 1.0, 0.75, 0.5, 0.25 and 0.1, the same scales
        /// SetRenderButtonTooltip displays.
        /// </summary>
        void btnRender_Click(object sender, EventArgs e)
        {
            switch (btnRender.SelectedIndex)
            {
                default: return; // do nothing if render icon type invalid
                case 0: InvokeQuickRender(1.0f); break;
                case 1: InvokeQuickRender(0.75f); break;
                case 2: InvokeQuickRender(0.5f); break;
                case 3: InvokeQuickRender(0.25f); break;
                case 4: InvokeQuickRender(0.1f); break;
            }
        }

        /// <summary>
        /// Picking a size from the flyoff renders at once at the newly selected index.
        /// </summary>
        void btnRender_Flyoff(object sender, EventArgs e)
        {
            btnRender_Click(sender, e);
        }

        /// <summary>
        /// The settings dialog is modal. The script call after it runs only while the custom
        /// toolbar is on.
        /// </summary>
        void btnPrefs_Click(object sender, EventArgs e)
        {
            using (var frm = new SettingsForm())
            {
                frm.ShowDialog();
            }
            if (VFBPlusActive)
                Root.ExecuteMaxScript("vfbPlus2Rol.postRendererChange()");
        }

        /// <summary>
        /// Batch and help are one-off actions, so the selection goes back to 0 and the main click
        /// opens settings again. A failed browser launch is shown as an error rather than thrown.
        /// </summary>
        void btnPrefs_Flyoff(object sender, EventArgs e)
        {
            switch (btnPrefs.SelectedIndex)
            {
                case 0: btnPrefs_Click(this, EventArgs.Empty); break;
                case 1:
                    using (BatchApplyCC frm = new BatchApplyCC())
                    {
                        frm.ShowDialog(Root.MainWindow.Wrapper);
                    }
                    btnPrefs.SelectedIndex = 0;
                    break;
                case 2:
                    try
                    {
                        System.Diagnostics.Process.Start("http://www.docs-site.example/VFBPlusHelp/");
                    }
                    catch (Exception ex)
                    {
                        MessageBoxExt.ShowError("Failed to launch website. Exception: " + ex.ToString());
                    }
                    btnPrefs.SelectedIndex = 0;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Sends button-down with wParam 1 (MK_LBUTTON) and then button-up to the native control,
        /// so it receives a complete left click.
        /// </summary>
        private void SetCheckButtonState(nint hwnd, bool state)
        {
            const int WM_LBUTTONDOWN = 0x0201;
            const int WM_LBUTTONUP = 0x0202;
            OverridenWindow.SendMessage(hwnd, WM_LBUTTONDOWN, new IntPtr(1), IntPtr.Zero);
            OverridenWindow.SendMessage(hwnd, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// The native overlays button is clicked to match, and VFB overlay drawing follows the
        /// custom button's checked state.
        /// </summary>
        void btnShowOverlays_Click(object sender, EventArgs e)
        {
            SetCheckButtonState(showOverlaysButton, btnShowOverlays.IsChecked);
            Root.VFB.ShowUIOverlays = btnShowOverlays.IsChecked;
        }

        /// <summary>
        /// After clicking the native show-UI button, the main window recomputes its size-dependent
        /// layout.
        /// </summary>
        void btnShowUI_Click(object sender, EventArgs e)
        {
            SetCheckButtonState(showUIButton, btnShowUI.IsChecked);
            Root.MainWindow.OnSizeChanged();
        }

        void btnSplit_Click(object sender, EventArgs e)
        {
            Root.VFB.SplitActive = btnSplit.IsChecked;
        }

        /// <summary>
        /// Indices 0 to 3 set the split type. Index 4 swaps A and B and then points the selection
        /// back at the current type, since a swap is an action and not a mode. In every case
        /// SplitActive then follows the checked state and the A/B controls are refreshed.
        /// </summary>
        void btnSplit_Flyoff(object sender, EventArgs e)
        {
            switch (btnSplit.SelectedIndex)
            {
                case 0: Root.VFB.SplitType = SplitType.Vertical; break;
                case 1: Root.VFB.SplitType = SplitType.Horizontal; break;
                case 2: Root.VFB.SplitType = SplitType.CompositeBA; break;
                case 3: Root.VFB.SplitType = SplitType.CompositeAB; break;
                case 4:
                    Root.VFB.SwapAB();
                    // For example after a swap with SplitType.CompositeAB the selection becomes 3,
                    // and any unlisted type falls back to 0.
                    btnSplit.SelectedIndex =
                        (Root.VFB.SplitType == SplitType.Vertical) ? 0 :
                        (Root.VFB.SplitType == SplitType.Horizontal) ? 1 :
                        (Root.VFB.SplitType == SplitType.CompositeBA) ? 2 :
                        (Root.VFB.SplitType == SplitType.CompositeAB) ? 3 :
                        0
                        ;
                    break;
            }
            Root.VFB.SplitActive = btnSplit.IsChecked;
            UpdateImageProperties();
        }

        /// <summary>
        /// The Enabled check lets other code call this directly without stepping past the last
        /// entry, because UpdateImageProperties disables the button at the end of history.
        /// </summary>
        internal void btnANext_Click(object sender, EventArgs e)
        {
            if (!btnANext.Enabled)
                return;
            Root.History.SetA(IndexType.Next);
        }


        internal void btnAPrev_Click(object sender, EventArgs e)
        {
            if (!btnAPrev.Enabled)
                return;
            Root.History.SetA(IndexType.Previous);
        }

        /// <summary>
        /// Right-click jumps A to the last history entry.
        /// </summary>
        private void btnANext_RightClick(object sender, EventArgs e)
        {
            Root.History.SetA(IndexType.Last);
        }

        private void btnAPrev_RightClick(object sender, EventArgs e)
        {
            Root.History.SetA(IndexType.First);
        }

        /// <summary>
        /// Steps B through history with IndexType values, like the A handlers.
        /// </summary>
        internal void btnBNext_Click(object sender, EventArgs e)
        {
            Root.History.SetB(IndexType.Next);
        }

        internal void btnBPrev_Click(object sender, EventArgs e)
        {
            Root.History.SetB(IndexType.Previous);
        }

        private void btnBNext_RightClick(object sender, EventArgs e)
        {
            Root.History.SetB(IndexType.Last);
        }

        private void btnBPrev_RightClick(object sender, EventArgs e)
        {
            Root.History.SetB(IndexType.First);
        }

        /// <summary>
        /// Visibility follows the checked state. DoEvents then processes pending window messages so
        /// the show or hide takes effect before the handler returns.
        /// </summary>
        void btnCC_Click(object sender, EventArgs e)
        {
            if (btnCC.IsChecked)
                Root.CCHostForm.Show();
            else
                Root.CCHostForm.Hide();
            Application.DoEvents();
        }

        /// <summary>
        /// Calls CCHostForm.Toggle, then refreshes both icons because the CC icon depends on
        /// CCHostForm.AnyEnabled.
        /// </summary>
        void btnCC_CtrlClick(object sender, IndexEventArgs e)
        {
            Root.CCHostForm.Toggle();
            UpdateStamperandCCIcons();
        }

        /// <summary>
        /// Indices run opaque, checker, mask, then red, green and blue each followed by its
        /// intensity variant, then custom color at 9. Any other index returns without touching
        /// DisplayType.
        /// </summary>
        private void DisplayModeChanged()
        {
            switch (btnAlpha.SelectedIndex)
            {
                default: return;
                case 0: Root.VFB.DisplayType = DisplayChannel.Opaque; break;
                case 1: Root.VFB.DisplayType = DisplayChannel.Checker; break;
                case 2: Root.VFB.DisplayType = DisplayChannel.Mask; break;
                case 3: Root.VFB.DisplayType = DisplayChannel.Red; break;
                case 4: Root.VFB.DisplayType = DisplayChannel.RedIntensity; break;
                case 5: Root.VFB.DisplayType = DisplayChannel.Green; break;
                case 6: Root.VFB.DisplayType = DisplayChannel.GreenIntensity; break;
                case 7: Root.VFB.DisplayType = DisplayChannel.Blue; break;
                case 8: Root.VFB.DisplayType = DisplayChannel.BlueIntensity; break;
                case 9:
                    Root.VFB.DisplayType = DisplayChannel.Color;
                    Color col = Root.Settings.customBGColor;
                    Color originalCol = col;
                    // The picker's callback applies each interim color live and repaints the frame
                    // buffer. On OK the picked color is kept, and on cancel the color from before
                    // the dialog is restored.
                    if (Helpers.PickColor(ref col, Point.Empty, "Select BG color", delegate(byte r, byte g, byte b)
                    {
                        Root.Settings.customBGColor = Color.FromArgb(r, g, b);
                        Root.VFB.Invalidate();
                    }))
                    {
                        Root.Settings.customBGColor = col;
                    }
                    else
                    {
                        Root.Settings.customBGColor = originalCol;
                    }
                    // A new swatch is built from the final color and written into image slot 9 so
                    // the button shows it.
                    UpdateCustomBGButton();
                    btnAlpha.EnabledImages[9] = customBGIcon;
                    break;
            }
        }

        /// <summary>
        /// Ignored while btnAlpha is disabled, which Update does when history is empty. Modes 0 to
        /// 9 match DisplayModeChanged, so for example 9 opens the color picker.
        /// </summary>
        internal void ChangeDisplayMode(int mode)
        {
            if (!btnAlpha.Enabled)
                return;
            if (mode < 0 || mode > 9)
                throw new ArgumentOutOfRangeException("mode must be between 0 and 9");
            btnAlpha.SelectedIndex = mode;
            DisplayModeChanged();
        }

        void btnAlpha_Flyoff(object sender, EventArgs e)
        {
            DisplayModeChanged();
        }

        /// <summary>
        /// Main click goes from index 0 to 2 and from any other index back to 0.
        /// </summary>
        void btnAlpha_Click(object sender, EventArgs e)
        {
            btnAlpha.SelectedIndex = (btnAlpha.SelectedIndex == 0) ? 2 : 0;
            DisplayModeChanged();
        }

        /// <summary>
        /// The stamper form is closed when unchecked, while the CC form is hidden. DoEvents lets
        /// the change take effect at once.
        /// </summary>
        void btnStamper_Click(object sender, EventArgs e)
        {
            if (btnStamper.IsChecked)
                Root.StamperForm.Show();
            else
                Root.StamperForm.Close();
            Application.DoEvents();
        }

        /// <summary>
        /// Calls StamperForm.Toggle, then refreshes both icons because the stamper icon depends on
        /// VFB.StampingInfo.Active.
        /// </summary>
        void btnStamper_CtrlClick(object sender, IndexEventArgs e)
        {
            Root.StamperForm.Toggle();
            UpdateStamperandCCIcons();
        }

        /// <summary>
        /// Index 1 is the checked image. The setting is saved at once so it persists.
        /// </summary>
        void btnPixelAspect_Click(object sender, EventArgs e)
        {
            btnPixelAspect.SelectedIndex = (btnPixelAspect.IsChecked) ? 1 : 0;
            Root.Settings.ShowPAR = btnPixelAspect.IsChecked;
            Root.Settings.Save();
        }

        /// <summary>
        /// UpdateWidths runs right after the host form is shown.
        /// </summary>
        void btnFilmstrip_Click(object sender, EventArgs e)
        {
            if (btnFilmstrip.IsChecked)
            {
                Root.FilmStripHostForm.Show();
                Root.FilmStrip.UpdateWidths();
            }
            else
                Root.FilmStripHostForm.Hide();
            Application.DoEvents();
        }

        /// <summary>
        /// index refers to Settings.Apps, not the button's menu index. Any launch exception becomes
        /// an error box naming the app, so the caller carries on.
        /// </summary>
        private void LaunchApplication(int index)
        {
            ExternalApplication extApp = Root.Settings.Apps[index];
            try
            {
                extApp.Launch(Root.VFB.ImageA);
            }
            catch
            {
                MessageBoxExt.ShowMessage(string.Format(Resources.toolbarAppFailed, extApp.Name), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the settings dialog with argument 6, then runs the same script call as activation.
        /// </summary>
        private void ConfigureNewApp()
        {
            using (var frm = new SettingsForm(6))
            {
                frm.ShowDialog();
            }
            Root.ExecuteMaxScript("vfbPlus2Rol.vfbplusActiveChanged()"); // force toolbar update
        }

        /// <summary>
        /// Writes settings only when the value changes, so repeated launches of the same app do not
        /// save each time.
        /// </summary>
        private void SetLastUsedAppIndex(int index)
        {
            if (Root.Settings.lastUsedApp != index)
            {
                Root.Settings.lastUsedApp = index;
                Root.Settings.Save();
            }
        }

        /// <summary>
        /// Index 0 launches the editor entry when present, otherwise Apps[0], or opens
        /// configuration when no apps exist. The last index also opens configuration. Other indices
        /// are turned into Apps indices by subtracting 1 when the editor entry exists, for example
        /// menu index 2 launches Apps[1].
        /// </summary>
        void btnExternalApps_Click(object sender, EventArgs e)
        {
            if (btnExternalApps.SelectedIndex == 0)
            {
                if (showPhotoshopButton)
                {
                    // The editor is launched through a temporary command-line app entry with
                    // Extension PSD, handed image A.
                    ExternalApplication extApp = new ExternalApplication();
                    extApp.AppType = ExternalAppType.Commandline;
                    extApp.Path = PhotoshopDetector.PhotoshopExe;
                    extApp.Extension = "PSD";
                    try
                    {
                        extApp.Launch(Root.VFB.ImageA);
                    }
                    catch(Exception ex)
                    {
                        MessageBoxExt.ShowError(Resources.toolbarPSError + ": " + ex.ToString());
                    }
                    SetLastUsedAppIndex(0);
                }
                else if (Root.Settings.Apps.Length > 0)
                {
                    LaunchApplication(0);
                    SetLastUsedAppIndex(0);
                }
                else
                {
                    ConfigureNewApp(); // if there are no apps assigned, always open the settings window when clicked
                }
                return;
            }
            else if (btnExternalApps.SelectedIndex == btnExternalApps.EnabledImages.Length - 1)
            {
                ConfigureNewApp();
                return;
            }

            int appIndex = showPhotoshopButton ? btnExternalApps.SelectedIndex - 1 : btnExternalApps.SelectedIndex;

            // An index past the image list resets the selection to 0 and launches nothing.
            if (appIndex >= btnExternalApps.EnabledImages.Length)
            {
                btnExternalApps.SelectedIndex = 0;
                return;
            }

            // Stores the menu index, not the Apps index, matching how
            // InitializeExternalApplicationsMenu restores it.
            SetLastUsedAppIndex(btnExternalApps.SelectedIndex);

            LaunchApplication(appIndex);
        }

        /// <summary>
        /// The configuration entry is handled here directly, and every other choice goes through
        /// the click path.
        /// </summary>
        void btnExternalApps_Flyoff(object sender, EventArgs e)
        {
            if(btnExternalApps.SelectedIndex == btnExternalApps.EnabledImages.Length - 1) // config button
            {
                ConfigureNewApp();
                return;
            }

            btnExternalApps_Click(sender, e);
        }

        /// <summary>
        /// With the warning on, deleting needs OK. Unticking show-again (returned through
        /// showAgain) turns the warning off and saves that. With the warning off, the current entry
        /// is deleted without a prompt.
        /// </summary>
        void btnDelete_Click(object sender, EventArgs e)
        {
            if (Root.Settings.ShowDeleteWarning)
            {
                bool showAgain = true;
                DialogResult result = MessageBoxExt.ShowMessage(Resources.DeleteImage, ref showAgain, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    Root.History.DeleteCurrentEntry();
                    if (Root.Settings.ShowDeleteWarning && !showAgain)
                    {
                        Root.Settings.ShowDeleteWarning = false;
                        Root.Settings.Save();
                        return;
                    }
                }
            }
            else
            {
                Root.History.DeleteCurrentEntry();
            }
        }

        /// <summary>
        /// Index 1 clears all history and resets the selection, so the main click deletes a single
        /// entry again. Every other index deletes the current entry.
        /// </summary>
        void btnDelete_Flyoff(object sender, EventArgs e)
        {
            switch (btnDelete.SelectedIndex)
            {
                case 1: Root.History.DeleteAllEntries(false); btnDelete.SelectedIndex = 0; break;
                default: btnDelete_Click(sender, e); break;
            }
        }

        /// <summary>
        /// Grab the viewport
        /// </summary>
        void btnViewport_Click(object sender, EventArgs e)
        {
            // The wait cursor covers the blocking native grab.
            Cursor.Current = Cursors.WaitCursor;
            int result = GrabViewport();
            Cursor.Current = Cursors.Arrow;
            if(result <= 0)
            {
                MessageBoxExt.ShowMessage(Resources.GrabViewportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The checked state is read back from VFBPlusActive because the setter can refuse
        /// activation when the license state is negative, which leaves the button unchecked.
        /// </summary>
        void btnToggle_Click(object sender, EventArgs e)
        {
            VFBPlusActive = btnToggle.IsChecked;
            btnToggle.IsChecked = VFBPlusActive;
        }

        /// <summary>
        /// Nothing happens when bitmapA is null. With stamping active and at least one layer, image
        /// A is drawn into a new bitmap of the same size and the stamp layers are painted over it,
        /// so the clipboard gets the stamped result. Otherwise the plain bitmap is copied.
        /// </summary>
        void btnClip_Click(object sender, EventArgs e)
        {
            if (Root.VFB.bitmapA != null)
            {
                Logger.Log("Copying current image to clipboard.");
                var stampingInfo = Root.VFB.StampingInfo;
                if (stampingInfo.Active && stampingInfo.Layers.Count > 0)
                {
                    int width = Root.VFB.bitmapA.Width;
                    int height = Root.VFB.bitmapA.Height;

                    using (Bitmap bmp = new Bitmap(width, height))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.DrawImage(Root.VFB.bitmapA, new Rectangle(0, 0, width, height));
                            stampingInfo.RequestResolve();
                            stampingInfo.Paint(g, false, Pens.White, Pens.White);
                            Clipboard.SetImage(bmp);
                        }
                    }
                    
                }
                else
                {
                    Clipboard.SetImage(Root.VFB.bitmapA);
                }
            }
        }

        /// <summary>
        /// Index 1 adds the clipboard image to history and resets the selection. Every other index
        /// copies image A.
        /// </summary>
        void btnClip_Flyoff(object sender, EventArgs e)
        {
            switch (btnClip.SelectedIndex)
            {
                case 1: // open from clip
                    Root.History.AddFromClipboard();
                    btnClip.SelectedIndex = 0;
                    break;
                default: btnClip_Click(sender, e); break;
            }
        }

        /// <summary>
        /// Saves image A through its own save path.
        /// </summary>
        void btnSave_Click(object sender, EventArgs e)
        {
            Root.VFB.ImageA.SaveToFile();
        }

        /// <summary>
        /// Branches 1 to 3 reset the selection to 0 before any dialog, so even a cancelled choice
        /// leaves the main click on single-image save.
        /// </summary>
        void btnSave_Flyoff(object sender, EventArgs e)
        {
            switch (btnSave.SelectedIndex)
            {
                default: return; // do nothing if index invald

                case 0: btnSave_Click(sender, e); // active image
                    break;



                // Each history entry is saved as directory, base name, index and extension, for
                // example out.png with three images gives out0.png, out1.png and out2.png. ImageA
                // is set to each entry while it is saved and restored afterwards.
                case 1: // all images
                    btnSave.SelectedIndex = 0;
                    StringBuilder sbAll = new StringBuilder(512);
                    float gammaAll = 0.0f;
                    if (!GetImageSaveFilename(sbAll, ref gammaAll))
                        break;
                    string allfile = sbAll.ToString();
                    string alldir = Path.GetDirectoryName(allfile);
                    string allname = Path.GetFileNameWithoutExtension(allfile);
                    string allext = Path.GetExtension(allfile);
                    var currentImage = Root.VFB.ImageA; // remember the current image
                    var allImages = Root.History.Images;
                    for (int i = 0; i < allImages.Count; i++) // save all history entries
                    {
                        Root.VFB.ImageA = allImages[i];
                        string filename = alldir + "\\" + allname + i.ToString() + allext; // add index in history between file name and extension
                        allImages[i].SaveToFile(filename, gammaAll);
                    }
                    Root.VFB.ImageA = currentImage;
                    break;

                // All render elements of image A are written from one chosen filename, using the
                // gamma returned with it.
                case 2: // all elements
                    {
                        btnSave.SelectedIndex = 0;
                        StringBuilder sbElement = new StringBuilder(512);
                        float gamma = 0.0f;
                        if (!GetImageSaveFilename(sbElement, ref gamma))
                            break;

                        string elementfname = sbElement.ToString();
                        Root.VFB.ImageA.SaveAllElements(elementfname, gamma, false, null);
                        break;
                    }
                case 3: // psd
                    btnSave.SelectedIndex = 0;
                    Root.VFB.ImageA.SaveToPsd();
                    break;
                
            }
        }

        /// <summary>
        /// Index 0 runs the single-file load. Index 1 accepts several cache files, and each is
        /// added to history in the order returned.
        /// </summary>
        void btnLoad_Flyoff(object sender, EventArgs e)
        {
            switch (btnLoad.SelectedIndex)
            {
                case 0: btnLoad_Click(sender, e); break;
                case 1: // load a vfb history cache folder (.vfbcache) which contains all image history for that 3ds max scene
                    btnLoad.SelectedIndex = 0;

                    using (OpenFileDialog openDialog = new OpenFileDialog())
                    {
                        openDialog.InitialDirectory = Root.Settings.historyPath;
                        openDialog.Filter = Resources.LoadCacheFilter;
                        openDialog.Multiselect = true;
                        DialogResult result = openDialog.ShowDialog(Root.Wrapper);
                        if (result == DialogResult.OK)
                            foreach (string fname in openDialog.FileNames)
                                Root.History.AddFromVfbCache(fname);
                    }
                    break;

                default: return;
            }
        }

        void btnLoad_Click(object sender, EventArgs e)
        {
            Root.History.AddFromFile();
        }

        /// <summary>
        /// The dropdown index is used directly as VFB.ActiveElement.
        /// </summary>
        void ddlElements_Flyoff(object sender, EventArgs e)
        {
            Root.VFB.ActiveElement = ddlElements.SelectedIndex;
        }

        /// <summary>
        /// Only a repaint is triggered here. The guide choice itself stays in btnCompGuides, which
        /// is internal.
        /// </summary>
        void btnCompGuides_Flyoff(object sender, EventArgs e)
        {
            Root.VFB.Invalidate();
        }

        void btnCompGuides_Click(object sender, EventArgs e)
        {
            Root.VFB.Invalidate();
        }

        /// <summary>
        /// Mouse tracking follows the checked state. Update reads MouseTracking.Active back into
        /// the button.
        /// </summary>
        void btnTrackMouse_Click(object sender, IndexEventArgs e)
        {
            MouseTracking.Active = btnTrackMouse.IsChecked;
        }

        /// <summary>
        /// Replaces each button's image list with a single image chosen by CCHostForm.AnyEnabled or
        /// StampingInfo.Active, then repaints only those two buttons.
        /// </summary>
        internal void UpdateStamperandCCIcons()
        {
            var iconProvider = Root.IconProvider;
            btnCC.EnabledImages = new Bitmap[] { Root.CCHostForm.AnyEnabled ? iconProvider.GetIcon(56) : iconProvider.GetIcon(28) };
            btnStamper.EnabledImages = new Bitmap[] { Root.VFB.StampingInfo.Active ? iconProvider.GetIcon(55) : iconProvider.GetIcon(36) };
            Invalidate(btnCC.Bounds);
            Invalidate(btnStamper.Bounds);
        }

        /// <summary>
        /// Navigation and split are disabled while rendering, and split needs at least two entries.
        /// For example with 3 entries and indexA 2, APrev is enabled, ANext is disabled and label A
        /// shows 3.
        /// </summary>
        internal void UpdateImageProperties()
        {
            bool rendering = Root.IsRendering;
            int cnt = Root.History.Count;
            int indexA = Root.History.IndexA;
            int indexB = Root.History.IndexB;

            btnAPrev.Enabled = !rendering && cnt > 0 && indexA > 0;
            btnANext.Enabled = !rendering && cnt > 0 && indexA < cnt - 1;
            btnSplit.Enabled = !rendering && cnt > 1;

            // The B controls are shown only in split mode. Layout is redone only when their
            // visibility actually changed, since that changes which controls occupy the row.
            bool bGroupWasVisible = btnBPrev.Visible;
            btnBPrev.Visible = btnBNext.Visible = labIndexB.Visible = Root.VFB.SplitActive;
            btnBPrev.Enabled = !rendering && cnt > 0 && indexB > 0;
            btnBNext.Enabled = !rendering && cnt > 0 && indexB < cnt - 1;

            if (Root.VFB.ImageA != null)
            {
                ddlElements.Enabled = true;
                ddlElements.Titles = Root.VFB.ImageA.ElementNames;
                ddlElements.SelectedIndex = Root.VFB.ActiveElement;
            }
            else
            {
                ddlElements.Enabled = false;
                ddlElements.Titles = null;
            }

            // Labels are one-based, and an empty history shows 0 in both.
            labIndexA.Text = (cnt > 0) ? (indexA + 1).ToString() : "0";
            labIndexB.Text = (cnt > 0) ? (indexB + 1).ToString() : "0";

            Root.MainWindow.UpdateTitle();

            if (btnBPrev.Visible != bGroupWasVisible) 
                PerformLayout();
        }

        internal void SetToggleEnabled(bool state)
        {
            btnToggle.Enabled = state;
        }

        /// <summary>
        /// Does nothing unless Active. Pushes vfbplusActive to VFB, then sets enabled and checked
        /// states from rendering, history count and RenderSlaveMode; in render slave mode CC,
        /// stamper, filmstrip and prefs are disabled.
        /// </summary>
        internal void Update()
        {
            if (!Active)
                return;

            Root.VFB.Active = vfbplusActive;
            bool rendering = Root.IsRendering;
            bool havehistory = Root.History.Count > 0;

            btnToggle.IsChecked = vfbplusActive;

            btnRender.Enabled = !rendering;
            btnSave.Enabled = havehistory;
            btnLoad.Enabled = !rendering;
            btnClip.Enabled = !rendering;
            btnViewport.Enabled = !rendering;
            // The non-short-circuit & evaluates both bools and gives the same result as && here.
            btnExternalApps.Enabled = !rendering & havehistory;
            btnDelete.Enabled = !rendering & havehistory;

            btnSplit.IsChecked = Root.VFB.SplitActive;
            btnCC.Enabled = havehistory && !Root.RenderSlaveMode;
            btnStamper.Enabled = havehistory && !Root.RenderSlaveMode;
            btnFilmstrip.Enabled = !Root.RenderSlaveMode;

            UpdateImageProperties();

            btnAlpha.Enabled = havehistory;
            btnPixelAspect.IsChecked = Root.Settings.showPAR;
            btnPixelAspect.SelectedIndex = btnPixelAspect.IsChecked ? 1 : 0;
            btnCC.IsChecked = Root.CCHostForm.Visible;
            btnFilmstrip.IsChecked = !Root.RenderSlaveMode && Root.FilmStrip.Visible;
            btnStamper.IsChecked = Root.StamperForm.Visible;

            // When the native overlays button exists, its check state drives both
            // VFB.ShowUIOverlays and btnShowOverlays in one assignment.
            if (showOverlaysButton != IntPtr.Zero)
            {
                btnShowOverlays.IsChecked = Root.VFB.ShowUIOverlays = GetButtonChecked(showOverlaysButton);
            }

            btnShowUI.Visible = showUIButton != IntPtr.Zero;
            btnShowUI.IsChecked = showUIButton != IntPtr.Zero && GetButtonChecked(showUIButton);
            btnPrefs.Enabled = !(Root.RenderSlaveMode || rendering);
            btnTrackMouse.Visible = MouseTracking.Supported;
            btnTrackMouse.IsChecked = MouseTracking.Active;


            Invalidate();

            // With an empty history the stamper and CC forms are closed if they are open.
            if (!havehistory)
            {
                if(Root.StamperForm.Visible)
                    Root.StamperForm.Close();
                if(Root.CCHostForm.Visible)
                    Root.CCHostForm.Close();
            }
        }

        /// <summary>
        /// Applies one show style to every native control, the overlays button and the show-UI
        /// button, skipping a null list and zero handles.
        /// </summary>
        internal void SetOriginalButtonsVisible(bool showState)
        {
            OverridenWindow.WindowShowStyle style = showState ? OverridenWindow.WindowShowStyle.Show : OverridenWindow.WindowShowStyle.Hide;
            if (originalControls != null)
            {
                foreach (IntPtr original in originalControls)
                    OverridenWindow.ShowWindow(original, style);
            }
            if (showOverlaysButton != IntPtr.Zero)
                OverridenWindow.ShowWindow(showOverlaysButton, style);
            if (showUIButton != IntPtr.Zero)
                OverridenWindow.ShowWindow(showUIButton, style);
        }

        /// <summary>
        /// For example a 1920x1080 output gives 1440x810 at index 1, 960x540 at 2, 480x270 at 3 and
        /// 192x108 at 4. Integer division is used except at 0.75, where the product is truncated.
        /// Out-of-range indices set an empty tip.
        /// </summary>
        internal void SetRenderButtonTooltip(int index)
        {
            int mainWidth = 0, mainHeight = 0;
            GetRenderOutputSize(ref mainWidth, ref mainHeight);

            string renderSizeString = String.Empty;
            switch (index)
            {
                case 0: renderSizeString = String.Format(Resources.btnRenderTT1, mainWidth, mainHeight); break;
                case 1: renderSizeString = String.Format(Resources.btnRenderTT2, (int)(mainWidth * 0.75f), (int)(mainHeight * 0.75f)); break;
                case 2: renderSizeString = String.Format(Resources.btnRenderTT3, mainWidth / 2, mainHeight / 2); break;
                case 3: renderSizeString = String.Format(Resources.btnRenderTT4, mainWidth / 4, mainHeight / 4); break;
                case 4: renderSizeString = String.Format(Resources.btnRenderTT5, mainWidth / 10, mainHeight / 10); break;
            }

            toolTip.SetTip(renderSizeString);
        }

        /// <summary>
        /// Disposes the previous swatch, fills a new icon-sized bitmap with customBGColor inset 1
        /// pixel on each side, then draws an overlay icon on top at full size. For example a
        /// 24-pixel icon gets a 22x22 fill at (1,1).
        /// </summary>
        private void UpdateCustomBGButton()
        {
            if (customBGIcon != null)
                customBGIcon.Dispose();
            int iconSize = Root.IconProvider.IconSize;
            customBGIcon = new Bitmap(iconSize, iconSize);
            using (Graphics g = Graphics.FromImage(customBGIcon))
            {
                using (SolidBrush b = new SolidBrush(Root.Settings.customBGColor))
                {
                    Rectangle rect = new Rectangle(new Point(0, 0), customBGIcon.Size);
                    rect.Inflate(-1, -1);
                    g.FillRectangle(b, rect);
                }
                g.DrawImage(Root.IconProvider.GetIcon(13), new Rectangle(0, 0, iconSize, iconSize));
            }
        }
    }
}
