using System;
using System.Collections.Generic;
using SingleFeeder;

namespace SingleFeederDBCore
{
    /// <summary>
    /// A node of a category tree, filled from its database row.
    /// </summary>
    public interface ICategorizedNode
    {
        DocumentTree Tree { get; }
        int? CategoryId { get; }
        string Name { get; }
        void Fill(Dictionary<Enum, object> row);
    }
}
