using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PrivaLio
{
    /// <summary>
    /// One page of a PaginatedList: an ArrayList that SaveToFile writes out to a temporary file and
    /// empties, and LoadFromFile reads back.
    /// </summary>
    [Serializable]
    public class SpillableArrayList : ArrayList
    {
        private PageState state = PageState.None;
        private string fileName;

        public SpillableArrayList(int capacity) : base(capacity)
        {
        }

        public PageState GetPageState()
        {
            return state;
        }

        public void SaveToFile()
        {
            if (fileName == null)
                fileName = Path.GetTempFileName();
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, new ArrayList(this));
            }
            this.Clear();
            state = PageState.Saved;
        }

        public void LoadFromFile()
        {
            ArrayList items;
            using (FileStream stream = new FileStream(fileName, FileMode.Open))
            {
                items = (ArrayList)new BinaryFormatter().Deserialize(stream);
            }
            this.Clear();
            this.AddRange(items);
            state = PageState.Retrived;
        }
    }
}
