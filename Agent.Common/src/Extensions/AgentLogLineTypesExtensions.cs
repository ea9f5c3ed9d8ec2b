using Ixtalor.Core.Models.Agents.Scheduler.Logs;

namespace Agent.Common.Extensions;

public static class AgentLogLineTypesExtensions
{
    /// <summary>
    /// The tag written before a line of task output, for example "error".
    /// </summary>
    public static string Convert(this AgentLogLineTypes type)
    {
        return type.ToString().ToLowerInvariant();
    }
}
