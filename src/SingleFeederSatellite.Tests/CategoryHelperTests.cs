/*
 * Checks that CategoryHelper builds a category tree from two row sources, one asked with the tree
 * number and one with the language. Categories go under their parents and picture nodes under
 * their categories. The helpers Category and Picture build rows keyed by the column enums, the
 * form that PictureNode.Fill reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedFunctions;
using SingleFeederDBCore;
using Xunit;

namespace SingleFeederSatellite.Tests
{
    public class CategoryHelperTests
    {
        private static Dictionary<Enum, object> Category(int id, int? parentId, string name)
        {
            return new Dictionary<Enum, object> { { CategoryColumn.Id, id }, { CategoryColumn.ParentId, parentId }, { CategoryColumn.Name, name } };
        }

        private static Dictionary<Enum, object> Picture(int id, int setId, string name, int? categoryId)
        {
            return new Dictionary<Enum, object> { { PictureColumn.Id, id }, { PictureColumn.PictureSetId, setId }, { PictureColumn.Name, name }, { PictureColumn.CategoryId, categoryId } };
        }

        [Fact]
        public void NestsCategoriesAndPutsNodesUnderTheirCategory()
        {
            int askedTree = 0;
            string askedLanguage = null;
            // The rows come out of parent order: Ventile names parent 1 before Pumpen is listed,
            // and Verwaist names parent 99, which no row has.
            var helper = new CategoryHelper<PictureNode>(
                tree => { askedTree = tree; return new List<Dictionary<Enum, object>> { Category(2, 1, "Ventile"), Category(1, null, "Pumpen"), Category(3, 99, "Verwaist") }; },
                lang => { askedLanguage = lang; return new List<Dictionary<Enum, object>> { Picture(10, 100, "ventil", 2), Picture(11, 101, "logo", null), Picture(12, 102, "pumpe", 1) }; });

            var root = helper.GetTree("en");

            Assert.Equal((int)SingleFeeder.DocumentTree.Pictures, askedTree);
            Assert.Equal("en", askedLanguage);
            // Verwaist, whose parent is missing, is expected at the root, after Pumpen as in the
            // rows. Logo, with no category, is the only root node.
            Assert.Equal(new[] { "Pumpen", "Verwaist" }, root.Categories.Select(c => c.Name));
            Assert.Equal(new[] { "logo" }, root.Nodes.Select(n => n.Name));
            var pumps = root.Categories[0];
            Assert.Equal(new[] { 12 }, pumps.Nodes.Select(n => n.Id));
            var valves = Assert.Single(pumps.Categories);
            var valve = Assert.Single(valves.Nodes);
            Assert.Equal(100, valve.PictureSetId);
            Assert.True(root.Categories[1].IsEmpty);
            Assert.False(pumps.IsEmpty);
        }
    }
}
