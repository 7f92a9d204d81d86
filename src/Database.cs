using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Tool.Database
{
    /// <summary>
    /// A data table: Resources/Database/&lt;table class name&gt;.json, a JSON object of rows by key
    /// ("1", "2", ...).
    /// </summary>
    public abstract class Database<T> where T : class
    {
        private readonly Dictionary<string, T> rows;

        protected Database()
        {
            TextAsset table = Resources.Load<TextAsset>("Database/" + GetType().Name);
            rows = JsonConvert.DeserializeObject<Dictionary<string, T>>(table.text);
        }

        /// <summary>
        /// The row of this key, or null.
        /// </summary>
        public T GetDataByKey(string key)
        {
            T row;
            rows.TryGetValue(key, out row);
            return row;
        }

        public int GetCount()
        {
            return rows.Count;
        }
    }
}
