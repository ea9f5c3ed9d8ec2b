using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;

namespace Agent.Common.Services;

/// <summary>
/// AddLog accepts a null taskEventId, yet GetOutput takes a non-nullable Guid, so output is
/// retrievable only per task event.
/// </summary>
public interface ILogBuffer
{
    /// <summary>
    /// Добавить лог
    /// </summary>
    void AddLog(Guid? taskEventId, string log, AgentLogLineTypes type, DateTimeOffset timestamp);

    /// <summary>
    /// Добавить логи
    /// </summary>
    void AddLogs(IEnumerable<AgentLogLine> logs);

    /// <summary>
    /// Отдать логи из буфера
    /// </summary>
    Task<IEnumerable<AgentLog>> FetchLogs();

    /// <summary>
    /// Получить лог по событию задачи
    /// </summary>
    string GetOutput(Guid taskEventId);
}
