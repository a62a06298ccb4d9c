using System.Windows.Controls;

namespace CytaNo.Controls
{
    /// <summary>
    /// custom list view
    /// </summary>
    public class CustomListView : ListView
    {
    }
}
