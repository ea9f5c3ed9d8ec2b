/*
 * Keeps the agent's running work configurations in step with the set it last received, using a
 * task executor and a start queue. Update takes a semaphore, sorts entries into system ones (keyed
 * by positive Id) and local ones (keyed by Name), and checks the total against the executor's slot
 * count. It then drains the start queue and diffs each group against the tracked entries. Removed
 * or script-changed entries are cancelled, and changed or new ones get a start event enqueued.
 * Load separately reads YAML files from the configured folder into a local catalogue that GetLocal
 * exposes; Update does not use that catalogue.
 */
using System.Collections.Concurrent;
using Agent.Common.Configuration;
using Mapster;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.ShellProvider.Languages;

namespace Agent.Common.Services.Implementation;

public class WorkConfigManager : IWorkConfigManager
{
    /// <summary>
    /// Load scans these extensions in this order, so ".yaml" files are added before ".yml" files.
    /// </summary>
    private static readonly string[] _supportedExt = { ".yaml", ".yml" };

    private readonly ILogger<WorkConfigManager> _logger;
    private readonly IOptions<Settings> _settings;
    private readonly ITaskExecutor _taskExecutor;
    private readonly IWorkConfigToStartQueue _workConfigToStartQueue;

    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Catalogue filled by Load and keyed by file name without extension; it is separate from the
    /// two executing maps below.
    /// </summary>
    private readonly Dictionary<string, AgentTasksInfo.WorkConfigInfo> _workConfigsLocal = new();

    // key - work config id, value - work config info, guid - id of the queued task related to the specified work config id
    private readonly Dictionary<long, (AgentTasksInfo.WorkConfigInfo WorkConfig, Guid TaskId)>
        _systemExecutingWorkConfigs = new();

    // key - work config name, value - work config info, guid - id of the queued task related to the specified work config id
    private readonly Dictionary<string, (AgentTasksInfo.WorkConfigInfo WorkConfig, Guid TaskId)>
        _localExecutingWorkConfigs = new();

    public WorkConfigManager(
        ILogger<WorkConfigManager> logger,
        IOptions<Settings> settings,
        ITaskExecutor taskExecutor,
        IWorkConfigToStartQueue workConfigToStartQueue
    )
    {
        _logger = logger;
        _settings = settings;
        _taskExecutor = taskExecutor;
        _workConfigToStartQueue = workConfigToStartQueue;
    }

    /// <summary>
    /// Set only after an Update succeeds, to the count of distinct system and local entries
    /// received, not the count of tasks actually started.
    /// </summary>
    public int ExecutingCount { get; private set; }

    /// <summary>
    /// Returns the dictionary's live Values view, so later Load calls show through it.
    /// </summary>
    public IEnumerable<AgentTasksInfo.WorkConfigInfo> GetLocal()
    {
        return _workConfigsLocal.Values;
    }

    /// <summary>
    /// Does nothing if the folder is missing, and never clears the catalogue, so a second call only
    /// adds names not yet present.
    /// </summary>
    public async Task Load(CancellationToken cancellationToken)
    {
        var workConfigPath = _settings.Value.WorkConfigs.Path;

        if (!Directory.Exists(workConfigPath))
            return;

        _logger.LogInformation("Loading work configurations from {Path}...", workConfigPath);

        foreach (var ext in _supportedExt)
        {
            var di = new DirectoryInfo(workConfigPath);
            // Files are read newest first; since TryAdd keeps the first entry per name, "a.yaml"
            // wins over "a.yml" because its extension is scanned earlier.
            var files = di.GetFiles($"*{ext}").OrderByDescending(f => f.LastWriteTime).Select(f => f.FullName)
                .ToArray();

            foreach (var filePath in files)
            {
                var name = Path.GetFileNameWithoutExtension(filePath);
                var script = await File.ReadAllTextAsync(filePath, cancellationToken);
                var workConfigInfo = new AgentTasksInfo.WorkConfigInfo
                {
                    Name = name,
                    Script = script,
                    ScriptType = AgentTaskScriptTypes.Yaml,
                    UserspaceDomain = _settings.Value.BaseUri,
                    UserspaceId = -1
                };

                _workConfigsLocal.TryAdd(workConfigInfo.Name, workConfigInfo);
            }
        }

        _logger.LogInformation("{Count} work configurations were loaded.", _workConfigsLocal.Count);
    }

