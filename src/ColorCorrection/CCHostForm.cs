using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	/// <summary>
	/// Colour-correction window: the CC toolbar above a scrolling stack of collapsible panels. All
	/// of them edit CCInfo, the settings of image A, or the global settings when there is no image.
	/// </summary>
	public class CCHostForm : FloatingWindow
	{
		internal CCToolbar CCToolbar;
		internal BasicPanel basicPanel;
		internal CurvesPanel curvesPanel;
		internal LutPanel lutPanel;
		internal IccPanel iccPanel;
		internal DofPanel dofPanel;
		internal AutoTooltip tooltip;

		Panel pnlPanels;
		CollapsablePanel[] panels;

		// What the last Toggle turned off, and in which settings, so the next Toggle restores it.
		bool[] toggledFlags;
		ColorInfo toggledInfo;

		internal ImageEntry Image { get { return Root.VFB.ImageA; } }

		internal ColorInfo CCInfo { get { return Root.VFB.ImageA?.CCInfo ?? ColorInfo.Global; } }

		internal bool AnyEnabled { get { return Array.IndexOf(GetFlags(CCInfo), true) >= 0; } }

		public CCHostForm()
		{
			Text = "Color Correction";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(-2000, -200);
			// The panels lay themselves out from this width when they are built.
			ClientSize = Dpi.Scale(new Size(300, 600));
			MinimumSize = Dpi.Scale(new Size(250, 200));
			enabledInRender = true;
			allowedDock = DockType.Left | DockType.Right;
			defaultDock = DockType.Left;
			resizeWhenDocked = true;

			tooltip = new AutoTooltip();
			CCToolbar = new CCToolbar(this) { Dock = DockStyle.Top, Height = Dpi.Scale(20) };
			pnlPanels = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

			panels = new CollapsablePanel[]
			{
				basicPanel = new BasicPanel(this),
				new HistogramPanel(this),
				curvesPanel = new CurvesPanel(this),
				lutPanel = new LutPanel(this),
				iccPanel = new IccPanel(this),
				new LensPanel(this),
				new FiltersPanel(this),
				dofPanel = new DofPanel(this)
			};
			// Top-docked controls stack from the last added down, so they are added in reverse.
			// Docking also closes the gap when a panel collapses.
			for (int i = panels.Length - 1; i >= 0; i--)
			{
				panels[i].Dock = DockStyle.Top;
				pnlPanels.Controls.Add(panels[i]);
			}
			Controls.AddRange(new Control[] { pnlPanels, CCToolbar });

			CCToolbar.ColorInfoChanged += CCToolbar_ColorInfoChanged;
			CCToolbar.ColorInfoInvalidated += delegate { Root.VFB.OnColorCorrectionChanged(); };
			CCToolbar.ResetAll += CCToolbar_ResetAll;
			CCToolbar.CamLinkStateChanged += CCToolbar_CamLinkStateChanged;

			InitColors();
		}

		/// <summary>
		/// Syncs the toolbar and every panel with CCInfo. The curves panel also rebuilds the curve
		/// tables and reprocesses the image.
		/// </summary>
		internal void UpdateUI()
		{
			CCToolbar.UpdateUI();
			foreach (CollapsablePanel p in panels)
				p.UpdateUI();
		}

		/// <summary>
		/// Makes image A's settings unique or shared again. Returns false when there is no image to
		/// hold unique settings.
		/// </summary>
		internal bool SetUnique(bool unique)
		{
			if (Image == null)
				return !unique;
			CCToolbar.IsUnique = unique;
			return true;
		}

		static bool[] GetFlags(ColorInfo ci)
		{
			return new bool[] { ci.MatrixEnabled, ci.TonemappingEnabled, ci.CurvesEnabled, ci.LUTEnabled,
				ci.IccEnabled, ci.VignetteEnabled, ci.FiltersEnabled, ci.DofEnabled };
		}

		/// <summary>
		/// Turns every correction off, or back on: the parts the last toggle turned off in the same
		/// settings, otherwise all of them.
		/// </summary>
		internal void Toggle()
		{
			ColorInfo ci = CCInfo;
			bool[] f = GetFlags(ci);
			bool any = Array.IndexOf(f, true) >= 0;
			bool[] n = any ? new bool[f.Length]
				: (toggledInfo == ci && toggledFlags != null ? toggledFlags : new bool[] { true, true, true, true, true, true, true, true });
			toggledFlags = any ? f : null;
			toggledInfo = ci;

			ci.MatrixEnabled = n[0];
			ci.TonemappingEnabled = n[1];
			ci.CurvesEnabled = n[2];
			ci.LUTEnabled = n[3];
			ci.IccEnabled = n[4];
			ci.VignetteEnabled = n[5];
			ci.FiltersEnabled = n[6];
			ci.DofEnabled = n[7];

			UpdateUI();
			Root.VFB.OnColorCorrectionChanged();
		}

		/// <summary>
		/// A clone makes image A unique; Global makes it shared, and with CamLink on the image then
		/// takes its camera's settings instead.
		/// </summary>
		void CCToolbar_ColorInfoChanged(object sender, ColorInfoEventArgs e)
		{
			ImageEntry image = Image;
			if (image != null)
			{
				image.CCInfo = e.ColorInfo;
				if (e.ColorInfo == ColorInfo.Global)
					image.CamLinkStateChanged(Root.Settings.camLink);
			}
			// A clone holds no ICC transform until it is loaded.
			if (CCInfo.IccTransformId == 0)
				CCInfo.LoadIccProfile();

			UpdateUI();
			Root.Toolbar.UpdateStamperandCCIcons();
			Root.VFB.OnColorCorrectionChanged();
		}

		void CCToolbar_ResetAll(object sender, EventArgs e)
		{
			// CopyFrom refreshes the panels through UpdateUI.
			CCInfo.CopyFrom(new ColorInfo());
			Root.Toolbar.UpdateStamperandCCIcons();
			Root.VFB.OnColorCorrectionChanged();
		}

		/// <summary>
		/// Shared images switch between Global and their camera's settings. The toolbar refreshes
		/// and reprocesses afterwards.
		/// </summary>
		void CCToolbar_CamLinkStateChanged(object sender, EventArgs e)
		{
			foreach (ImageEntry image in Root.History.Images)
				image.CamLinkStateChanged(Root.Settings.camLink);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			Root.Toolbar.Update();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				tooltip.Dispose();
			base.Dispose(disposing);
		}
	}
}
