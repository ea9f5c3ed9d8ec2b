using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;

namespace Agent.Common.Services;

/// <summary>
/// GetLocal is synchronous and returns what is held locally; Load fetches from the server and
/// Update reports progress, both asynchronously.
/// </summary>
public interface IWorkConfigManager
{
    /// <summary>
    /// Получить данные о рабочих конфигах
    /// </summary>
    IEnumerable<WorkConfigInfo> GetLocal();

    /// <summary>
    /// Отдать данные о рабочих конфигах с сервера
    /// </summary>
    Task Load(CancellationToken cancellationToken);

    /// <summary>
    /// Обновить прогресс для запущенной на данный момент задачи
    /// </summary>
    Task Update(IEnumerable<WorkConfigInfo> workConfigs);

    /// <summary>
    /// Количество запущенных задач
    /// </summary>
    int ExecutingCount { get; }
}
