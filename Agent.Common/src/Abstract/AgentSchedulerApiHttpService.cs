using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Agent.Common.Configuration;
using Agent.Common.Models;
using Microsoft.Extensions.Options;

namespace Agent.Common.Abstract;

public class AgentSchedulerApiHttpService : IAgentSchedulerApiHttpService
{
    private readonly HttpClient _httpClient;

    public AgentSchedulerApiHttpService(IOptions<Settings> settings)
    {
        var handler = new HttpClientHandler();
        // IsInsecure is read once, when this singleton is built; CreateHost sets it before the
        // host is built.
        if (AppOptions.IsInsecure)
        {
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }

        _httpClient = new HttpClient(handler) { BaseAddress = new Uri(settings.Value.BaseUri) };
    }

    public Task<SchedulerVersionData> GetVersion()
    {
        // The relative path resolves against BaseUri, so BaseUri must be absolute.
        return _httpClient.GetFromJsonAsync<SchedulerVersionData>("api/pl/scheduler/version");
    }
}
