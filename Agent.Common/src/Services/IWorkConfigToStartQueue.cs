/*
 * Declares a collection contract for AgentTaskEvent items: count, add one, take one and clear all.
 */
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;

namespace Agent.Common.Services;

public interface IWorkConfigToStartQueue
{
    int Count { get; }
    void Enqueue(AgentTaskEvent workConfigAgentTaskEvent);

    AgentTaskEvent Dequeue();

    void Clear();
}
