using Agent.Common.Configuration;
using Agent.Common.Extensions;
using Agent.Common.Services.Implementation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Agent.Common;

public static class Program
{
    public static void Main(string[] args) => CreateHost(args).Run();

    public static IHost CreateHost(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        // Set before Build, because the HTTP service and the hub connection read it when they are
        // constructed; a missing key reads as false.
        AppOptions.IsInsecure = builder.Configuration.GetValue<bool>("Insecure");

        builder.Services
            .Configure<Settings>(builder.Configuration)
            .AddAgentServices()
            .AddHostedService<BackgroundStartHostedService>()
            .AddHostedService<LogHostedService>()
            .AddHostedService<WorkConfigLaunchHostedService>();

        return builder.Build();
    }
}
