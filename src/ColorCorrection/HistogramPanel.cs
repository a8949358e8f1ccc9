/*
 * Shows the single histogram control owned by Root inside a collapsible panel with no enable
 * checkbox or reset button. The histogram fills the area below a scaled 22-pixel header and
 * stretches with the panel.
 */
using System.Drawing;
using System.Windows.Forms;

using VFBPlus2.Controls;

namespace VFBPlus2.ColorCorrection
{
	internal class HistogramPanel : CollapsablePanel
	{
		private Histogram histogram;

		public HistogramPanel(CCHostForm owner) : base(owner)
		{
			Title = "Histogram";
			ContentHeight = Dpi.Scale(80);
			ShowCheckbox = false;
			ShowReset = false;

			histogram = Root.Histogram;
			histogram.Bounds = new Rectangle(1, Dpi.Scale(22), Width - 2, Height - Dpi.Scale(22));
			histogram.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;

			Controls.Add(histogram);
		}

		protected override void OnCollapsedChanged()
		{
			base.OnCollapsedChanged();

			if (!Collapsed)
			{
				// Update the histogram when this is uncollapsed
				Root.VFB.OnColorCorrectionChanged();
			}
		}
	}
}
