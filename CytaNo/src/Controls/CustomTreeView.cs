using System.Windows.Controls;

namespace CytaNo.Controls
{
    /// <summary>
    /// custom tree view
    /// </summary>
    public class CustomTreeView : TreeView
    {
    }
}
