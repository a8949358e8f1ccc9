/*
 * Grabs the active viewport as the main element, with alpha requested, and titles it with the view
 * name and the current frame.
 */
using System.Runtime.InteropServices;

namespace VFBPlus2
{
    public class ViewportImageEntry : ImageEntry
    {
        [DllImport("VFBPlus2.dlx")]
        private static extern void GetViewportImage(int id, string filename, bool alpha, ref int width, ref int height);
       
        protected internal override bool Initialize()
        {
            base.Initialize();

            // The handle is kept in a local, so unlike a render entry this one does not store the
            // viewport's node handle.
            int viewNodeHandle;
            View = GetActiveViewportName(false, out viewNodeHandle);

            GetViewportImage(elements[0].id, elements[0].filename, true, ref width, ref height);
            elements[0].missing = false;

            renderEndTime = renderStartTime = renderStartTimeDT.ToString(ImageEntry.renderStartFormat);
            Frame = GetCurrentFrame().ToString();
            elements[0].depth = GetDepth(elements[0].id);
            // Frame is set just above, so the title shows the current frame.
            Title = titleString = view + ", Frame " + frame;

            return true;
        }
    }
}
