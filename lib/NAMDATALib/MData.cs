using System;
using System.Collections;
using System.Collections.Generic;

namespace NAMDATALib
{
    /// <summary>
    /// An ordered bag of values, each under an optional name: parameters and options of a save,
    /// records of a fetch, and the field values of one record (named by field sequence).
    /// </summary>
    public interface IMData : IEnumerable
    {
        int Count { get; }

        /// <summary>
        /// The value of the item named key; an integer key that names no item is a position.
        /// Setting a name that is not there adds it.
        /// </summary>
        dynamic this[object key] { get; set; }

        string get_Name(int index);
        void Add(object value, string name = null);
        bool Contains(string name);
    }

    public class MData : IMData
    {
        private readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        public int Count => this.items.Count;

        public dynamic this[object key]
        {
            get
            {
                var index = this.IndexOf(key);
                return index < 0 ? null : this.items[index].Value;
            }
            set
            {
                var index = this.IndexOf(key);
                if (index < 0)
                    this.items.Add(new KeyValuePair<string, object>(Convert.ToString(key), (object)value));
                else
                    this.items[index] = new KeyValuePair<string, object>(this.items[index].Key, (object)value);
            }
        }

        public string get_Name(int index) => this.items[index].Key;

        public void Add(object value, string name = null)
        {
            this.items.Add(new KeyValuePair<string, object>(name, value));
        }

        public bool Contains(string name) => this.items.FindIndex(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase)) >= 0;

        private int IndexOf(object key)
        {
            var name = Convert.ToString(key);
            var index = this.items.FindIndex(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && key is int position && position >= 0 && position < this.items.Count)
                index = position;
            return index;
        }

        public IEnumerator GetEnumerator() => this.items.GetEnumerator();
    }
}
