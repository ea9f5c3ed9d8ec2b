namespace Agent.Common.Configuration;

public static class AppConstants
{
    /// <summary>
    /// Sent to the scheduler as AgentInfo.Version when the agent registers.
    /// </summary>
    public const string AgentVersion = "1.1.0";
}
