// Part of the stand-in scheduler server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;
using Microsoft.Extensions.Hosting;

namespace SchedulerServer;

/// <summary>
/// What the stand-in knows: the connected agents by connection id, the task results it got, and its folders
/// workconfigs/ and plugins/ under the content root.
/// </summary>
public class SchedulerState
{
    public SchedulerState(IHostEnvironment environment)
    {
        WorkConfigsPath = Path.Combine(environment.ContentRootPath, "workconfigs");
        PluginsPath = Path.Combine(environment.ContentRootPath, "plugins");
    }

    public string WorkConfigsPath { get; }

    public string PluginsPath { get; }

    public ConcurrentDictionary<string, AgentInfo> Agents { get; } = new();

    public ConcurrentDictionary<Guid, AgentTaskResultEvent> Results { get; } = new();

    /// <summary>
    /// The *.yaml and *.yml files of the work configs folder, numbered 1, 2... by file name.
    /// </summary>
    public List<WorkConfigInfo> ReadWorkConfigs()
    {
        if (!Directory.Exists(WorkConfigsPath)) return new();

        return Directory.GetFiles(WorkConfigsPath)
            .Where(x => x.EndsWith(".yaml") || x.EndsWith(".yml"))
            .Order()
            .Select((path, i) => new WorkConfigInfo
            {
                Id = i + 1,
                Name = Path.GetFileNameWithoutExtension(path),
                Script = File.ReadAllText(path),
                ScriptType = AgentTaskScriptTypes.YamlEngineScript
            })
            .ToList();
    }
}
