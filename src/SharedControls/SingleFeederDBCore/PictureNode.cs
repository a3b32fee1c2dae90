using System;
using System.Collections.Generic;
using SharedFunctions;
using SingleFeeder;

namespace SingleFeederDBCore
{
    public class PictureNode : ICategorizedNode
    {
        /// <summary>The picture (in the tree's language), for its preview.</summary>
        public int Id { get; private set; }
        /// <summary>The picture set, for sending it in the output language.</summary>
        public int PictureSetId { get; private set; }
        public string Name { get; private set; }
        public int? CategoryId { get; private set; }
        public DocumentTree Tree { get { return DocumentTree.Pictures; } }

        public void Fill(Dictionary<Enum, object> row)
        {
            Id = (int)row[PictureColumn.Id];
            PictureSetId = (int)row[PictureColumn.PictureSetId];
            Name = (string)row[PictureColumn.Name];
            CategoryId = row[PictureColumn.CategoryId] as int?;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
