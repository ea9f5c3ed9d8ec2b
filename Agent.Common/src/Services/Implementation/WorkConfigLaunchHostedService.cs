using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Agent.Common.Services.Implementation;

/// <summary>
/// Starts the queued work configs while the executor has free slots.
/// </summary>
public class WorkConfigLaunchHostedService : BackgroundService
{
    /// <summary>
    /// A queued start waits at most about one cycle before a free slot is noticed.
    /// </summary>
    private static readonly TimeSpan _cycleDuration = TimeSpan.FromSeconds(1);

    private readonly IWorkConfigToStartQueue _workConfigToStartQueue;
    private readonly ITaskExecutor _taskExecutor;
    private readonly ILogger<WorkConfigLaunchHostedService> _logger;

    public WorkConfigLaunchHostedService(
        IWorkConfigToStartQueue workConfigToStartQueue,
        ITaskExecutor taskExecutor,
        ILogger<WorkConfigLaunchHostedService> logger)
    {
        _workConfigToStartQueue = workConfigToStartQueue;
        _taskExecutor = taskExecutor;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // FreeSlotsCount is checked before Dequeue, so no event is taken from the queue while
            // every slot is busy.
            while (_taskExecutor.FreeSlotsCount > 0 && _workConfigToStartQueue.Dequeue() is { } taskEvent)
            {
                // Not awaited: the slot is taken before the first await, and the run goes on
                // until it is cancelled.
                _ = Run(taskEvent);
            }

            // Stopping cancels the delay, which throws and ends ExecuteAsync.
            await Task.Delay(_cycleDuration, stoppingToken);
        }
    }

    private async Task Run(AgentTaskEvent taskEvent)
    {
        try
        {
            await _taskExecutor.ExecuteContinuously(taskEvent);
            _logger.LogInformation("Work config task {TaskEventId} ended.", taskEvent.Id);
        }
        catch (Exception e)
        {
            // Every ending, cancellation included, is logged at Information, and no exception
            // escapes the discarded task.
            _logger.LogInformation("Work config task {TaskEventId} ended: {Message}", taskEvent.Id, e.Message);
        }
    }
}
