/*
 * Fills the entry's main element from the clipboard through a native call and marks it missing if
 * that call fails. It stamps the start and end time with the same moment and sets a fixed title.
 * Initialize reports true even when the copy fails.
 */
using System.Runtime.InteropServices;

namespace VFBPlus2
{
    public class ClipboardImageEntry : ImageEntry
    {
        [DllImport("VFBPlus2.dlx")]
        private static extern bool AddFromClipboard(int id, string filename, ref int width, ref int height);

        protected internal override bool Initialize()
        {
            base.Initialize();

            bool success = AddFromClipboard(elements[0].id, elements[0].filename, ref width, ref height);
            elements[0].missing = (!success);

            renderEndTime = renderStartTime = renderStartTimeDT.ToString(ImageEntry.renderStartFormat);
            elements[0].depth = GetDepth(elements[0].id);
            Title = titleString = "Clipboard Image";

            return true;
        }
    }
}
