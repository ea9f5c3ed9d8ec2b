using Agent.Common.Abstract;
using Agent.Common.Exceptions;
using Agent.Common.Services.Implementation.ConnectionManagers;
using Agent.Common.Services.Implementation.ConnectionManagers.Fake;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using Agent.Common.Configuration;

namespace Agent.Common.Services.Implementation;

/// <summary>
/// Picks the ConnectionManager subclass that matches the scheduler API version.
/// </summary>
public class ConnectionManagerRepository : IConnectionManagerRepository
{
    private readonly IServiceProvider _serviceProvider;

    public ConnectionManagerRepository(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Queries the scheduler version over HTTP on each call; LogHostedService calls this on every
    /// send cycle.
    /// </summary>
    public async Task<ConnectionManager> Get()
    {
        var agentSchedulerApiHttpService = _serviceProvider.GetRequiredService<IAgentSchedulerApiHttpService>();
        var schedulerVersionData = await agentSchedulerApiHttpService.GetVersion();

        // Version.Parse throws on malformed text, which then surfaces as a startup failure.
        var schedulerApiVersion = Version.Parse(schedulerVersionData.Version);
        return Get(schedulerApiVersion);
    }

    public ConnectionManager Get(Version version)
    {
        // Major 0 is rejected as deprecated and major 2 or higher as too new. Exactly 1.0.0 uses
        // V1_0; every other 1.x.y, for example 1.0.3 or 1.2.0, uses V1_1.
        switch (version.Major)
        {
            case < 1:
                throw new SchedulerException("Scheduler API is deprecated. Please, use agent client < " + AppConstants.AgentVersion + ".");
            case 1:
                switch (version.Minor)
                {
                    case 0:
                        switch (version.Build)
                        {
                            case 0:
                                return _serviceProvider.GetRequiredService<ConnectionManagerV1_0>();
                            default:
                                return _serviceProvider.GetRequiredService<ConnectionManagerV1_1>();
                        }
                    default:
                        return _serviceProvider.GetRequiredService<ConnectionManagerV1_1>();
                }
            default:
                throw new SchedulerException("Scheduler API version is not supported. Please, update agent client.");
        }
    }

    public ConnectionManager Fake => _serviceProvider.GetRequiredService<FakeConnectionManager>();
}