    /// <summary>
    /// The semaphore serialises updates, so the executing maps and the queue drain are never
    /// touched by two updates at once.
    /// </summary>
    public async Task Update(IEnumerable<AgentTasksInfo.WorkConfigInfo> workConfigs)
    {
        await _semaphore.WaitAsync();

        try
        {
            var receivedWorkConfigsCount = workConfigs.Count();

            _logger.LogInformation(
                "{Count} work configurations were received for update.",
                receivedWorkConfigsCount
            );

            if (receivedWorkConfigsCount > 0)
            {
                var workConfigList = string.Join(
                    Environment.NewLine,
                    workConfigs.Select((w, i) => $"#{i + 1} Id:{w.Id}, Name:'{w.Name}'")
                );

                _logger.LogInformation("Work сonfigs:\n{List}", workConfigList);
            }

            // Entries with a positive Id are system configs; DistinctBy keeps the first occurrence
            // of each Id.
            var systemWorkConfigs = workConfigs
                .Where(x => x.Id > 0)
                .DistinctBy(x => x.Id)
                .ToList();

            // Entries with Id 0 and a non-empty Name are local configs. Entries with a negative
            // Id, or Id 0 with no name, fall into neither group and are ignored.
            var localWorkConfigs = workConfigs
                .Where(x => x.Id == 0 && !string.IsNullOrEmpty(x.Name))
                .DistinctBy(x => x.Name)
                .ToList();

            var executingCount =
                systemWorkConfigs.Count
                + localWorkConfigs.Count;

            // Runs before the queue is touched, so a rejected update leaves all state as it was;
            // e.g. 3 system plus 2 local against 4 slots throws.
            if (executingCount > _taskExecutor.SlotsCount)
                throw new InvalidOperationException("Too many workConfigs.");

            // очищаем список ещё не запущенных задач
            var droppedTaskIds = new HashSet<Guid>();
            // Dequeue is read until it returns null; each dropped event's Id is collected to match
            // against the tracked task ids.
            while (_workConfigToStartQueue.Dequeue() is { } droppedTaskEvent)
                droppedTaskIds.Add(droppedTaskEvent.Id);

            // Configurations whose start was dropped are untracked, so they are queued again below
            // if they are still in the set.
            foreach (var id in _systemExecutingWorkConfigs.Where(x => droppedTaskIds.Contains(x.Value.TaskId)).Select(x => x.Key).ToList())
                _systemExecutingWorkConfigs.Remove(id);
            // Dropped entries are removed without calling CancelTask, since they never reached the
            // executor.
            foreach (var name in _localExecutingWorkConfigs.Where(x => droppedTaskIds.Contains(x.Value.TaskId)).Select(x => x.Key).ToList())
                _localExecutingWorkConfigs.Remove(name);

            // The queue is emptied first, so events left waiting from earlier updates are dropped
            // before the new starts are enqueued.
            UpdateSystemWorkConfigs(systemWorkConfigs);
            UpdateLocalWorkConfigs(localWorkConfigs);

            // Reached only if both group updates finish without throwing.
            ExecutingCount = executingCount;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Example: tracked {1,2} and received {2,3} with a changed script for 2 gives idsToAdd {3},
    /// idsToRemove {1}, updatedIds {2}. So 1 and 2 are cancelled, 2 is restarted with its new
    /// script and 3 is started.
    /// </summary>
    private void UpdateSystemWorkConfigs(IEnumerable<AgentTasksInfo.WorkConfigInfo> updateSystemWorkConfigs)
    {
        var existingSystemWorkConfigs = _systemExecutingWorkConfigs
            .Select(x => x.Value.WorkConfig)
            .ToList();

        // Получаем id ресурсов, которые нужно добавить
        var idsToAdd = updateSystemWorkConfigs.Select(x => x.Id).Except(existingSystemWorkConfigs.Select(x => x.Id))
            .ToList();

        // Получаем id ресурсов, которые нужно удалить
        var idsToRemove = existingSystemWorkConfigs.Select(x => x.Id)
            .Except(updateSystemWorkConfigs.Select(x => x.Id))
            .ToList();

        // Обновляем скрипт ресурсов, которые нужно обновить
        var updatedIds = UpdateSystemWorkConfigsScript(existingSystemWorkConfigs, updateSystemWorkConfigs);

        // Changed configs are stopped as well, so that StartSystem, which skips tracked ids, can
        // start them again.
        var idsToStop = idsToRemove.Concat(updatedIds).ToList();

        // Получаем ресурсы, скрипт которых был обновлён и нужно перезапустить
        var resourcesToStart = _systemExecutingWorkConfigs
            .Values
            .Select(x => x.WorkConfig)
            .Where(x => updatedIds.Contains(x.Id))
            .ToList();

        // resourcesToStart was built into a list before this call, so it still holds the changed
        // configs after StopSystem removes them from the map.
        StopSystem(idsToStop);
        StartSystem(resourcesToStart);

        // Получаем ресурсы, которые были добавлены и нужно их запустить
        var workConfigsToAdd = updateSystemWorkConfigs.Where(x => idsToAdd.Contains(x.Id)).ToList();
        // New configs come from the received objects, while restarted ones reuse the tracked
        // objects whose Script was updated in place.
        StartSystem(workConfigsToAdd);
    }

    private void UpdateLocalWorkConfigs(IEnumerable<AgentTasksInfo.WorkConfigInfo> updateLocalWorkConfigs)
    {
        var existingWorkConfigs = _localExecutingWorkConfigs.Values
            .Select(x => x.WorkConfig)
            .ToList();

        // Получаем id ресурсов, которые нужно добавить
        var namesToAdd = updateLocalWorkConfigs.Select(x => x.Name).Except(existingWorkConfigs.Select(x => x.Name))
            .ToList();

        // Получаем id ресурсов, которые нужно удалить
        var namesToRemove = existingWorkConfigs.Select(x => x.Name)
            .Except(updateLocalWorkConfigs.Select(x => x.Name))
            .ToList();

        // Обновляем скрипт ресурсов, которые нужно обновить
        var updatedNames = UpdateLocalWorkConfigsScript(existingWorkConfigs, updateLocalWorkConfigs);

        var namesToStop = namesToRemove.Concat(updatedNames).ToList();

        // Получаем ресурсы, скрипт которых был обновлён и нужно перезапустить
        var resourcesToStart = _localExecutingWorkConfigs
            .Values.Select(x => x.WorkConfig)
            .Where(x => updatedNames.Contains(x.Name))
            .ToList();

        StopLocal(namesToStop);
        StartLocal(resourcesToStart);

        // Получаем ресурсы, которые были добавлены и нужно их запустить
        var workConfigsToAdd = updateLocalWorkConfigs.Where(x => namesToAdd.Contains(x.Name)).ToList();
        StartLocal(workConfigsToAdd);
    }

    /// <summary>
    /// Matches by Id and copies only Script onto the tracked object, so other fields of a changed
    /// config keep their earlier values.
    /// </summary>
    private static IEnumerable<long> UpdateSystemWorkConfigsScript(
        IEnumerable<AgentTasksInfo.WorkConfigInfo> existingWorkConfigs,
        IEnumerable<AgentTasksInfo.WorkConfigInfo> updateWorkConfigs)
    {
        // Ресурсы, которые были обновлены и нужно это применить
        var systemWorkConfigsToUpdateIds = new List<long>();

        existingWorkConfigs
            .Join(updateWorkConfigs,
                x => x.Id,
                x => x.Id,
                (x, y) => new
                {
                    ExistingWorkConfig = x,
                    UpdateScript = y.Script
                })
            .Where(x => x.ExistingWorkConfig.Script != x.UpdateScript)
            .ToList()
            .ForEach(x =>
            {
                x.ExistingWorkConfig.Script = x.UpdateScript;
                systemWorkConfigsToUpdateIds.Add(x.ExistingWorkConfig.Id);
            });

        return systemWorkConfigsToUpdateIds;
    }

    private static IEnumerable<string> UpdateLocalWorkConfigsScript(
        IEnumerable<AgentTasksInfo.WorkConfigInfo> existingWorkConfigs,
        IEnumerable<AgentTasksInfo.WorkConfigInfo> updateWorkConfigs)
    {
        // Tracked local entries only come from Id-0 configs in Update, so this guard does not fire
        // on that path.
        if (existingWorkConfigs.Any(x => x.Id > 0))
            throw new ArgumentException("Cannot contains system WorkConfigs.", nameof(existingWorkConfigs));

        // Ресурсы, которые были обновлены и нужно это применить
        var workConfigsToUpdateNames = new List<string>();

        // DistinctBy on both sides keeps the join to one pair per name.
        existingWorkConfigs
            .DistinctBy(x => x.Name)
            .Join(updateWorkConfigs.DistinctBy(x => x.Name),
                x => x.Name,
                x => x.Name,
                (x, y) => new
                {
                    ExistingWorkConfig = x,
                    UpdateScript = y.Script
                })
            .Where(x => x.ExistingWorkConfig.Script != x.UpdateScript)
            .ToList()
            .ForEach(x =>
            {
                x.ExistingWorkConfig.Script = x.UpdateScript;
                workConfigsToUpdateNames.Add(x.ExistingWorkConfig.Name);
            });

        return workConfigsToUpdateNames;
    }

    private void StartSystem(IEnumerable<AgentTasksInfo.WorkConfigInfo> systemWorkConfigs)
    {
        // An empty input returns before any queue or map change.
        var workConfigsFiltered = systemWorkConfigs.DistinctBy(x => x.Id).ToList();

        if (workConfigsFiltered.Count == 0)
            return;

        foreach (var workConfig in workConfigsFiltered)
        {
            // Already tracked ids are skipped, so a config is never queued twice while it is
            // tracked.
            if (!_systemExecutingWorkConfigs.TryGetValue(workConfig.Id, out var _))
            {
                var agentTaskEvent = new AgentTaskEvent
                {
                    TaskInfo = workConfig.Adapt<AgentTasksInfo.AgentTaskInfo>()
                };

                _workConfigToStartQueue.Enqueue(agentTaskEvent);
                // The event's Id is stored as the task id; StopSystem passes it to CancelTask and
                // Update matches it against drained events.
                _systemExecutingWorkConfigs.Add(workConfig.Id, (workConfig, agentTaskEvent.Id));
            }
        }
    }

    private void StopSystem(IEnumerable<long> systemWorkConfigIds)
    {
        var workConfigIds = systemWorkConfigIds.Distinct().ToList();

        if (workConfigIds.Count == 0)
            return;

        foreach (var id in workConfigIds)
        {
            if (_systemExecutingWorkConfigs.TryGetValue(id, out var value))
            {
                // Cancels through the executor, then untracks, so a later StartSystem for this id
                // enqueues a fresh event.
                _taskExecutor.CancelTask(value.TaskId);
                _systemExecutingWorkConfigs.Remove(id);
            }
        }
    }

    private void StartLocal(IEnumerable<AgentTasksInfo.WorkConfigInfo> localWorkConfigs)
    {
        var workConfigsFiltered = localWorkConfigs.DistinctBy(x => x.Name).ToList();

        if (workConfigsFiltered.Count == 0)
            return;

        foreach (var workConfig in workConfigsFiltered)
        {
            if (!_localExecutingWorkConfigs.TryGetValue(workConfig.Name, out var _))
            {
                var agentTaskEvent = new AgentTaskEvent
                {
                    TaskInfo = workConfig.Adapt<AgentTasksInfo.AgentTaskInfo>()
                };

                _workConfigToStartQueue.Enqueue(agentTaskEvent);
                _localExecutingWorkConfigs.Add(workConfig.Name, (workConfig, agentTaskEvent.Id));
            }
        }
    }

    private void StopLocal(IEnumerable<string> localWorkConfigNames)
    {
        // Empty or null names are filtered out; an empty list simply makes the loop do nothing.
        var workConfigNames = localWorkConfigNames.Distinct().Where(x => !string.IsNullOrEmpty(x)).ToList();

        foreach (var name in workConfigNames)
        {
            if (_localExecutingWorkConfigs.TryGetValue(name, out var value))
            {
                _taskExecutor.CancelTask(value.TaskId);
                _localExecutingWorkConfigs.Remove(name);
            }
        }
    }
}
