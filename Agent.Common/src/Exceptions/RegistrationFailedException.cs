using System;

namespace Agent.Common.Exceptions;

/// <summary>
/// Thrown when the scheduler refuses Register; counts as one failed connection attempt.
/// </summary>
public class RegistrationFailedException : Exception
{
    public RegistrationFailedException(string message) : base(message)
    {
    }
}
