// Stand-in for the phone's isolated-storage settings (System.IO.IsolatedStorage), kept in memory.
// The files of isolated storage come from .NET itself.
using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static readonly IsolatedStorageSettings _applicationSettings = new IsolatedStorageSettings();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings; }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>
        /// The values live in memory only, so there is nothing to write.
        /// </summary>
        public void Save()
        {
        }
    }
}
