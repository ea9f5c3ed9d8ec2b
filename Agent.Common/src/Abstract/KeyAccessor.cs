using Agent.Common.Configuration;
using Microsoft.Extensions.Options;

namespace Agent.Common.Abstract;

/// <summary>
/// Hands out the key from the settings.
/// </summary>
public class KeyAccessor : IKeyAccessor
{
    private readonly IOptions<Settings> _settings;

    public KeyAccessor(IOptions<Settings> settings)
    {
        _settings = settings;
    }

    public string Value => _settings.Value.Key;
}
