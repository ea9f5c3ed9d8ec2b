using System;

namespace Agent.Common.Exceptions;

/// <summary>
/// Thrown once retries are exhausted; Open then ends the process with exit code 1.
/// </summary>
public class ConnectionFailedException : Exception
{
    public ConnectionFailedException(string message) : base(message)
    {
    }
}
