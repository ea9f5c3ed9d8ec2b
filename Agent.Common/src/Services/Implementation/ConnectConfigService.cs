using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Agent.Common.Services.Implementation;

/// <summary>
/// The agent's settings file, read from the current directory, which is the host's content root.
/// </summary>
public class ConnectConfigService : IConnectConfigService
{
    private const string FileName = "appsettings.json";

    private string _content;

    public string GetName() => FileName;

    public string GetContent() => _content;

    public async Task Load(CancellationToken cancellationToken)
    {
        _content = File.Exists(FileName) ? await File.ReadAllTextAsync(FileName, cancellationToken) : null;
    }
}
