using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;
using Microsoft.Extensions.Logging;

namespace Agent.Common.Services.Implementation.ConnectionManagers.Fake;

/// <summary>
/// Debug manager with no server: runs the local work configs and writes logs to its logger.
/// </summary>
public class FakeConnectionManager : ConnectionManager
{
    private readonly IWorkConfigManager _workConfigManager;
    private readonly ILogger<ConnectionManager> _logger;

    public FakeConnectionManager(IWorkConfigManager workConfigManager, ILogger<ConnectionManager> logger)
        : base(workConfigManager, logger)
    {
        _workConfigManager = workConfigManager;
        _logger = logger;
    }

    /// <summary>
    /// Open only returns once the token is cancelled. With the default token it never returns.
    /// </summary>
    public override async Task Open(CancellationToken cancellationToken = default)
    {
        await _workConfigManager.Load(cancellationToken);
        // Load runs first because GetLocal returns what it read. ToList hands Update a copy rather
        // than the manager's own collection.
        await _workConfigManager.Update(_workConfigManager.GetLocal().ToList());
        // WhenAny returns once the delay is cancelled, without throwing.
        await Task.WhenAny(Task.Delay(Timeout.Infinite, cancellationToken));
    }

    public override Task Close()
    {
        _logger.LogInformation("Connection stopped.");
        return Task.CompletedTask;
    }

    public override Task SendLogs(IEnumerable<AgentLog> taskLogs)
    {
        // Lines from every AgentLog are written in one flat run, and the AgentId of each group is
        // not logged.
        foreach (var line in taskLogs.SelectMany(x => x.OutputLines))
        {
            _logger.LogInformation("[{TaskEventId}] [{Type}] {Value}", line.TaskEventId, line.Type, line.Value);
        }

        return Task.CompletedTask;
    }
}
