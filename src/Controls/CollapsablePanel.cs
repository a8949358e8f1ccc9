using System;
using System.Drawing;
using System.Windows.Forms;
using VFBPlus2.ColorCorrection;

namespace VFBPlus2.Controls
{
	/// <summary>
	/// A colour-correction section: a header row (collapse arrow, enable button, title, reset
	/// button, progress line) above ContentHeight pixels of content. Subclasses add their controls
	/// straight to Controls, content starting at y = HeaderHeight; the header row's right part is
	/// free for extra buttons left of btnReset. Clicking the header toggles Collapsed, which
	/// changes Height, so the owner's Layout runs and can restack the panels.
	/// </summary>
	public class CollapsablePanel : Panel
	{
		static readonly int HeaderHeight = Dpi.Scale(22);

		CCHostForm owner;
		string title = "";
		bool showCheckbox = true, showReset = true, collapsed;
		int contentHeight;
		float progress;

		protected bool ignoreEvents;
		protected CheckButton chkEnabled;
		protected Control btnReset;

		protected ColorInfo CCInfo { get { return owner.CCInfo; } }

		public CollapsablePanel(CCHostForm owner)
		{
			this.owner = owner;
			DoubleBuffered = true;
			ResizeRedraw = true;
			Size = new Size(owner.ClientSize.Width, HeaderHeight);

			int sz = Dpi.Scale(20);
			chkEnabled = new CheckButton();
			chkEnabled.Bounds = new Rectangle(Dpi.Scale(14), (HeaderHeight - Dpi.Scale(16)) / 2, Dpi.Scale(16), Dpi.Scale(16));
			chkEnabled.CheckedChanged += OnChkEnabledChanged;

			MaxButton reset = new MaxButton();
			reset.FrameOnMouseOverOnly = true;
			reset.Image = Root.IconProvider.GetIcon(83);
			reset.Bounds = new Rectangle(ClientSize.Width - sz - 2, 1, sz, sz);
			reset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			reset.Click += delegate { OnBtnResetClicked(); };
			btnReset = reset;

			Controls.Add(chkEnabled);
			Controls.Add(btnReset);
		}

		#region Properties

		public string Title
		{
			get { return title; }
			set { title = value; Invalidate(); }
		}

		public bool ShowCheckbox
		{
			get { return showCheckbox; }
			set { showCheckbox = chkEnabled.Visible = value; Invalidate(); }
		}

		public bool ShowReset
		{
			get { return showReset; }
			set { showReset = btnReset.Visible = value; }
		}

		public int ContentHeight
		{
			get { return contentHeight; }
			set
			{
				contentHeight = value;
				if (!collapsed) Height = HeaderHeight + value;
			}
		}

		public bool Collapsed
		{
			get { return collapsed; }
		}

		/// <summary>
		/// Processing progress, 0..1, shown as a line under the header; 0 or 1 hides it.
		/// </summary>
		public float Progress
		{
			set
			{
				progress = value;
				Invalidate(new Rectangle(0, HeaderHeight - 2, Width, 2));
			}
		}

		internal virtual bool HasEffectOnImage
		{
			get { return false; }
		}

		#endregion

		#region Virtuals

		internal virtual void UpdateUI()
		{
			Invalidate();
		}

		/// <summary>
		/// Hides the content while collapsed and shows it again on expanding; only the enable and
		/// reset buttons keep their own visibility, so subclasses re-show other header controls.
		/// </summary>
		protected virtual void OnCollapsedChanged()
		{
			foreach (Control c in Controls)
				c.Visible = c == chkEnabled ? showCheckbox : c == btnReset ? showReset : !collapsed;
		}

		protected virtual void OnBtnResetClicked()
		{
		}

		protected virtual void OnChkEnabledChanged(object sender, EventArgs e)
		{
			// The toolbar's colour-correction icon shows whether any correction is on.
			Root.Toolbar.UpdateStamperandCCIcons();
		}

		#endregion

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button != MouseButtons.Left || e.Y >= HeaderHeight) return;
			collapsed = !collapsed;
			Height = HeaderHeight + (collapsed ? 0 : contentHeight);
			OnCollapsedChanged();
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.DrawLine(Root.FrameLowPen, 0, 0, Width, 0);

			// Collapse arrow: pointing right while collapsed, down while open.
			int s = Dpi.Scale(4), cx = Dpi.Scale(6), cy = HeaderHeight / 2;
			Point[] arrow = collapsed
				? new Point[] { new Point(cx - s / 2, cy - s), new Point(cx - s / 2, cy + s), new Point(cx + s / 2 + 1, cy) }
				: new Point[] { new Point(cx - s, cy - s / 2), new Point(cx + s, cy - s / 2), new Point(cx, cy + s / 2 + 1) };
			g.FillPolygon(Root.ForeBrush, arrow);

			int x = showCheckbox ? chkEnabled.Right + Dpi.Scale(4) : Dpi.Scale(14);
			TextRenderer.DrawText(g, title, Font, new Rectangle(x, 0, Width - x, HeaderHeight),
				Enabled ? Root.ForeColor : Root.DisabledTextColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);

			if (progress > 0 && progress < 1)
				g.FillRectangle(Root.CheckedBrush, 0, HeaderHeight - 2, (int)(Width * progress), 2);
		}
	}
}
