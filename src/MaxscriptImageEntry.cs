/*
 * Copies the MAXScript bitmap into the main element natively, which also reports its size, gamma
 * and pixel aspect. The import returns nothing, so the element is always marked present and
 * Initialize always reports success.
 */
using System.Runtime.InteropServices;

namespace VFBPlus2
{
    public class MaxscriptImageEntry : ImageEntry
    {
        [DllImport("VFBPlus2.dlx")]
        private static extern void AddFromMXSBitmap(int id, string filename, ref int width, ref int height, ref float gamma, ref float pixelAspect);


        protected internal override bool Initialize()
        {
            base.Initialize();
            AddFromMXSBitmap(elements[0].id, elements[0].filename, ref width, ref height, ref originalGamma, ref pixelAspect);
            elements[0].missing = false;

            renderEndTime = renderStartTime = renderStartTimeDT.ToString(ImageEntry.renderStartFormat);
            elements[0].depth = GetDepth(elements[0].id);
            Title = titleString = "MAXScript Bitmap";
            return true;
        }
    }
}
