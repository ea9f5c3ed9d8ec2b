using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixtalor.Core.Models.Agents.Scheduler;
using Microsoft.AspNetCore.SignalR.Client;
using Ixtalor.Core.Models.Agents.Scheduler.AgentConfigs;
using Ixtalor.Core.Models.Agents.Scheduler.Logs;
using Ixtalor.Core.Models.Agents.Types;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Agent.Common.Abstract;
using Agent.Common.Configuration;
using Agent.Common.Exceptions;
using Mapster;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Ixtalor.Plugins.Models;
using Ixtalor.Plugins.Services;
using Ixtalor.ShellProvider.Helpers;

namespace Agent.Common.Services;

/// <summary>
/// Opens the hub connection to the scheduler, registers the agent, and fetches missing plugins.
/// Subclasses pick the protocol per scheduler API version.
/// </summary>
public class ConnectionManager
{
    private static readonly TimeSpan _hubReconnectionTimeout = TimeSpan.FromSeconds(5);

    private static readonly TimeSpan _cycleDuration = TimeSpan.FromSeconds(1);

    private readonly IWorkConfigManager _workConfigManager;

    private readonly ILogger<ConnectionManager> _logger;

    private readonly IPluginLoader _pluginLoader;

    private readonly IPluginManager _pluginManager;

    private readonly IKeyAccessor _keyAccessor;

    private readonly IConnectConfigService _connectConfigService;

	/// <summary>
	/// Debug-only constructor: the connection, settings and plugin services stay null, so Open,
	/// Close, SendLogs and LoadPlugin would throw NullReferenceException on this instance.
	/// </summary>
	public ConnectionManager(
        IWorkConfigManager workConfigManager,
        ILogger<ConnectionManager> logger)
    {
        _workConfigManager = workConfigManager;
        _logger = logger;
        
        _connectConfigService = null;
        _pluginManager = null;
        _pluginLoader = null;
        _keyAccessor = null;
        Connection = null;
        Settings = null;

        _logger.LogWarning(
            "Connection manager is created without settings and is used for debugging purposes. Connection with server is not established.");
    }

    public ConnectionManager(
        IWorkConfigManager workConfigManager,
        ILogger<ConnectionManager> logger,
        IPluginLoader pluginLoader,
        IKeyAccessor keyAccessor,
        IConnectConfigService connectConfigService,
        IPluginManager pluginManager,
        IOptions<Settings> settings)
    {
        _workConfigManager = workConfigManager;
        _logger = logger;
        _pluginLoader = pluginLoader;
        _keyAccessor = keyAccessor;
        _pluginManager = pluginManager;
        _connectConfigService = connectConfigService;
        Settings = settings.Value;

        var hubUrl = new Uri(new Uri(settings.Value.BaseUri), "api/pl/hubs/scheduler");

        Connection = new HubConnectionBuilder()
            .AddNewtonsoftJsonProtocol()
            .WithUrl(
                hubUrl.ToString(),
                opts =>
                {
                    // Certificate checks are dropped only when AppOptions.IsInsecure is set and
                    // the handler is an HttpClientHandler; any other handler is returned
                    // unchanged.
                    opts.HttpMessageHandlerFactory = message =>
                    {
                        if (message is HttpClientHandler httpClientHandler && AppOptions.IsInsecure)
                        {
                            // Disable SSL verification
                            httpClientHandler.ServerCertificateCustomValidationCallback +=
                                HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
                        }

                        return message;
                    };
                })
            .Build();

        Connection.ServerTimeout = settings.Value.Connection.ServerTimeout;
        Connection.HandshakeTimeout = settings.Value.Connection.HandshakeTimeout;
        Connection.KeepAliveInterval = settings.Value.Connection.KeepAliveInterval;

        // Logs closure only; no restart happens here. Reconnection is driven by the loop in Open,
        // which retries while State is Disconnected.
        Connection.Closed += error =>
        {
            if (error is null)
            {
                _logger.LogError("Connection terminated.");
            }
            else
            {
                _logger.LogError(error, "Connection terminated. Reason: {Message}", error.Message);    
            }
            
            return Task.CompletedTask;
        };
    }

