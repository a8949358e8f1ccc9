/*
 * User control that registers itself with Root once it has a window handle and unregisters when
 * the handle is destroyed, except in the designer. Through UpdateInterfaceColors it takes Root's
 * colors and passes the call on to its direct children.
 */
using System;
using System.Windows.Forms;

using Rm = VFBPlus2.Stamper.Resources;

namespace VFBPlus2.Stamper
{
    public class StamperPanel : UserControl, IVfbPlusControl
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (DesignMode)
                return;

            Root.RegisterControl(this);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (!DesignMode)
                Root.UnRegisterControl(this);

            base.OnHandleDestroyed(e);
        }

        #region IVfbPlusControl Members

        public void UpdateInterfaceColors()
        {
            BackColor = Root.BackColor;
            ForeColor = Root.ForeColor;

            // Only direct children implementing IVfbPlusControl are updated here. Deeper controls
            // are reached only when such a child repeats the call.
            foreach (Control c in Controls)
                if (c is IVfbPlusControl)
                    ((IVfbPlusControl)c).UpdateInterfaceColors();
        }

        #endregion

        public StamperPanel()
        {
            AutoScaleMode = AutoScaleMode.None;
        }
    }
}
