/*
 * Loads a group of cached .vfb files that share a name prefix into one image entry through the
 * native LoadFromCache export. GetCacheSet finds and sorts the files. InitFromFileSet loads the
 * first file as the main element and appends each later file that loads as a render element.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace VFBPlus2
{
    class CacheImageEntry : ImageEntry
    {
        /// <summary>
        /// The native call returns nonzero on success and fills in size, depth, gamma, type and
        /// name through its ref and buffer arguments.
        /// </summary>
        [DllImport("VFBPlus2.dlx", CallingConvention = CallingConvention.StdCall)]
        private static extern int LoadFromCache(int id, [MarshalAs(UnmanagedType.LPStr)] string filename, ref int width, ref int height, ref int depth, ref float originalGamma, ref int elementType, StringBuilder elementName);

        internal bool InitFromFileSet(string seedFilename)
        {
            // The main element is the first file in sorted order, which is not always the seed
            // file; an empty set makes fileSet[0] throw.
            string[] fileSet = GetCacheSet(seedFilename);
            elements[0].filename = fileSet[0];
            StringBuilder elementName = new StringBuilder(32);
            int elementType = 0;


            bool mainLoaded = LoadFromCache(elements[0].id, elements[0].filename, ref width, ref height, ref elements[0].depth,
                ref originalGamma, ref elementType, elementName) != 0;


            if (!mainLoaded)
            {
                Logger.Log("Failed to load file: " + fileSet[0]);
                elements[0].missing = true;
                return false;
            }



            elements[0].type = (ElementType)elementType;
            elements[0].name = elementName.ToString();
            elements[0].missing = false;

            this.renderStartTimeDT = DateTime.Now;

            // Start and end are both set to the same load-time string.
            this.renderEndTime = this.renderStartTime = renderStartTimeDT.ToString(ImageEntry.renderStartFormat);
            Title = titleString = Path.GetFileName(fileSet[0]);
            
            for (int i = 1; i < fileSet.Length; i++)
            {
                string filename = fileSet[i];
                RenderElement element = new RenderElement(GetUniqueID(), "Unknown", filename, ElementType.RenderElement);

                elementName = new StringBuilder(32);
                // The same width, height and originalGamma fields are passed again, so each extra
                // load can overwrite what the main load set; files that fail to load are skipped.
                bool success = LoadFromCache(element.id,  filename, ref width, ref height, ref element.depth,
                    ref originalGamma, ref elementType, elementName) != 0;

                if (success)
                {
                    element.type = (ElementType)elementType;
                    element.name = elementName.ToString();
                    elements.Add(element);
                }
            }

            return mainLoaded;
        }

        internal static string[] GetCacheSet(string file)
        {
            string pathOnly = Path.GetDirectoryName(file);
            string baseName = Path.GetFileNameWithoutExtension(file);
            // Everything from the last underscore on is dropped, e.g. render_0003.vfb gives the
            // filter render*.vfb; a base name with no underscore makes Substring throw.
            string filter = baseName.Substring(0, baseName.LastIndexOf('_')) + "*.vfb";

            Logger.Log(filter);
            Logger.Log(pathOnly);

            string[] fileSet = Directory.GetFiles(pathOnly, filter);
            Array.Sort(fileSet);

            Logger.Log(String.Join(", ", fileSet));

            return fileSet;
        }
    }
}
