/*
 * Holds one image layer of an entry: its native buffer id, display name, cache file name, element
 * type, missing flag and depth, which callers fill in after construction.
 */
namespace VFBPlus2
{
    public class RenderElement
    {
        internal RenderElement(int elementId, string elementName, string cacheFilename, ElementType elementType)
        {
            id = elementId;
            name = elementName;
            filename = cacheFilename;
            missing = false;
            type = elementType;
        }

        internal int id;
        internal bool missing;
        internal string name;
        internal string filename;
        internal ElementType type;
        internal int depth;
    }
}
