// Stand-in for the scheduler server (a server that commands other machines), not the real one.
// Serves the version endpoint and the scheduler hub, prints what agents send, and takes plain
// HTTP calls that send tasks, cancellations and work configs to the connected agents.
using System;
using System.IO;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SchedulerServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();
        builder.Services.AddSingleton<SchedulerState>();

        var app = builder.Build();
        app.MapGet("/api/pl/scheduler/version", (IConfiguration configuration) => new { version = configuration["Version"] ?? "1.1.0" });
        app.MapHub<SchedulerHub>("/api/pl/hubs/scheduler");

        // Body: the task's YAML script; query timeout: seconds, put into the task's storage.
        app.MapPost("/tasks", async (HttpRequest request, int? timeout, IHubContext<SchedulerHub> hub) =>
        {
            var taskEvent = new AgentTaskEvent
            {
                TaskInfo = new AgentTaskInfo
                {
                    Script = await new StreamReader(request.Body).ReadToEndAsync(),
                    ScriptType = AgentTaskScriptTypes.YamlEngineScript,
                    StorageJson = timeout is null ? null : $"{{\"timeout\": {timeout}}}"
                }
            };
            await hub.Clients.All.SendAsync("ExecuteTask", taskEvent);
            return taskEvent.Id;
        });
        app.MapPost("/tasks/{id:guid}/cancel", (Guid id, IHubContext<SchedulerHub> hub) => hub.Clients.All.SendAsync("CancelTask", id));
        app.MapPost("/workconfigs", (IHubContext<SchedulerHub> hub, SchedulerState state) =>
            hub.Clients.All.SendAsync("UpdateWorkConfigs", state.ReadWorkConfigs()));

        return app;
    }
}
