// Stand-in for the maker's Ixtalor.Core.Models.Agents library, which no registry serves.
using System;
using System.Collections.Generic;

namespace Ixtalor.Core.Models.Agents.Scheduler.Logs
{
    public class AgentLog
    {
        public Guid AgentId { get; set; }
        public IEnumerable<AgentLogLine> OutputLines { get; set; }
    }

    public class AgentLogLine
    {
        public Guid TaskEventId { get; set; }
        public AgentLogLineTypes Type { get; set; }
        public string Value { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public enum AgentLogLineTypes
    {
        Info,
        Error
    }
}
