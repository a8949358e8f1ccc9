/*
 * Shows stored text for each registered control when the mouse hovers over it, and clears it on
 * leaving, clicking, moving outside the control or moving over the tip itself. SetControlTip
 * stores the text and attaches four mouse handlers once per control, while RemoveControlTip
 * detaches them and drops the entry, as Dispose does for every control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms.VisualStyles;

namespace VFBPlus2.Controls
{
    class AutoTooltip : ToolTip
    {
        /// <summary>
        /// A control is a key here exactly while its four mouse handlers are attached.
        /// </summary>
        Dictionary<Control, string> tips;

        public AutoTooltip()
        {
            tips = new Dictionary<Control, string>();
        }

        public void RemoveControlTip(Control c)
        {
            if (tips.ContainsKey(c))
            {
                c.MouseHover -= new EventHandler(c_MouseHover);
                c.MouseMove -= new MouseEventHandler(c_MouseMove);
                c.MouseLeave -= new EventHandler(c_MouseLeave);
                c.MouseDown -= new MouseEventHandler(c_MouseDown);
                tips.Remove(c);
            }
        }

        public void SetControlTip(Control c, string tip)
        {
            // Null or empty text unregisters the control rather than storing a blank tip.
            if (string.IsNullOrEmpty(tip))
            {
                RemoveControlTip(c);
                return;
            }
            // Handlers are attached only on first registration, so changing the text later does
            // not subscribe them twice.
            if (!tips.ContainsKey(c))
            {
                c.MouseHover += new EventHandler(c_MouseHover);
                c.MouseMove += new MouseEventHandler(c_MouseMove);
                c.MouseLeave += new EventHandler(c_MouseLeave);
                c.MouseDown += new MouseEventHandler(c_MouseDown);
            }
            tips[c] = tip;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ClearTip();
        }

        void c_MouseDown(object sender, MouseEventArgs e)
        {
            ClearTip();
        }

        void c_MouseLeave(object sender, EventArgs e)
        {
            ClearTip();
        }

        void c_MouseMove(object sender, MouseEventArgs e)
        {
            // Event coordinates are client-relative, so a point outside ClientRectangle means the
            // move was reported past the control's edge.
            if (!(sender as Control).ClientRectangle.Contains(e.Location))
                ClearTip();
        }

        void c_MouseHover(object sender, EventArgs e)
        {
            // The tip is placed 16 screen pixels right of the cursor, level with it.
            Location = new Point(Cursor.Position.X + 16, Cursor.Position.Y);
            SetTip(tips[sender as Control]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A copy of the keys is iterated because RemoveControlTip removes entries, and
                // changing the dictionary during enumeration would throw.
                foreach (Control c in new List<Control>(tips.Keys))
                    RemoveControlTip(c);
            }
            base.Dispose(disposing);
        }
    }
}
