using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Configuration;
using Agent.Common.Extensions;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;

namespace Agent.Common.Services.Implementation;

/// <summary>
/// Buffers agent log lines for periodic sending and keeps a per-task text output that GetOutput
/// hands out once.
/// </summary>
public class LogBuffer : ILogBuffer
{
    /// <summary>
    /// Static, so it serialises FetchLogs across all LogBuffer instances.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    
    private readonly ConcurrentDictionary<Guid, IEnumerable<AgentLogLine>> _logs = new();
    
    private readonly ConcurrentDictionary<Guid, string> _aggregatedTaskLogs = new();

    public void AddLog(Guid? taskEventId, string log, AgentLogLineTypes type, DateTimeOffset timestamp)
    {
        var lines = new AgentLogLine[]
        {
            new()
            {
                TaskEventId = taskEventId ?? Guid.Empty,
                Type = type,
                Value = log,
                Timestamp = timestamp,
            }
        };

        AddLogs(lines);
    }
    
    public void AddLogs(IEnumerable<AgentLogLine> logs)
    {
        // All lines go under the current AgentId, so lines added before registration sit under
        // that earlier id value.
        _logs.AddOrUpdate(
            AppOptions.AgentId,
            logs,
            (id, values) => values.Concat(logs).ToList());

        // Lines without a task id go to the send buffer only, not to task output. Groups are
        // joined one line per entry, for example "[x] a" + NewLine + "[y] b".
        foreach (var taskLog in logs.Where(x => x.TaskEventId != Guid.Empty).GroupBy(x => x.TaskEventId))
        {
            var aggregatedLog = string.Join(
                Environment.NewLine,
                taskLog.Select(x => $"[{x.Type.Convert()}] {x.Value}"));
            
            _aggregatedTaskLogs.AddOrUpdate(
                taskLog.Key,
                aggregatedLog,
                (id, output) => string.Join(Environment.NewLine, output, aggregatedLog));
        }
    }

    /// <summary>
    /// Takes each agent's lines out of the buffer on their own, so lines that AddLogs adds meanwhile
    /// stay for the next fetch.
    /// </summary>
    public async Task<IEnumerable<AgentLog>> FetchLogs()
    {
        await _semaphore.WaitAsync();

        try
        {
            var result = _logs.Select(x => new AgentLog
                {
                    AgentId = x.Key,
                    OutputLines = _logs.TryRemove(x.Key, out var lines) ? lines : x.Value
                })
                .ToList();

            return result;
        }
        finally
        {
            _semaphore.Release();
        }
    }
    
    public string GetOutput(Guid taskEventId)
    {
        // Removing on read means a second call for the same task returns an empty string.
        return _aggregatedTaskLogs.TryRemove(taskEventId, out var output) ? output : string.Empty;
    }
}
