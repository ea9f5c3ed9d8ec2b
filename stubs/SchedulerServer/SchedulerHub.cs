// Part of the stand-in scheduler server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;

namespace SchedulerServer;

public class SchedulerHub : Hub
{
    private readonly IConfiguration _configuration;
    private readonly SchedulerState _state;

    public SchedulerHub(IConfiguration configuration, SchedulerState state)
    {
        _configuration = configuration;
        _state = state;
    }

    public AgentRegistrationResult Register(AgentInfo agent)
    {
        if (agent.Key != _configuration["Key"])
        {
            Console.WriteLine($"Agent {agent.Name} refused: wrong key.");
            return new AgentRegistrationResult { Result = AgentRegistrationResultTypes.Failure, Message = "Wrong key." };
        }

        var agentId = Guid.NewGuid();
        var workConfigs = _state.ReadWorkConfigs();
        _state.Agents[Context.ConnectionId] = agent;
        Console.WriteLine($"Agent {agent.Name} ({agent.OperationSystemType}, {agent.Ip}, version {agent.Version}) registered as {agentId}; " +
            $"local work configs: [{string.Join(", ", agent.WorkConfigs.Select(x => x.Name))}]; " +
            $"plugins: [{string.Join(", ", agent.Plugins.Select(x => x.PluginTaskCommand))}]; sent {workConfigs.Count} work configs.");

        return new AgentRegistrationResult { Result = AgentRegistrationResultTypes.Success, AgentId = agentId, WorkConfigs = workConfigs };
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        if (_state.Agents.TryRemove(Context.ConnectionId, out var agent))
        {
            Console.WriteLine($"Agent {agent.Name} disconnected.");
        }

        return Task.CompletedTask;
    }

    public void ReceiveLogs(IEnumerable<AgentLog> logs)
    {
        foreach (var log in logs)
        foreach (var line in log.OutputLines)
        {
            Console.WriteLine($"log {log.AgentId} task {line.TaskEventId} [{line.Type}] {line.Value}");
        }
    }

    public void ReceiveTaskResult(AgentTaskResultEvent result)
    {
        _state.Results[result.TaskEventId] = result;
        Console.WriteLine($"result of task {result.TaskEventId}: success {result.Result.Success}, message {result.Result.Message}, output:");
        Console.WriteLine(result.Decompress());
    }

    /// <summary>
    /// Streams plugins/&lt;command&gt;.zip in chunks.
    /// </summary>
    public async IAsyncEnumerable<byte[]> LoadPlugin(string command, string version, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await using var file = File.OpenRead(Path.Combine(_state.PluginsPath, command + ".zip"));
        var buffer = new byte[64 * 1024];
        int read;
        while ((read = await file.ReadAsync(buffer, cancellationToken)) > 0)
        {
            yield return buffer[..read];
        }
    }
}
