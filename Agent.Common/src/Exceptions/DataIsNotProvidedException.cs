using System;

namespace Agent.Common.Exceptions;

public class DataIsNotProvidedException : Exception
{
    /// <summary>
    /// The name "BaseUri" gives the message "BaseUri is not provided."
    /// </summary>
    public DataIsNotProvidedException(string name) : base($"{name} is not provided.")
    {
    }
}
