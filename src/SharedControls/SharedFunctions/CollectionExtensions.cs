using System.Collections.Generic;

namespace SharedFunctions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the value to the set of the key, creating the set when the key is new.
        /// </summary>
        public static void AddSingle(this Dictionary<int, HashSet<int>> dictionary, int key, int value)
        {
            HashSet<int> values;
            // One lookup serves a key that already exists; a value already in the set is ignored.
            if (!dictionary.TryGetValue(key, out values))
                dictionary.Add(key, values = new HashSet<int>());
            values.Add(value);
        }
    }
}
