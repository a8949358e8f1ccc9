/*
 * Mirrors pointer-tracking state into native functions exported by VFBPlus2.dlx. Two static flags
 * cache the last values sent, and Update passes coordinates on only while tracking is active and
 * Root reports rendering.
 */
using System.Drawing;

namespace VFBPlus2
{
    class MouseTracking
    {
        [System.Runtime.InteropServices.DllImport("VFBPlus2.dlx")]
        private static extern void SetTrackingSupported(bool state);
        [System.Runtime.InteropServices.DllImport("VFBPlus2.dlx")]
        private static extern void SetTrackingActive(bool state);
        [System.Runtime.InteropServices.DllImport("VFBPlus2.dlx")]
        private static extern void SetTrackingCoordinates(int x, int y);

        private static bool active;
        public static bool Active
        {
            get { return active; }
            // Calls native code only when the value changes, so repeated sets with the same value
            // skip the interop call.
            set { if (value != active) { active = value; SetTrackingActive(value); } }
        }

        private static bool supported;
        public static bool Supported
        {
            get { return supported; }
            // Unlike Active, this always calls native code, even when the value is unchanged.
            set { SetTrackingSupported(value); supported = value; }
        }

        public static void Update(Point point)
        {
            if (active && Root.IsRendering)
            {
                SetTrackingCoordinates(point.X, point.Y);
            }
        }
    }
}