    protected HubConnection Connection { get; }

    protected Settings Settings { get; }

    /// <summary>
    /// Loads local work configs and connect config first, because GetAgentInfo sends both at
    /// registration.
    /// </summary>
    public virtual async Task Open(CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(Settings.BaseUri))
        {
            throw new DataIsNotProvidedException("BaseUri");
        }
        
        if (string.IsNullOrWhiteSpace(_keyAccessor.Value))
        {
            throw new DataIsNotProvidedException("Authorization key");
        }

        await _workConfigManager.Load(cancellationToken);

        await _connectConfigService.Load(cancellationToken);

        // Outer loop runs until cancelled. It polls once per _cycleDuration (1 s), and
        // EstablishConnection returns at once while already connected.
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await EstablishConnection(cancellationToken);
            }
            catch (ConnectionFailedException e)
            {
                // Exhausted retries end the process with exit code 1. Any other error is logged
                // and the loop tries again.
                _logger.LogCritical(e, "Connection failed. Reason: {Message}", e.Message);
                Environment.Exit(1);
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, "Error while connecting. Details: {Message}", e.Message);
            }
            finally
            {
                // Delay ignores the token, so after cancellation the method can take up to one
                // more second to return.
                await Task.Delay(_cycleDuration);
            }
        }
    }

    public virtual async Task Close()
    {
        await Connection.StopAsync();
        _logger.LogInformation("Connection stopped.");
    }

    public virtual Task SendLogs(IEnumerable<AgentLog> taskLogs)
    {
        return Connection.SendAsync("ReceiveLogs", taskLogs);
    }

    /// <summary>
    /// Downloads a plugin archive by command name and unpacks it under Settings.Plugins.CSharpPath.
    /// Returns early if the plugin is already loaded or its zip already exists.
    /// </summary>
    protected async Task LoadPlugin(string pluginCommand, CancellationToken cancellationToken = default)
    {
        var hasPlugin = _pluginManager.Plugins.Any(x => x.PluginTask.Command == pluginCommand);
        if (hasPlugin)
        {
            return;
        }
        
        // Only creates the stream; nothing is received until the await foreach below enumerates
        // it.
        var zipStream = Connection.StreamAsync<byte[]>("LoadPlugin", pluginCommand, null, cancellationToken);
        var pluginFolder = string.Empty;

        var remoteFile = pluginCommand + ".zip";
        var zipPath = Path.Combine(Settings.Plugins.CSharpPath, remoteFile);

        // Rejects commands such as "../x" whose zip path would resolve outside the plugins folder.
        if (!IsInsideFolder(Settings.Plugins.CSharpPath, zipPath))
        {
            throw new InvalidDataException($"Plugin name \"{pluginCommand}\" points outside of the plugins folder.");
        }

        // An existing zip is taken to mean a download is in progress, and this call returns
        // without loading anything.
        if (File.Exists(zipPath))
        {
            return;
        }

        try
        {
            await using (var fs = File.Create(zipPath))
            {
                await foreach (var bytes in zipStream)
                {
                    await fs.WriteAsync(bytes, cancellationToken);
                }
            }

            using (var zipArchive = System.IO.Compression.ZipFile.OpenRead(zipPath))
            {
                // The plugin folder is taken from the first archive entry, so the archive is
                // expected to hold a single top-level folder. An empty archive throws
                // InvalidOperationException here.
                pluginFolder = Path.Combine(Settings.Plugins.CSharpPath, zipArchive.Entries.First().FullName);

                if (!IsInsideFolder(Settings.Plugins.CSharpPath, pluginFolder))
                {
                    throw new InvalidDataException($"Plugin archive \"{remoteFile}\" contains a folder outside of the plugins folder.");
                }

                // Removes an older copy so that ExtractToDirectory, which does not overwrite
                // files, does not fail on existing entries.
                if (Directory.Exists(pluginFolder))
                {
                    Directory.Delete(pluginFolder, true);
                }
            }

            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, Settings.Plugins.CSharpPath);
        }
        finally
        {
            // The zip is always removed, including on failure, so a later call can download it
            // again.
            File.Delete(zipPath);
        }

        _pluginLoader.LoadPlugins(pluginFolder);
    }

    /// <summary>
    /// Retries start and registration until connected. It waits 5 s between tries and throws
    /// ConnectionFailedException once failures exceed RetryCount, so RetryCount 3 allows 4
    /// attempts.
    /// </summary>
    private async Task EstablishConnection(CancellationToken cancellationToken)
    {
        var reconnectionAttempts = 0;

        while (!cancellationToken.IsCancellationRequested && Connection.State == HubConnectionState.Disconnected)
        {
            _logger.LogInformation("Establishing connection.");
            var registered = false;

            try
            {
                // Settings.Connection.Timeout is in seconds and applies jointly to StartAsync and
                // Register.
                using var timeoutCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(Settings.Connection.Timeout));
                using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    cancellationToken, timeoutCancellationTokenSource.Token);

                var connectionToken = cancellationTokenSource.Token;

                await Connection.StartAsync(connectionToken);
                var agentInfo = GetAgentInfo();

                var result = await Connection.InvokeAsync<AgentRegistrationResult>(
                    "Register",
                    agentInfo,
                    connectionToken);

                // A refused registration stops the connection so that State returns to
                // Disconnected. The thrown exception then counts as a failed attempt.
                if (result.Result == AgentRegistrationResultTypes.Failure)
                {
                    await Connection.StopAsync(cancellationToken);
                    throw new RegistrationFailedException(result.Message);
                }

                // The agent id is stored globally; LogBuffer uses it as the key for buffered log
                // lines.
                AppOptions.AgentId = result.AgentId;
                registered = true;
                _logger.LogInformation("Connection established.");

                await _workConfigManager.Update(result.WorkConfigs);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while connecting. Details: {Message}", e.Message);
                reconnectionAttempts++;

                // A connection that started but did not register is stopped, so that State returns
                // to Disconnected and the loop tries again.
                if (!registered)
                {
                    await Connection.StopAsync(cancellationToken);
                }

                if (reconnectionAttempts > Settings.Connection.RetryCount)
                {
                    throw new ConnectionFailedException("Number of connection attempts exceeded.");
                }

                await Task.Delay(_hubReconnectionTimeout, cancellationToken);
            }
        }
    }

    protected AgentInfo GetAgentInfo()
    {
        var agentInfo = new AgentInfo
        {
            Name = Settings.Agent.Name,
            Description = Settings.Agent.Description,
            SlotsCount = Settings.Agent.SlotsCount,
            OperationSystemType = OperatingSystemHelper.GetCurrentOS() switch
            {
                PlatformID.Win32NT => OperationSystemType.Windows,
                PlatformID.Unix => OperationSystemType.Linux,
                _ => throw new PlatformNotSupportedException("Operation system is not supported.")
            },
            Key = _keyAccessor.Value,
            Version = AppConstants.AgentVersion,
            Labels = Settings.Agent.Labels,
            Ip = GetIP()?.ToString(),
            ConnectConfig = new()
            {
                Name = _connectConfigService.GetName(),
                Content = _connectConfigService.GetContent()
            },
            Plugins = _pluginManager.Plugins.Adapt<List<SchedulerAgentPlugin>>(),
            WorkConfigs = _workConfigManager.GetLocal().Adapt<List<AgentLocalWorkConfig>>(),
        };

        return agentInfo;
    }

    /// <summary>
    /// Compares full paths with a trailing separator, so a sibling such as "plugins2" does not
    /// count as inside "plugins". An empty base means the current directory.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
        var basePrefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path, basePath));
        return fullPath.StartsWith(basePrefix, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns the first IPv4 address of the host, or null when there is none; Ip is then sent as
    /// null.
    /// </summary>
    private static IPAddress GetIP()
    {
        return Dns
            .GetHostEntry(Dns.GetHostName())
            .AddressList
            .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
    }
}
