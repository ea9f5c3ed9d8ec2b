namespace Agent.Common.Models;

public class SchedulerVersionData
{
    /// <summary>
    /// Version string as returned by the scheduler's version endpoint.
    /// </summary>
    public string Version { get; set; }
}
