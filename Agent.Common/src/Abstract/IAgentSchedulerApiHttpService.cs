using System.Threading.Tasks;
using Agent.Common.Models;

namespace Agent.Common.Abstract;

public interface IAgentSchedulerApiHttpService
{
    /// <summary>
    /// Asks the scheduler for its API version.
    /// </summary>
    Task<SchedulerVersionData> GetVersion();
}
