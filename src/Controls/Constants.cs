/*
 * Enumerations for controls: file-or-folder path selection and left-or-right toolbar alignment.
 */
using System.Windows.Forms;

namespace VFBPlus2.Controls
{
    public enum PathSelectionType
    {
        File, Folder
    }

    public enum ToolbarAlignment
    {
        Left, Right
    }
}
