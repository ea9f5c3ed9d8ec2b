using System.Threading;
using System.Threading.Tasks;

namespace Agent.Common.Services;

/// <summary>
/// Name and content of a connection config; only Load is asynchronous and cancellable.
/// </summary>
public interface IConnectConfigService
{
    /// <summary>
    /// Получить название конфига
    /// </summary>
    string GetName();

    /// <summary>
    /// Получить содержимое конфига
    /// </summary>
    string GetContent();

    /// <summary>
    /// Загрузить
    /// </summary>
    Task Load(CancellationToken cancellationToken);
}
