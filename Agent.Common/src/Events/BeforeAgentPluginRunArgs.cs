namespace Agent.Common.Events;

/// <summary>
/// Handed to IEventContext.OnBeforePluginRun before a plugin step runs.
/// </summary>
public class BeforeAgentPluginRunArgs
{
    public BeforeAgentPluginRunArgs(string command)
    {
        Command = command;
    }

    public string Command { get; }
}
