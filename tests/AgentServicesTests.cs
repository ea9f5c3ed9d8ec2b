using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Configuration;
using Agent.Common.Exceptions;
using Agent.Common.Extensions;
using Agent.Common.Services;
using Agent.Common.Services.Implementation;
using Agent.Common.Services.Implementation.ConnectionManagers;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

public class AgentServicesTests
{
    private const string SleepScript = "steps:\n  - run: sleep 30\n";

    internal static ServiceProvider BuildServices(Action<Settings> configure = null) =>
        new ServiceCollection()
            .AddLogging()
            .AddAgentServices()
            .Configure<Settings>(settings =>
            {
                settings.BaseUri = "http://127.0.0.1:9/";
                settings.Key = "test-key";
                settings.Agent.SlotsCount = 2;
                configure?.Invoke(settings);
            })
            .BuildServiceProvider();

    private static AgentTaskEvent TaskEvent(string script, string storage = null) =>
        new() { TaskInfo = new AgentTaskInfo { Script = script, ScriptType = AgentTaskScriptTypes.YamlEngineScript, StorageJson = storage } };

    private static WorkConfigInfo WorkConfig(long id, string script) =>
        new() { Id = id, Name = "config" + id, Script = script, ScriptType = AgentTaskScriptTypes.YamlEngineScript };

    [Theory]
    [InlineData("0.9.0", null)]
    [InlineData("1.0.0", typeof(ConnectionManagerV1_0))]
    [InlineData("1.0.3", typeof(ConnectionManagerV1_1))]
    [InlineData("1.2.0", typeof(ConnectionManagerV1_1))]
    [InlineData("2.0.0", null)]
    public void ConnectionManagerRepository_PicksManagerByVersion(string version, Type expected)
    {
        var repository = BuildServices().GetRequiredService<IConnectionManagerRepository>();

        if (expected is null)
        {
            Assert.Throws<SchedulerException>(() => repository.Get(Version.Parse(version)));
        }
        else
        {
            Assert.IsType(expected, repository.Get(Version.Parse(version)));
        }
    }

    [Fact]
    public async Task TaskExecutor_ReturnsOutputOrError()
    {
        var executor = BuildServices().GetRequiredService<ITaskExecutor>();

        var result = await executor.Execute(TaskEvent("steps:\n  - run: echo first\n  - run: echo second >&2\n"));
        Assert.True(result.Result.Success);
        Assert.True(result.IsCompressed);
        Assert.Equal($"[info] first{Environment.NewLine}[error] second", result.Decompress());

        var failed = await executor.Execute(TaskEvent("steps:\n  - run: echo before\n  - run: exit 3\n  - run: echo after\n"));
        Assert.False(failed.Result.Success);
        Assert.Contains("code 3", failed.Result.Message);
        Assert.Equal("[info] before", failed.Decompress());

        var unsupported = TaskEvent(SleepScript);
        unsupported.TaskInfo.ScriptType = (AgentTaskScriptTypes)1;
        await Assert.ThrowsAsync<NotImplementedException>(() => executor.Execute(unsupported));
        await Assert.ThrowsAsync<NotImplementedException>(() => executor.ExecuteContinuously(unsupported));
        Assert.Equal(executor.SlotsCount, executor.FreeSlotsCount);
    }

    [Fact]
    public async Task TaskExecutor_CancelsOnTimeoutAndOnRequest_AndRefusesWithoutFreeSlot()
    {
        var executor = BuildServices(settings => settings.Agent.SlotsCount = 1).GetRequiredService<ITaskExecutor>();

        var timedOut = await executor.Execute(TaskEvent(SleepScript, "{\"timeout\": 1}"));
        Assert.Equal("Agent task was cancelled.", timedOut.Result.Message);

        var sleeping = TaskEvent(SleepScript);
        var running = executor.Execute(sleeping);
        await Assert.ThrowsAsync<SlotsOverflowException>(() => executor.Execute(TaskEvent(SleepScript)));

        executor.CancelTask(sleeping.Id);
        var cancelled = await running.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Agent task was cancelled.", cancelled.Result.Message);
        Assert.Equal(sleeping.Id, cancelled.TaskEventId);
        Assert.Equal(1, executor.FreeSlotsCount);
    }

