using System;

namespace Agent.Common.Exceptions;

public class SchedulerException : Exception
{
    public SchedulerException(string message) : base(message)
    {
    }
}
