using System.Collections.Generic;
using Agent.Common.Abstract;
using Agent.Common.Configuration;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;
using Ixtalor.Plugins.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Agent.Common.Services.Implementation.ConnectionManagers;

/// <summary>
/// Scheduler API 1.x after 1.0.0: adds the work config updates sent by the server.
/// </summary>
public class ConnectionManagerV1_1 : ConnectionManagerV1_0
{
    public ConnectionManagerV1_1(
        IWorkConfigManager workConfigManager,
        ILogger<ConnectionManager> logger,
        IPluginLoader pluginLoader,
        IKeyAccessor keyAccessor,
        IConnectConfigService connectConfigService,
        IPluginManager pluginManager,
        IOptions<Settings> settings,
        ITaskExecutor taskExecutor,
        IEventContext eventContext)
        : base(workConfigManager, logger, pluginLoader, keyAccessor, connectConfigService, pluginManager, settings, taskExecutor, eventContext)
    {
        // The server sends the full list in "UpdateWorkConfigs", and it is passed straight to
        // Update. The handler is registered in the constructor, so each instance subscribes
        // exactly once.
        Connection.On<IEnumerable<WorkConfigInfo>>("UpdateWorkConfigs", workConfigManager.Update);
    }
}
