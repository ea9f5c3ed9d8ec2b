using System;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Configuration;
using Agent.Common.Events;
using Agent.Common.Services;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;
using Ixtalor.YamlEngine;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Agent.Common.Runners.Yaml;

/// <summary>
/// Runs a task's script through the YAML engine; each output line goes to the log buffer under the
/// task event id.
/// </summary>
public class YamlRunner : IRunner
{
    private static readonly TimeSpan _restartDelay = TimeSpan.FromSeconds(5);

    private readonly ILogBuffer _logBuffer;
    private readonly IEventContext _eventContext;
    private readonly ILogger<YamlRunner> _logger;
    private readonly string _pluginsPath;

    public YamlRunner(ILogBuffer logBuffer, IEventContext eventContext, ILogger<YamlRunner> logger, IOptions<Settings> settings)
    {
        _logBuffer = logBuffer;
        _eventContext = eventContext;
        _logger = logger;
        _pluginsPath = settings.Value.Plugins.CSharpPath;
    }

    public async Task<AgentTaskResultEvent> Process(AgentTaskEvent taskEvent, CancellationToken cancellationToken = default)
    {
        // Success is reported only when Run returns; an exception goes to the caller instead of a
        // failed result.
        await CreateEngine(taskEvent.Id).Run(taskEvent.TaskInfo.Script, cancellationToken);
        return new AgentTaskResultEvent(taskEvent, new AgentTaskResult { Success = true });
    }

    public async Task ProcessContinuously(AgentTaskEvent taskEvent, CancellationToken cancellationToken = default)
    {
        // One engine is reused across every restart.
        var engine = CreateEngine(taskEvent.Id);

        // Only cancellation ends the loop: the filter lets exceptions from Run pass through once
        // cancellation is requested, and Task.Delay throws on cancellation.
        while (true)
        {
            try
            {
                await engine.Run(taskEvent.TaskInfo.Script, cancellationToken);
                _logger.LogInformation("Work config task {TaskEventId} finished, it is started again.", taskEvent.Id);
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogError(e, "Work config task {TaskEventId} failed, it is started again. Details: {Message}", taskEvent.Id, e.Message);
            }

            // Waits 5 s after both success and failure, so a script that exits at once does not
            // restart in a tight loop.
            await Task.Delay(_restartDelay, cancellationToken);
        }
    }

    private YamlScriptEngine CreateEngine(Guid taskEventId)
    {
        // When no OnBeforePluginRun handler is set, a completed task is returned, so the engine
        // never awaits null.
        return new YamlScriptEngine(
            _pluginsPath,
            command => _eventContext.OnBeforePluginRun?.Invoke(new BeforeAgentPluginRunArgs(command)) ?? Task.CompletedTask,
            line => _logBuffer.AddLog(taskEventId, line, AgentLogLineTypes.Info, DateTimeOffset.Now),
            line => _logBuffer.AddLog(taskEventId, line, AgentLogLineTypes.Error, DateTimeOffset.Now));
    }
}
