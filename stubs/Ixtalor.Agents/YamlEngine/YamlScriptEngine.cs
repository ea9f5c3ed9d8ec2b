// Stand-in for the maker's Ixtalor.YamlEngine library, which no registry serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixtalor.ShellProvider.Languages;
using Ixtalor.YamlEngine.Exceptions;
using YamlDotNet.Serialization;

namespace Ixtalor.YamlEngine.Exceptions
{
    public class ShellException : Exception
    {
        public ShellException(string message) : base(message)
        {
        }
    }
}

namespace Ixtalor.YamlEngine
{
    /// <summary>
    /// Runs a script's steps in order: "run" is a shell command, "plugin" runs
    /// &lt;plugins&gt;/&lt;name&gt;/run.sh after awaiting the before-run callback with the name.
    /// </summary>
    public class YamlScriptEngine
    {
        private readonly string _pluginsPath;
        private readonly Func<string, Task> _onBeforePluginRun;
        private readonly Action<string> _onOutput;
        private readonly Action<string> _onError;

        public YamlScriptEngine(string pluginsPath, Func<string, Task> onBeforePluginRun, Action<string> onOutput, Action<string> onError)
        {
            _pluginsPath = pluginsPath;
            _onBeforePluginRun = onBeforePluginRun;
            _onOutput = onOutput;
            _onError = onError;
        }

        public async Task Run(string script, CancellationToken cancellationToken)
        {
            var document = new Deserializer().Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(script);

            foreach (var step in document["steps"])
            {
                string command;
                if (step.TryGetValue("plugin", out var plugin))
                {
                    await _onBeforePluginRun(plugin);
                    command = $"\"{Path.GetFullPath(Path.Combine(_pluginsPath, plugin, "run.sh"))}\"";
                }
                else
                {
                    command = step["run"];
                }

                var exitCode = await ShellRunner.Run(command, _onOutput, _onError, cancellationToken);
                if (exitCode != 0)
                {
                    throw new ShellException($"Step \"{command}\" exited with code {exitCode}.");
                }
            }
        }
    }
}
