namespace Agent.Common.Abstract;

public interface IKeyAccessor
{
    /// <summary>
    /// Authorization key of the agent.
    /// </summary>
    string Value { get; }
}
