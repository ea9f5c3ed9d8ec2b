using Agent.Common.Abstract;
using Agent.Common.Runners.Yaml;
using Agent.Common.Services;
using Agent.Common.Services.Implementation;
using Agent.Common.Services.Implementation.ConnectionManagers;
using Agent.Common.Services.Implementation.ConnectionManagers.Fake;
using App.Metrics;
using Ixtalor.Plugins.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Agent.Common.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the agent's services; the settings and the hosted services are left to the caller.
    /// </summary>
    public static IServiceCollection AddAgentServices(this IServiceCollection services)
    {
        // One instance serves as both IPluginManager and IPluginLoader, so the loader and the
        // manager are the same object.
        var pluginManager = new PluginManager();

        return services
            .AddSingleton<IMetricsRoot>(new MetricsBuilder().Build())
            .AddSingleton<IPluginManager>(pluginManager)
            .AddSingleton<IPluginLoader>(pluginManager)
            .AddSingleton<IKeyAccessor, KeyAccessor>()
            .AddSingleton<IAgentSchedulerApiHttpService, AgentSchedulerApiHttpService>()
            .AddSingleton<IEventContext, EventContext>()
            .AddSingleton<ILogBuffer, LogBuffer>()
            .AddSingleton<ITaskExecutor, TaskExecutor>()
            .AddSingleton<IWorkConfigToStartQueue, WorkConfigToStartQueue>()
            .AddSingleton<IWorkConfigManager, WorkConfigManager>()
            .AddSingleton<IConnectConfigService, ConnectConfigService>()
            .AddSingleton<IConnectionManagerRepository, ConnectionManagerRepository>()
            .AddSingleton<ConnectionManagerV1_0>()
            .AddSingleton<ConnectionManagerV1_1>()
            .AddSingleton<FakeConnectionManager>()
            .AddScoped<YamlRunner>();
    }
}
