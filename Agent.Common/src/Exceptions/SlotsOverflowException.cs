using System;

namespace Agent.Common.Exceptions;

public class SlotsOverflowException : Exception
{
    /// <summary>
    /// Fixed message; the exception type alone tells that every slot is busy.
    /// </summary>
    public SlotsOverflowException() : base("There are no free slots for the task.")
    {
    }
}
