using System;

namespace Agent.Common.Configuration;

public static class AppOptions
{
    /// <summary>
    /// Id handed out by the scheduler at registration.
    /// </summary>
    public static Guid AgentId { get; set; }

    /// <summary>
    /// When set, the scheduler's certificate is not checked.
    /// </summary>
    public static bool IsInsecure { get; set; }
}
