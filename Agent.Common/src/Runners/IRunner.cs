using System.Threading;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;

namespace Agent.Common.Runners;

/// <summary>
/// Runs task events: Process yields an AgentTaskResultEvent for a scheduled run, while
/// ProcessContinuously yields no result object.
/// </summary>
public interface IRunner
{
    /// <summary>
    /// Запуск scheduled задачи
    /// </summary>
    /// <param name="taskEvent">Событие на запуск задачи</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Результат выполнения задачи</returns>
    Task<AgentTaskResultEvent> Process(AgentTaskEvent taskEvent, CancellationToken cancellationToken = default);

    /// <summary>
    /// Процесс постоянно запущеных задач
    /// </summary>
    Task ProcessContinuously(AgentTaskEvent taskEvent, CancellationToken cancellationToken = default);
}