    [Fact]
    public async Task WorkConfigManager_QueuesRestartsAndCancels()
    {
        var services = BuildServices();
        var manager = services.GetRequiredService<IWorkConfigManager>();
        var queue = services.GetRequiredService<IWorkConfigToStartQueue>();
        var executor = services.GetRequiredService<ITaskExecutor>();

        await manager.Update(new[] { WorkConfig(1, SleepScript) });
        await manager.Update(new[] { WorkConfig(1, SleepScript), WorkConfig(2, SleepScript) });
        Assert.Equal(2, queue.Count);
        var runs = new[] { executor.ExecuteContinuously(queue.Dequeue()), executor.ExecuteContinuously(queue.Dequeue()) };
        Assert.Equal(0, executor.FreeSlotsCount);

        const string changed = "steps:\n  - run: sleep 29\n";
        await manager.Update(new[] { WorkConfig(1, changed) });
        foreach (var run in runs)
        {
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => run.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        Assert.Equal(changed, queue.Dequeue().TaskInfo.Script);
        Assert.Equal(0, queue.Count);
        Assert.Equal(1, manager.ExecutingCount);

        var tooMany = new[] { WorkConfig(1, changed), WorkConfig(2, changed), WorkConfig(3, changed) };
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => manager.Update(tooMany));
        Assert.Equal("Too many workConfigs.", error.Message);
    }

    [Fact]
    public async Task LogBuffer_HandsOutTaskOutputOnceAndEmptiesOnFetch()
    {
        var buffer = new LogBuffer();
        var taskEventId = Guid.NewGuid();
        buffer.AddLog(taskEventId, "a", AgentLogLineTypes.Info, DateTimeOffset.Now);
        buffer.AddLog(taskEventId, "b", AgentLogLineTypes.Error, DateTimeOffset.Now);
        buffer.AddLog(null, "agent line", AgentLogLineTypes.Info, DateTimeOffset.Now);

        Assert.Equal($"[info] a{Environment.NewLine}[error] b", buffer.GetOutput(taskEventId));
        Assert.Equal(string.Empty, buffer.GetOutput(taskEventId));

        var lines = (await buffer.FetchLogs()).SelectMany(x => x.OutputLines).Select(x => x.Value);
        Assert.Equal(new[] { "a", "b", "agent line" }, lines);
        Assert.Empty(await buffer.FetchLogs());
    }

    [Fact]
    public void EventContext_RefusesSecondHandler()
    {
        var context = new EventContext { OnBeforePluginRun = _ => Task.CompletedTask };

        Assert.Throws<InvalidOperationException>(() => context.OnBeforePluginRun = _ => Task.CompletedTask);
    }

    [Fact]
    public async Task FakeConnectionManager_RunsLocalWorkConfigs()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "local.yaml"), "steps:\n  - run: echo fake tick\n");
        var services = BuildServices(settings => settings.WorkConfigs.Path = folder);
        var launcher = ActivatorUtilities.CreateInstance<WorkConfigLaunchHostedService>(services);
        var buffer = services.GetRequiredService<ILogBuffer>();
        using var stop = new CancellationTokenSource();

        await launcher.StartAsync(default);
        var open = services.GetRequiredService<IConnectionManagerRepository>().Fake.Open(stop.Token);

        await EndToEndTests.WaitFor(async () => (await buffer.FetchLogs()).SelectMany(x => x.OutputLines).Any(x => x.Value == "fake tick"));
        Assert.Equal("local", services.GetRequiredService<IWorkConfigManager>().GetLocal().Single().Name);

        stop.Cancel();
        await open;
        await launcher.StopAsync(default);
    }
}
