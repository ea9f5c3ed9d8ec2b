using System;
using System.Threading.Tasks;
using Agent.Common.Events;

namespace Agent.Common.Services.Implementation;

public class EventContext : IEventContext
{
    private Func<BeforeAgentPluginRunArgs, Task> _onBeforePluginRun;

    /// <summary>
    /// Write-once handler: a second non-null assignment throws. Assigning null leaves the slot open
    /// for a later set.
    /// </summary>
    public Func<BeforeAgentPluginRunArgs, Task> OnBeforePluginRun
    {
        get => _onBeforePluginRun;
        set
        {
            if (_onBeforePluginRun is not null)
            {
                throw new InvalidOperationException("Handler is already defined.");
            }

            _onBeforePluginRun = value;
        }
    }
}
