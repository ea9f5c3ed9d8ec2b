using System;
using System.Collections.Generic;

namespace Agent.Common.Configuration;

/// <summary>
/// The agent's settings, bound from the root of the configuration.
/// </summary>
public class Settings
{
    public string BaseUri { get; set; }

    /// <summary>
    /// Authorization key sent at registration.
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Default task timeout in seconds.
    /// </summary>
    public int Timeout { get; set; } = 3600;

    public ConnectionOptions Connection { get; set; } = new();

    public AgentOptions Agent { get; set; } = new();

    public PluginsOptions Plugins { get; set; } = new();

    public LoggingOptions Logging { get; set; } = new();

    public WorkConfigsOptions WorkConfigs { get; set; } = new();
}

public class ConnectionOptions
{
    /// <summary>
    /// Seconds allowed for one connect and register attempt.
    /// </summary>
    public int Timeout { get; set; } = 30;

    public int RetryCount { get; set; } = 3;

    public TimeSpan ServerTimeout { get; set; } = TimeSpan.FromSeconds(30);

    public TimeSpan HandshakeTimeout { get; set; } = TimeSpan.FromSeconds(15);

    public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(15);
}

public class AgentOptions
{
    public string Name { get; set; }

    public string Description { get; set; }

    public int SlotsCount { get; set; } = 1;

    public List<string> Labels { get; set; } = new();
}

public class PluginsOptions
{
    public string CSharpPath { get; set; } = "plugins";
}

public class LoggingOptions
{
    public bool Enabled { get; set; }

    public TimeSpan SendInterval { get; set; } = TimeSpan.FromSeconds(5);
}

public class WorkConfigsOptions
{
    public string Path { get; set; } = "workconfigs";
}
