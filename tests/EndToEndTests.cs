using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SchedulerServer;

namespace Tests;

public class EndToEndTests
{
    internal static async Task WaitFor(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 200; i++)
        {
            if (await condition()) return;
            await Task.Delay(100);
        }

        Assert.Fail("The condition was not met in 20 s.");
    }

    [Fact]
    public async Task Agent_RegistersRunsCancelsAndFetchesPlugins()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "plugins"));
        var runScript = Path.Combine(root, "run.sh");
        File.WriteAllText(runScript, "#!/bin/sh\necho hello from plugin\n");
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(runScript, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        using (var zip = ZipFile.Open(Path.Combine(root, "plugins", "hello.zip"), ZipArchiveMode.Create))
        {
            zip.CreateEntry("hello/");
            zip.CreateEntryFromFile(runScript, "hello/run.sh");
        }

        var agentFolder = Path.Combine(root, "agent");
        Directory.CreateDirectory(Path.Combine(agentFolder, "workconfigs"));
        File.WriteAllText(Path.Combine(agentFolder, "workconfigs", "local.yml"), "steps:\n  - run: echo local\n");

        // A work config file that the server cannot read makes its Register throw until it is removed.
        var brokenWorkConfig = Path.Combine(root, "workconfigs", "broken.yaml");
        Directory.CreateDirectory(Path.GetDirectoryName(brokenWorkConfig));
        File.CreateSymbolicLink(brokenWorkConfig, Path.Combine(root, "missing.yaml"));

        await using var server = SchedulerServer.Program.Build(new[] { "--urls=http://127.0.0.1:0", $"--contentRoot={root}", "--Key=e2e-key" });
        await server.StartAsync();
        var baseUri = server.Urls.Single() + "/";
        var state = server.Services.GetRequiredService<SchedulerState>();

        using var agent = Agent.Common.Program.CreateHost(new[]
        {
            $"--BaseUri={baseUri}", "--Key=e2e-key", "--Agent:SlotsCount=4", "--Logging:Enabled=false",
            $"--WorkConfigs:Path={Path.Combine(agentFolder, "workconfigs")}", $"--Plugins:CSharpPath={Path.Combine(agentFolder, "plugins")}"
        });
        await agent.StartAsync();
        await Task.Delay(TimeSpan.FromSeconds(3));
        File.Delete(brokenWorkConfig);
        await WaitFor(() => Task.FromResult(state.Agents.Values.Any(x => x.WorkConfigs.Single().Name == "local")));

        using var http = new HttpClient { BaseAddress = new Uri(baseUri) };
        async Task<Guid> Send(string script) =>
            await (await http.PostAsync("tasks", new StringContent(script))).Content.ReadFromJsonAsync<Guid>();
        async Task<AgentTaskResultEvent> Result(Guid id)
        {
            await WaitFor(() => Task.FromResult(state.Results.ContainsKey(id)));
            return state.Results[id];
        }

        var echo = await Send("steps:\n  - run: echo e2e\n");
        var sleep = await Send("steps:\n  - run: sleep 30\n");
        await http.PostAsync($"tasks/{sleep}/cancel", null);
        var plugin = await Send("steps:\n  - plugin: hello\n");

        Assert.Equal("[info] e2e", (await Result(echo)).Decompress());
        Assert.Equal("Agent task was cancelled.", (await Result(sleep)).Result.Message);
        Assert.Equal("[info] hello from plugin", (await Result(plugin)).Decompress());
        Assert.True(File.Exists(Path.Combine(agentFolder, "plugins", "hello", "run.sh")));

        await agent.StopAsync();
        await WaitFor(() => Task.FromResult(state.Agents.IsEmpty));
        await server.StopAsync();
    }
}
