// Stand-in for the maker's Ixtalor.Core.Models.Agents library, which no registry serves.
using System;
using System.Collections.Generic;
using Ixtalor.Core.Models.Agents.Scheduler.AgentConfigs;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;
using Ixtalor.Core.Models.Agents.Types;

namespace Ixtalor.Core.Models.Agents.Scheduler
{
    public class AgentInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int SlotsCount { get; set; }
        public OperationSystemType OperationSystemType { get; set; }
        public string Key { get; set; }
        public string Version { get; set; }
        public List<string> Labels { get; set; }
        public string Ip { get; set; }
        public AgentConnectConfig ConnectConfig { get; set; }
        public List<SchedulerAgentPlugin> Plugins { get; set; }
        public List<AgentLocalWorkConfig> WorkConfigs { get; set; }
    }

    public class AgentRegistrationResult
    {
        public AgentRegistrationResultTypes Result { get; set; }
        public string Message { get; set; }
        public Guid AgentId { get; set; }
        public List<WorkConfigInfo> WorkConfigs { get; set; } = new();
    }

    public enum AgentRegistrationResultTypes
    {
        Success,
        Failure
    }

    /// <summary>
    /// Local work-config files hold engine scripts, so Yaml is the same script type.
    /// </summary>
    public enum AgentTaskScriptTypes
    {
        YamlEngineScript,
        Yaml = YamlEngineScript
    }

    /// <summary>
    /// Filled by Mapster from a loaded plugin: PluginTaskCommand flattens PluginTask.Command.
    /// </summary>
    public class SchedulerAgentPlugin
    {
        public string PluginTaskCommand { get; set; }
    }

    public class AgentLocalWorkConfig
    {
        public string Name { get; set; }
    }
}

namespace Ixtalor.Core.Models.Agents.Scheduler.AgentConfigs
{
    public class AgentConnectConfig
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }
}

namespace Ixtalor.Core.Models.Agents.Types
{
    public enum OperationSystemType
    {
        Windows,
        Linux
    }
}
