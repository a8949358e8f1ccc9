/*
 * Base class for one layer stamped onto an owner's image, holding the state all layer kinds share:
 * alignment, offset, name, enabled and selected flags, and the computed bounds. Changing Alignment
 * or Offset calls the virtual Update so that a subclass can recompute `bounds` from the owner's
 * image size. Paint, Update and Clone do nothing useful here and are meant to be overridden.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace VFBPlus2.Stamper
{
    public class StamperLayer
    {
        protected bool disposed;

        protected bool enabled;
        protected ContentAlignment alignment;
        protected Point offset;
        protected Point tempPoint;

        internal string name;

        protected bool selected;
        /// <summary>
        /// Supplies ImageSize to subclasses' Update. While it is null, each subclass's Update
        /// returns without recomputing anything.
        /// </summary>
        internal StampingInfo owner;
        protected RectangleF bounds;

        internal bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }
        
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        internal RectangleF Bounds
        {
            get { return bounds; }
        }

        [XmlAttribute()]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ContentAlignment Alignment
        {
            get { return alignment; }
            set
            {
                if (value == alignment) return;
                alignment = value;
                Update();
            }
        }

        public Point Offset
        {
            get { return offset; }
            set
            {
                if (value == offset) return;
                offset = value;
                Update();
            }
        }

        /// <summary>
        /// Stored without calling Update, so changing it does not move the layer.
        /// </summary>
        internal Point TempPoint
        {
            get { return tempPoint; }
            set
            {
                if (value == tempPoint) return;
                tempPoint = value;
            }
        }

        public StamperLayer()
        {
            selected = false;
            enabled = true;

            alignment = ContentAlignment.BottomLeft;
            offset = new Point(0, 0);
        }

        public virtual void Paint(Graphics g, bool showSelectionFrame, Pen linePen, Pen controlPen) { }

        public virtual void Update() { }

        /// <summary>
        /// Returns a new default layer, not a copy of this one. Each subclass replaces it with a
        /// property-by-property copy.
        /// </summary>
        public virtual StamperLayer Clone()
        {
            return new StamperLayer();
        }

        public virtual Color GetIconColor()
        {
            return Color.Black;
        }
    }
}
