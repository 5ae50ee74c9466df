// Stand-in for GH_IO (Grasshopper's file archive): a chunk keeps its named values in memory instead of
// writing them to a .gh file, so an object written into it can be read back into a new one.

using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string itemName, bool itemValue);
        void SetInt32(string itemName, int itemValue);
        void SetString(string itemName, string itemValue);
    }

    public interface GH_IReader
    {
        bool GetBoolean(string itemName);
        int GetInt32(string itemName);
        string GetString(string itemName);
        bool ItemExists(string itemName);
    }

    /// <summary>
    /// A chunk of an archive: the values written into it under their names, to be read back by name.
    /// </summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _Items = new Dictionary<string, object>();

        public void SetBoolean(string itemName, bool itemValue) => _Items[itemName] = itemValue;
        public void SetInt32(string itemName, int itemValue) => _Items[itemName] = itemValue;
        public void SetString(string itemName, string itemValue) => _Items[itemName] = itemValue;

        public bool GetBoolean(string itemName) => (bool)Find(itemName);
        public int GetInt32(string itemName) => (int)Find(itemName);
        public string GetString(string itemName) => (string)Find(itemName);
        public bool ItemExists(string itemName) => _Items.ContainsKey(itemName);

        private object Find(string itemName)
        {
            if (!_Items.TryGetValue(itemName, out object value))
            {
                throw new KeyNotFoundException($"The chunk holds no item named \"{itemName}\".");
            }
            return value;
        }
    }
}
