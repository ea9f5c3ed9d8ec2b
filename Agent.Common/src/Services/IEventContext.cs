/*
 * Holds one async callback taking BeforeAgentPluginRunArgs; assigning the property replaces the
 * previous handler.
 */
using System;
using System.Threading.Tasks;
using Agent.Common.Events;

namespace Agent.Common.Services;

public interface IEventContext
{
    Func<BeforeAgentPluginRunArgs, Task> OnBeforePluginRun { get; set; }
}
