/*
 * Builds an in-memory category tree from two delegates that return database rows. GetTree first
 * makes one Category per category row, keyed by id, and only then links each one under its parent,
 * so a row may come before its parent. It then fills one T per node row and files it under its
 * category. Anything whose parent or category is null or not among the rows goes under a root
 * Category that has no Id and no Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedFunctions;

namespace SingleFeederDBCore
{
    /// <summary>
    /// Loads the categories of a tree and its nodes, and nests them as they are in the database.
    /// </summary>
    public class CategoryHelper<T> where T : ICategorizedNode, new()
    {
        public class Category
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<Category> Categories { get; } = new List<Category>();
            public List<T> Nodes { get; } = new List<T>();

            /// <summary>
            /// Recursive: a category whose subcategories hold no nodes at any depth also counts as
            /// empty. If A holds only B and B holds nothing, both are empty.
            /// </summary>
            public bool IsEmpty { get { return Nodes.Count == 0 && Categories.All(category => category.IsEmpty); } }
        }

        private readonly Func<int, List<Dictionary<Enum, object>>> getCategoriesFromTree;
        private readonly Func<string, List<Dictionary<Enum, object>>> getAllNodes;

        public CategoryHelper(Func<int, List<Dictionary<Enum, object>>> getCategoriesFromTree, Func<string, List<Dictionary<Enum, object>>> getAllNodes)
        {
            this.getCategoriesFromTree = getCategoriesFromTree;
            this.getAllNodes = getAllNodes;
        }

        /// <summary>
        /// The root of the tree: the top categories, and the nodes that are in no (known) category.
        /// </summary>
        public Category GetTree(string languageShort)
        {
            var root = new Category();
            // A throwaway T is made only to read its Tree, because the tree is an instance
            // property of the node type.
            var rows = getCategoriesFromTree((int)new T().Tree);
            // ToDictionary throws if two rows share an Id.
            var categories = rows.ToDictionary(
                row => (int)row[CategoryColumn.Id],
                row => new Category { Id = (int)row[CategoryColumn.Id], Name = (string)row[CategoryColumn.Name] });

            foreach (var row in rows)
            {
                // "as int?" turns a database null, or any value that is not an int, into null,
                // which sends the category to the root.
                var parentId = row[CategoryColumn.ParentId] as int?;
                Category parent;
                if (parentId == null || !categories.TryGetValue(parentId.Value, out parent))
                    parent = root;
                parent.Categories.Add(categories[(int)row[CategoryColumn.Id]]);
            }

            foreach (var row in getAllNodes(languageShort))
            {
                var node = new T();
                node.Fill(row);
                Category category;
                // A node whose category id is missing, or is not in this tree's categories, is
                // kept at the root instead of being dropped.
                if (node.CategoryId == null || !categories.TryGetValue(node.CategoryId.Value, out category))
                    category = root;
                category.Nodes.Add(node);
            }
            return root;
        }
    }
}
