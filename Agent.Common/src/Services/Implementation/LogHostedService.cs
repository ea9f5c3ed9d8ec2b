using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Agent.Common.Services.Implementation;

/// <summary>
/// When logging is enabled, sends buffered logs every SendInterval until the host stops.
/// </summary>
public class LogHostedService : BackgroundService
{
    private readonly ILogBuffer _logBuffer;

    private readonly LoggingOptions _loggingOptions;

    private readonly ILogger<LogHostedService> _logger;

    private readonly IConnectionManagerRepository _connectionManagerRepository;

    public LogHostedService(
        ILogBuffer logBuffer,
        IOptions<Settings> settings,
        ILogger<LogHostedService> logger,
        IConnectionManagerRepository connectionManagerRepository)
    {
        _logBuffer = logBuffer;
        _loggingOptions = settings.Value.Logging;
        _logger = logger;
        _connectionManagerRepository = connectionManagerRepository;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!_loggingOptions.Enabled)
        {
            return;
        }

        _logger.LogDebug("Starting LogHostedService...");

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await HandleCycle(stoppingToken);
            }
            catch (Exception e)
            {
                // Only cancellation during the delay normally reaches here; the loop then sees the
                // stopped token and exits.
                _logger.LogError(e, "An error occurred while handling the launch queue cycle: {Message}", e.Message);
            }
        }
    }

    private async Task HandleCycle(CancellationToken cancellationToken)
    {
        // Send errors are swallowed so the delay still runs and a failure does not turn into a
        // busy loop.
        try
        {
            await SendLogs();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error sending logs.");
        }

        await Task.Delay(_loggingOptions.SendInterval, cancellationToken);
    }
    
    private async Task SendLogs()
    {
        var logs = await _logBuffer.FetchLogs();
        // Skips the version lookup and the send when nothing is buffered. Fetched logs are already
        // removed, so a failed send loses them.
        if (!logs.Any()) return;
        var conManager = await _connectionManagerRepository.Get();
        await conManager.SendLogs(logs);
    }
}
