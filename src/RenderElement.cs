namespace VFBPlus2
{
    public class RenderElement
    {
        /// <summary>
        /// missing starts false; depth stays 0 until the caller sets it.
        /// </summary>
        internal RenderElement(int ts, string n, string f, ElementType t)
        {
            id = ts;
            name = n;
            filename = f;
            missing = false;
            type = t;
        }

        internal int id;
        internal bool missing;
        internal string name;
        internal string filename;
        internal ElementType type;
        internal int depth;
    }
}
