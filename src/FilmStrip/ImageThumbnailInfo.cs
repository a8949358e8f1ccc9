/*
 * Pairs an image entry with an index and a bounding rectangle.
 */
using System.Drawing;

namespace VFBPlus2.FilmStrip
{
    class ImageThumbnailInfo
    {
        public ImageEntry Image;
        public int Index;
        public Rectangle Bounds;
    }
}
