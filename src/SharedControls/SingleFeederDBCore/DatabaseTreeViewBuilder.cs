using System;
using System.Windows.Controls;
using SingleFeeder;

namespace SingleFeederDBCore
{
    /// <summary>
    /// Fills a tree view with the categories of a tree, nested as they are, and their nodes as the categories' children.
    /// </summary>
    public class DatabaseTreeViewBuilder<T> where T : ICategorizedNode, new()
    {
        public class ItemEventArgs<TNode> : EventArgs
        {
            public ItemEventArgs(TreeViewItemMultiSelect treeViewItem, TNode node)
            {
                TreeViewItem = treeViewItem;
                Node = node;
            }

            /// <summary>The item added, its Tag the node.</summary>
            public TreeViewItemMultiSelect TreeViewItem { get; private set; }
            public TNode Node { get; private set; }
        }

        /// <summary>Raised for each node's item.</summary>
        public event EventHandler<ItemEventArgs<T>> ItemAdded;

        private readonly TreeViewMultiSelect treeView;
        private readonly CategoryHelper<T> categoryHelper;
        private readonly bool showEmptyCategories;

        /// <summary>
        /// The eleven object arguments are options of the builder that the satellite passes null for and that it has no use of.
        /// </summary>
        public DatabaseTreeViewBuilder(TreeViewMultiSelect treeView, CategoryHelper<T> categoryHelper,
            object unusedOption1, object unusedOption2, object unusedOption3, object unusedOption4, object unusedOption5, object unusedOption6,
            object unusedOption7, object unusedOption8, object unusedOption9, object unusedOption10, object unusedOption11,
            bool showEmptyCategories)
        {
            this.treeView = treeView;
            this.categoryHelper = categoryHelper;
            this.showEmptyCategories = showEmptyCategories;
        }

        /// <summary>
        /// Builds the tree of the nodes in the language. The four object arguments are options that the satellite passes null for.
        /// </summary>
        public void BuildTree(bool clear, string languageShort, object unusedOption1, object unusedOption2, object unusedOption3, object unusedOption4,
            bool expandCategories)
        {
            if (clear)
                treeView.Items.Clear();
            AddChildren(treeView.Items, categoryHelper.GetTree(languageShort), expandCategories);
        }

        private void AddChildren(ItemCollection items, CategoryHelper<T>.Category category, bool expandCategories)
        {
            foreach (var child in category.Categories)
            {
                if (!showEmptyCategories && child.IsEmpty)
                    continue;
                var item = new TreeViewItemMultiSelect { Header = child.Name, Tag = child, IsExpanded = expandCategories };
                items.Add(item);
                AddChildren(item.Items, child, expandCategories);
            }
            foreach (var node in category.Nodes)
            {
                var item = new TreeViewItemMultiSelect { Header = node.Name, Tag = node };
                items.Add(item);
                ItemAdded?.Invoke(this, new ItemEventArgs<T>(item, node));
            }
        }
    }
}
