// Stand-in for the Windows Runtime's Windows.Storage: Windows is the host and does not run here, so the app's
// local settings are held in memory for the life of the process.
using System.Collections.Generic;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public sealed class ApplicationDataContainer
    {
        private readonly Dictionary<string, ApplicationDataContainer> containers = new Dictionary<string, ApplicationDataContainer>();

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers => containers;

        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            if (!containers.ContainsKey(name))
            {
                containers[name] = new ApplicationDataContainer();
            }
            return containers[name];
        }
    }
}
