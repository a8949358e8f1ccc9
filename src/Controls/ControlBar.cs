/*
 * Declares an OverridenWindow subclass with two fields of type at, a border pen and a tooltip.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls {
	public class ControlBar: OverridenWindow {
		internal at firstButton;
		internal at secondButton;
		internal Pen borderPen;
		internal ToolTip toolTip;

		public ControlBar() {}
	}
}
