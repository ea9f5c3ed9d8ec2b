using System;

namespace Agent.Common.Models;

/// <summary>
/// Settings a task carries in its storage.
/// </summary>
public class CommonTaskConfiguration
{
    /// <summary>
    /// Timeout in seconds; 0 means the agent's default.
    /// </summary>
    public int Timeout { get; set; }

    public TimeSpan GetTaskTimeout(TimeSpan defaultTimeout)
    {
        return Timeout > 0 ? TimeSpan.FromSeconds(Timeout) : defaultTimeout;
    }
}
