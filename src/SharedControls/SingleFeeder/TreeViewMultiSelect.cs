using System.Windows.Controls;

namespace SingleFeeder
{
    /// <summary>
    /// The tree of the database's items; the satellite uses it as a plain tree view.
    /// </summary>
    public class TreeViewMultiSelect : TreeView
    {
    }

    public class TreeViewItemMultiSelect : TreeViewItem
    {
    }
}
