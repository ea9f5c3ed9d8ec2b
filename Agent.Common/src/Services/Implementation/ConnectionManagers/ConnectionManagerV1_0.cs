using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Abstract;
using Agent.Common.Configuration;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.Plugins.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Agent.Common.Services.Implementation.ConnectionManagers;

/// <summary>
/// Scheduler API 1.0.0: runs the tasks the server sends, cancels them on request and fetches
/// missing plugins before a plugin step.
/// </summary>
public class ConnectionManagerV1_0 : ConnectionManager
{
    private readonly ITaskExecutor _taskExecutor;
    private readonly IEventContext _eventContext;
    private readonly ILogger<ConnectionManager> _logger;

    public ConnectionManagerV1_0(
        IWorkConfigManager workConfigManager,
        ILogger<ConnectionManager> logger,
        IPluginLoader pluginLoader,
        IKeyAccessor keyAccessor,
        IConnectConfigService connectConfigService,
        IPluginManager pluginManager,
        IOptions<Settings> settings,
        ITaskExecutor taskExecutor,
        IEventContext eventContext)
        : base(workConfigManager, logger, pluginLoader, keyAccessor, connectConfigService, pluginManager, settings)
    {
        _taskExecutor = taskExecutor;
        _eventContext = eventContext;
        _logger = logger;

        // Handlers are registered before Open starts the connection, so no ExecuteTask call
        // arrives without a handler.
        Connection.On<AgentTaskEvent>("ExecuteTask", ExecuteTask);
        // The task event id goes straight to the executor.
        Connection.On<Guid>("CancelTask", _taskExecutor.CancelTask);
    }

    public override Task Open(CancellationToken cancellationToken = default)
    {
        // Created first, because File.Create in LoadPlugin does not create missing folders.
        Directory.CreateDirectory(Settings.Plugins.CSharpPath);
        // Replaces any earlier handler; LoadPlugin runs here without a cancellation token.
        _eventContext.OnBeforePluginRun = args => LoadPlugin(args.Command);
        return base.Open(cancellationToken);
    }

    /// <summary>
    /// Starts the task and returns, so the connection can take CancelTask while the task runs.
    /// </summary>
    private void ExecuteTask(AgentTaskEvent taskEvent)
    {
        // Exceptions are caught inside ExecuteAndSendResult, so the discarded task never faults
        // unobserved.
        _ = ExecuteAndSendResult(taskEvent);
    }

    private async Task ExecuteAndSendResult(AgentTaskEvent taskEvent)
    {
        try
        {
            var result = await _taskExecutor.Execute(taskEvent);
            // A result is sent only on success; when Execute or the send throws, the error is
            // logged and the server gets no result.
            await Connection.SendAsync("ReceiveTaskResult", result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Agent task {TaskEventId} was not run. Details: {Message}", taskEvent.Id, e.Message);
        }
    }
}
