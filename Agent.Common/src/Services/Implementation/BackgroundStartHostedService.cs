using System;
using System.Net.Http;

namespace Agent.Common.Services.Implementation;

using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

/// <summary>
/// Resolves the version-specific connection manager at startup and runs its Open loop until
/// stopped, then closes the connection.
/// </summary>
public class BackgroundStartHostedService : BackgroundService
{
    private readonly ILogger<BackgroundStartHostedService> _logger;

    private readonly IConnectionManagerRepository _connectionManagerRepository;

    public BackgroundStartHostedService(
        ILogger<BackgroundStartHostedService> logger,
        IConnectionManagerRepository connectionManagerRepository)
    {
        _logger = logger;
        _connectionManagerRepository = connectionManagerRepository;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Starting service...");

        try
        {
            var connectionManager = await _connectionManagerRepository.Get();
            await connectionManager.Open(stoppingToken);
            await connectionManager.Close();
        }
        catch (Exception exception)
        {
            // A setup failure, such as an unreachable version endpoint, an unsupported version or
            // missing key, ends the process with exit code 1.
            _logger.LogCritical("Agent setting error. Details: {Details}", exception.Message);
            Environment.Exit(1);
        }
    }
}
