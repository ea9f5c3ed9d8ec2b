using System;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;

namespace Agent.Common.Services;

/// <summary>
/// Neither Execute method takes a CancellationToken, so a running task is stopped through
/// CancelTask with its event id. FreeSlotsCount is the unused part of SlotsCount.
/// </summary>
public interface ITaskExecutor
{
    /// <summary>
    /// Выполняет определенную задачу.
    /// </summary>
    /// <param name="taskEvent">Событие на запуск задачи.</param>
    /// <returns>Результат выполнения задачи</returns>
    Task<AgentTaskResultEvent> Execute(AgentTaskEvent taskEvent);

    /// <summary>
    /// Выполняет определенную задачу постоянно(бесконечно при ошибке).
    /// </summary>
    /// <param name="taskEvent">Событие на запуск задачи.</param>
    Task ExecuteContinuously(AgentTaskEvent taskEvent);

    /// <summary>
    /// Отменяет выполнение конкретной задачи.
    /// </summary>
    /// <param name="taskEventId">Id задачи.</param>
    void CancelTask(Guid taskEventId);

    /// <summary>
    /// Получить количество слотов для одновременных задач
    /// </summary>
    int SlotsCount { get; }

    /// <summary>
    /// Количество свободных слотов для одновременных задач
    /// </summary>
    int FreeSlotsCount { get; }
}
