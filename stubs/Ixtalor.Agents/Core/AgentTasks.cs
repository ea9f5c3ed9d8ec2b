// Stand-in for the maker's Ixtalor.Core.Models.Agents library, which no registry serves.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;

namespace Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo
{
    public class WorkConfigInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
        public AgentTaskScriptTypes ScriptType { get; set; }
        public string UserspaceDomain { get; set; }
        public long UserspaceId { get; set; }
    }

    public class AgentTaskInfo
    {
        public string Script { get; set; }
        public AgentTaskScriptTypes ScriptType { get; set; }

        /// <summary>
        /// The task's storage as JSON, for example {"timeout": 10}.
        /// </summary>
        public string StorageJson { get; set; }

        /// <summary>
        /// Reads the storage as T, or a new T when the task has none.
        /// </summary>
        public T Storage<T>(JsonSerializerOptions options) where T : new()
        {
            return string.IsNullOrWhiteSpace(StorageJson) ? new T() : JsonSerializer.Deserialize<T>(StorageJson, options);
        }
    }
}

namespace Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents
{
    using Ixtalor.Core.Models.Agents.Scheduler.AgentTasksInfo;

    public class AgentTaskEvent
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public AgentTaskInfo TaskInfo { get; set; }
    }

    public class AgentTaskResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class AgentTaskResultEvent
    {
        public AgentTaskResultEvent()
        {
        }

        public AgentTaskResultEvent(AgentTaskEvent taskEvent, AgentTaskResult result)
        {
            TaskEventId = taskEvent.Id;
            Result = result;
        }

        public Guid TaskEventId { get; set; }
        public AgentTaskResult Result { get; set; }
        public string Output { get; set; }

        /// <summary>
        /// True when Output holds gzip bytes in base64.
        /// </summary>
        public bool IsCompressed { get; set; }

        public void Compress()
        {
            using var buffer = new MemoryStream();
            using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal))
            {
                gzip.Write(Encoding.UTF8.GetBytes(Output));
            }

            Output = Convert.ToBase64String(buffer.ToArray());
            IsCompressed = true;
        }

        public string Decompress()
        {
            if (!IsCompressed) return Output;
            using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(Output)), CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}

namespace Ixtalor.Core.Models.Agents.Helpers
{
    public static class AgentTaskHelper
    {
        public static AgentTaskResult ErrorResult(string message)
        {
            return new AgentTaskResult { Success = false, Message = message };
        }
    }
}
