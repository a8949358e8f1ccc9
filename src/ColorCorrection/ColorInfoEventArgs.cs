/*
 * Event data carrying a single ColorInfo, passed in through the constructor.
 */
using System;
using System.Drawing.Drawing2D;

namespace VFBPlus2.ColorCorrection
{
    public class ColorInfoEventArgs : EventArgs
    {
        public ColorInfo ColorInfo;
        public ColorInfoEventArgs(ColorInfo colorInfo)
        {
            this.ColorInfo = colorInfo;
        }
    }
}
