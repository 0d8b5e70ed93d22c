// Stand-in for the phone platform's local settings (Windows.Storage.ApplicationData), kept in
// memory. The phone build uses the real one.
using System.Collections.Generic;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
        Existing
    }

    public sealed class ApplicationData
    {
        private static readonly ApplicationData _current = new ApplicationData();
        private readonly ApplicationDataContainer _localSettings = new ApplicationDataContainer();

        public static ApplicationData Current
        {
            get { return _current; }
        }

        public ApplicationDataContainer LocalSettings
        {
            get { return _localSettings; }
        }
    }

    public sealed class ApplicationDataContainer
    {
        private readonly Dictionary<string, ApplicationDataContainer> _containers = new Dictionary<string, ApplicationDataContainer>();
        /// <summary>
        /// Values are held in memory, so they are lost when the process ends and any object is
        /// accepted, unlike the phone's settings, which persist and take only serializable WinRT
        /// types.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ApplicationDataContainer()
        {
        }

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers
        {
            get { return _containers; }
        }

        public IDictionary<string, object> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Returns the existing container of that name, or makes it when the disposition is Always.
        /// </summary>
        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            ApplicationDataContainer container;
            if (!_containers.TryGetValue(name, out container))
            {
                if (disposition != ApplicationDataCreateDisposition.Always)
                {
                    throw new KeyNotFoundException(name);
                }
                container = new ApplicationDataContainer();
                _containers.Add(name, container);
            }
            return container;
        }

        public void DeleteContainer(string name)
        {
            _containers.Remove(name);
        }
    }
}
