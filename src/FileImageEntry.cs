/*
 * Loads an image file into the entry's main element through the native LoadFromFile, in one of two
 * ways. Initialize lets the native side report the title and full path. InitFromFile starts from a
 * known path instead. The wrapper picks the Ansi or Unicode import by Root.Unicode and passes no
 * full-path buffer. Success clears the missing flag, and the start and end time are set to the
 * same moment. InitFromFile also takes a frame number from the trailing digits of the file name.
 */
using System;
using System.Text;
using System.Globalization;

using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.Runtime.InteropServices;


namespace VFBPlus2
{
    public class FileImageEntry : ImageEntry
    {
        [DllImport("VFBPlus2.dlx")]
        private static extern int LoadFromFile(int id, string filename, ref int width, ref int height, ref int depth, ref float originalGamma, StringBuilder name, StringBuilder fullPath, bool fromFilename);

        /// <summary>
        /// Both imports bind the same native LoadFromFile (no full path wanted); Root.Unicode picks
        /// which one the wrapper calls.
        /// </summary>
        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Ansi, EntryPoint = "LoadFromFile")]
        private static extern int LoadFromFileA(int id, [MarshalAs(UnmanagedType.LPStr)]string filename, ref int width, ref int height, ref int depth, ref float originalGamma, string name, IntPtr fullPath, bool fromFilename);

        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Unicode, EntryPoint = "LoadFromFile")]
        private static extern int LoadFromFileW(int id, [MarshalAs(UnmanagedType.LPWStr)]string filename, ref int width, ref int height, ref int depth, ref float originalGamma, string name, IntPtr fullPath, bool fromFilename);

        internal string FullPath;

        private bool LoadFromFile(int id, string filename, ref int width, ref int height, ref int depth, ref float originalGamma, string name, bool fromFilename)
        {
            if (Root.Unicode)
            {
                return (LoadFromFileW(id, filename, ref width, ref height, ref depth, ref originalGamma, name, IntPtr.Zero, fromFilename) != 0);
            }
            else
            {
                return (LoadFromFileA(id, filename, ref width, ref height, ref depth, ref originalGamma, name, IntPtr.Zero, fromFilename) != 0);
            }
        }

        protected internal override bool Initialize()
        {
            base.Initialize();

            StringBuilder title = new StringBuilder(512);
            StringBuilder fullPath = new StringBuilder(512);

            // Calls the StringBuilder import directly so native code can fill the title and full
            // path, each buffer holding 512 characters. fromFilename is false here, unlike
            // InitFromFile, which passes the path in as the name argument.
            bool success = (LoadFromFile(elements[0].id, elements[0].filename, ref width, ref height, ref elements[0].depth, ref originalGamma, title, fullPath, false) != 0);

            if (success)
                elements[0].missing = false; // AA only, sanity - prevents checker pattern from being initialized

            renderEndTime = renderStartTime = renderStartTimeDT.ToString(ImageEntry.renderStartFormat);
            FullPath = fullPath.ToString();
            Title = titleString = title.ToString();

            return success;
        }


        internal bool InitFromFile(string filename)
        {
            FullPath = filename;

            // The path goes in through the name argument with fromFilename true, and the native
            // full-path output is not collected because FullPath is already set from the argument.
            bool success = LoadFromFile(elements[0].id, elements[0].filename, ref width, ref height, ref elements[0].depth, ref originalGamma, filename, true);

            if (success)
                elements[0].missing = false;

            ExtractFrameNumberFromFile(filename);
            renderEndTime = renderStartTime = DateTime.Now.ToString(ImageEntry.renderStartFormat);
            Title = titleString = Path.GetFileName(filename);

            return success;
        }

        internal void ExtractFrameNumberFromFile(string filename)
        {
            string baseName = Path.GetFileNameWithoutExtension(filename);
            // Example: "shot_0042.exr" gives the base "shot_0042", the prefix "shot_" and the
            // digits "0042", so Frame becomes "42". With no trailing digits, or a run too long for
            // an int, TryParse fails and Frame keeps its previous value.
            string prefix = baseName.TrimEnd(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });

            string digits = baseName.Substring(prefix.Length);

            int frameNumber;
            if (int.TryParse(digits, out frameNumber))
                Frame = frameNumber.ToString(CultureInfo.InvariantCulture);
        }
    }
}
