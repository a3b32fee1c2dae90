/*
 * Reads the categories of one tree as rows keyed by CategoryColumn.
 */
using System;
using System.Collections.Generic;

namespace SharedFunctions
{
    /// <summary>
    /// The keys of each row dictionary, in the same order as the SELECT's columns, which ReadRows
    /// relies on.
    /// </summary>
    public enum CategoryColumn
    {
        Id,
        ParentId,
        Name
    }

    public class CategoryCommands
    {
        private readonly IDatabaseConnector db;

        public CategoryCommands(IDatabaseConnector db)
        {
            this.db = db;
        }

        /// <summary>
        /// The categories of a tree (ParentId null for a top category).
        /// </summary>
        public List<Dictionary<Enum, object>> GetCategoriesFromTree(int treeId)
        {
            // The rows come sorted by name, not by their place in the tree.
            return db.ReadRows("SELECT id_category, parent_id, name FROM tbl_category WHERE tree = @tree ORDER BY name",
                new[] { CommandHelper.Param("@tree", treeId) },
                CategoryColumn.Id, CategoryColumn.ParentId, CategoryColumn.Name);
        }
    }
}
