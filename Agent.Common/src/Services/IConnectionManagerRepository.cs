using System;
using System.Threading.Tasks;

namespace Agent.Common.Services;

/// <summary>
/// Current configs come back asynchronously; configs for a given Version come back synchronously.
/// </summary>
public interface IConnectionManagerRepository
{
    /// <summary>
    /// Получить актуальные конфиги
    /// </summary>
    Task<ConnectionManager> Get();

    /// <summary>
    /// Получить конфиги на определённой версии
    /// </summary>
    ConnectionManager Get(Version version);
    
    ConnectionManager Fake { get; }
}
