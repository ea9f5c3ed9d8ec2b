using System;
using System.Threading.Tasks;
using App.Metrics;
using App.Metrics.Counter;
using App.Metrics.Timer;

namespace Agent.Common.Metrics;

/// <summary>
/// Task counters and the task processing timer.
/// </summary>
public static class AgentMetrics
{
    /// <summary>
    /// The names identify the metrics in reports; renaming one starts a new series.
    /// </summary>
    private static readonly CounterOptions _tasksReceived = new() { Name = "Tasks Received" };

    private static readonly CounterOptions _tasksProcessed = new() { Name = "Tasks Processed" };

    private static readonly CounterOptions _tasksFailed = new() { Name = "Tasks Failed" };

    private static readonly TimerOptions _tasksPreprocessingTime = new() { Name = "Tasks Preprocessing Time" };

    public static void IncrementTasksReceived(this IMetricsRoot metrics) => metrics.Measure.Counter.Increment(_tasksReceived);

    public static void IncrementTasksProcessed(this IMetricsRoot metrics) => metrics.Measure.Counter.Increment(_tasksProcessed);

    public static void IncrementTasksFailed(this IMetricsRoot metrics) => metrics.Measure.Counter.Increment(_tasksFailed);

    /// <summary>
    /// The timer spans the whole await and stops even when the action throws, because the timer
    /// context is disposed.
    /// </summary>
    public static async Task MeasureTasksPreprocessingTimeAsync(this IMetricsRoot metrics, Func<Task> action)
    {
        using (metrics.Measure.Timer.Time(_tasksPreprocessingTime))
        {
            await action();
        }
    }
}
