// Stand-in for the maker's Ixtalor.Plugins library, which no registry serves.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Ixtalor.Plugins.Models;

namespace Ixtalor.Plugins.Models
{
    public class Plugin
    {
        public PluginTask PluginTask { get; set; }
    }

    public class PluginTask
    {
        public string Command { get; set; }
    }
}

namespace Ixtalor.Plugins.Services
{
    public interface IPluginLoader
    {
        void LoadPlugins(string folder);
    }

    public interface IPluginManager
    {
        IEnumerable<Plugin> Plugins { get; }
    }

    /// <summary>
    /// Registers the plugin unpacked in a folder under the folder's name, which is its command.
    /// </summary>
    public class PluginManager : IPluginManager, IPluginLoader
    {
        private readonly ConcurrentDictionary<string, Plugin> _plugins = new();

        public IEnumerable<Plugin> Plugins => _plugins.Values;

        public void LoadPlugins(string folder)
        {
            var command = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder));
            _plugins[command] = new Plugin { PluginTask = new PluginTask { Command = command } };
        }
    }
}
