using System.Collections.Concurrent;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;

namespace Agent.Common.Services.Implementation;

public class WorkConfigToStartQueue : IWorkConfigToStartQueue
{
    private readonly ConcurrentQueue<AgentTaskEvent> _queue = new();

    public int Count => _queue.Count;

    public void Enqueue(AgentTaskEvent workConfigAgentTaskEvent) => _queue.Enqueue(workConfigAgentTaskEvent);

    /// <summary>
    /// Returns null when the queue is empty.
    /// </summary>
    public AgentTaskEvent Dequeue() => _queue.TryDequeue(out var taskEvent) ? taskEvent : null;

    public void Clear() => _queue.Clear();
}
