/*
 * Runs agent tasks in a fixed number of slots, each keyed by task event id and holding the
 * cancellation token source that CancelTask triggers. Execute and ExecuteContinuously both check
 * capacity, claim a slot, resolve a runner from a new DI scope by script type, run it and free the
 * slot. Execute runs under a timeout taken from the task's configuration or the settings default,
 * and turns failures into error results with buffered output attached and compressed.
 * ExecuteContinuously has no timeout and rethrows any failure after logging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common.Configuration;
using Agent.Common.Exceptions;
using Agent.Common.Extensions;
using Agent.Common.Helpers;
using Agent.Common.Metrics;
using Agent.Common.Models;
using Agent.Common.Runners;
using Agent.Common.Runners.Yaml;
using App.Metrics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtalor.Core.Models.Agents.Helpers;
using Ixtalor.Core.Models.Agents.Scheduler;
using Ixtalor.Core.Models.Agents.Scheduler.AgentTaskEvents;
using Ixtalor.YamlEngine.Exceptions;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Agent.Common.Services.Implementation
{
	/// <inheritdoc/>
	public class TaskExecutor : ITaskExecutor
	{
		/// <summary>
		/// Holds each running task's token source; its count drives FreeSlotsCount and the capacity
		/// checks in both execute methods.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _slots = new ();
		private readonly IServiceScopeFactory _serviceScopeFactory;
		private readonly ILogger<TaskExecutor> _logger;
		private readonly ILogBuffer _logBuffer;
		private readonly IMetricsRoot _metrics;
		private readonly int _slotsCount;
		private readonly TimeSpan _defaultTimeout;
		
		/// <summary>
		/// Create new instance.
		/// </summary>
		public TaskExecutor(
			IServiceScopeFactory serviceScopeFactory,
			ILogger<TaskExecutor> logger,
			ILogBuffer logBuffer,
			IOptions<Settings> settings,
			IMetricsRoot metrics)
		{
			_serviceScopeFactory = serviceScopeFactory;
			_logBuffer = logBuffer;
			_metrics = metrics;
			_logger = logger;
			_slotsCount = settings.Value.Agent.SlotsCount;
			// The settings value is in seconds; for example 300 gives a five-minute default, used
			// when the task configuration supplies no timeout.
			_defaultTimeout = TimeSpan.FromSeconds(settings.Value.Timeout);
		}

		/// <inheritdoc/>
		public int SlotsCount => _slotsCount;

		/// <inheritdoc/>
		public int FreeSlotsCount => _slotsCount - _slots.Count;

		/// <inheritdoc/>
		public void CancelTask(Guid taskEventId)
		{
			// Removing before cancelling means an unknown id or a repeated cancel does nothing,
			// and the slot counts as free before the runner observes cancellation.
			if (!_slots.TryRemove(taskEventId, out var cancellationTokenSource))
			{
				return;
			}

			// The dictionary scope carries a structured TaskEventId property, and the raw id
			// serves formatted output, the same pair Execute opens.
			using (_logger.BeginScope(new Dictionary<string, object> { ["TaskEventId"] = taskEventId }))
			using (_logger.BeginScope(taskEventId))
			{
				_logger.LogInformation("Agent task cancellation was called by server.");
				cancellationTokenSource.Cancel();
			}
		}

		/// <inheritdoc/>
		public async Task<AgentTaskResultEvent> Execute(AgentTaskEvent taskEvent)
		{
			// When every slot is taken, the call fails before anything is allocated.
			if (_slots.Count >= _slotsCount)
			{
				throw new SlotsOverflowException();
			}

			var timeout = taskEvent.TaskInfo.Storage<CommonTaskConfiguration>(JsonHelper.CamelCaseOptions)
				.GetTaskTimeout(_defaultTimeout);
			// The source cancels itself once the timeout elapses, so the runner sees an
			// OperationCanceledException, which the catch below turns into a "cancelled" error
			// result.
			var cancellationTokenSource = new CancellationTokenSource(timeout);

			try
			{
				// Try to lock a slot for task
				if (!_slots.TryAdd(taskEvent.Id, cancellationTokenSource))
				{
					throw new InvalidOperationException("Task is already being processed.");
				}

				_metrics.IncrementTasksReceived();

				// Create merged logger data scopes
				using var scope = _serviceScopeFactory.CreateScope();
				var serviceProvider = scope.ServiceProvider;
				using var loggerScope = _logger.BeginScope(new Dictionary<string, object>
				{
					["TaskEventId"] = taskEvent.Id,
				});
				using var formatLoggerScope = _logger.BeginScope(taskEvent.Id);
				
				// Pass task to executor
				_logger.LogDebug("Executing {ScriptType}:\n{Script}", taskEvent.TaskInfo.ScriptType, taskEvent.TaskInfo.Script);
				// Only YamlEngineScript has a runner. Any other type throws
				// NotImplementedException outside the inner try, so it escapes Execute, and the
				// outer finally frees the slot.
				var runner = taskEvent.TaskInfo.ScriptType switch
				{
					AgentTaskScriptTypes.YamlEngineScript => serviceProvider.GetRequiredService<YamlRunner>(),
					_ => throw new NotImplementedException()
				};
				
				var sw = new Stopwatch();
				sw.Start();
				// This placeholder is replaced by the runner's result inside the measured lambda,
				// or by an error result in a catch.
				var result = new AgentTaskResultEvent();
				try
				{
					// Wrapping the runner call records its whole duration in the
					// preprocessing-time metric.
					await _metrics.MeasureTasksPreprocessingTimeAsync(async () =>
					{
						result = await runner.Process(taskEvent, cancellationTokenSource.Token);
					});
					_metrics.IncrementTasksProcessed();
				}
				catch (OperationCanceledException ex)
				{
					result = new AgentTaskResultEvent(taskEvent, AgentTaskHelper.ErrorResult("Agent task was cancelled."));
					_logger.LogError(ex, "Agent task was cancelled. Details: {Message}", ex.Message);
					_metrics.IncrementTasksFailed();
				}
				catch (ShellException ex)
				{
					// Shell failures become error results carrying their message, but unlike the
					// other catches they are not logged here.
					result = new AgentTaskResultEvent(taskEvent, AgentTaskHelper.ErrorResult(ex.Message));
					_metrics.IncrementTasksFailed();
				}
				catch (Exception ex)
				{
					result = new AgentTaskResultEvent(taskEvent, AgentTaskHelper.ErrorResult(ex.Message));
					_logger.LogError(ex, "Error while processing agent task. Details: {Message}", ex.Message);
					_metrics.IncrementTasksFailed();
				}
				// Buffered output is attached whatever the outcome, so error results also carry
				// what the task printed before failing.
				result.Output = _logBuffer.GetOutput(taskEvent.Id);
				result.Compress();
				_logger.LogDebug("Elapsed time: {ElapsedMilliseconds} ms.", sw.ElapsedMilliseconds);
				sw.Stop();

				// The slot is freed only after output is read and compressed; if an exception
				// escapes before this point, the finally below frees it.
				_slots.TryRemove(taskEvent.Id, out var _);

				return result;
			}
			finally
			{
				// Disposal runs even when TryAdd fails, so a duplicate id never leaves an
				// undisposed token source. Only this call's own entry is removed, so the existing
				// entry for a duplicate id is left untouched.
				_slots.TryRemove(new KeyValuePair<Guid, CancellationTokenSource>(taskEvent.Id, cancellationTokenSource));
				cancellationTokenSource.Dispose();
			}
		}

		/// <inheritdoc/>
		public async Task ExecuteContinuously(AgentTaskEvent taskEvent)
		{
			if (_slots.Count >= _slotsCount)
			{
				throw new SlotsOverflowException();
			}

			// Without a timeout, this task ends only when the runner returns, throws, or
			// CancelTask cancels its source.
			var cancellationTokenSource = new CancellationTokenSource();

			try
			{
				// Try to lock a slot for task
				if (!_slots.TryAdd(taskEvent.Id, cancellationTokenSource))
				{
					throw new InvalidOperationException("Task is already being processed.");
				}

				_metrics.IncrementTasksReceived();

				// Create merged logger data scopes
				using var scope = _serviceScopeFactory.CreateScope();
				var serviceProvider = scope.ServiceProvider;
				using var formatLoggerScope = _logger.BeginScope(taskEvent.Id);

				// Pass task to executor
				var runner = taskEvent.TaskInfo.ScriptType switch
				{
					AgentTaskScriptTypes.YamlEngineScript => serviceProvider.GetRequiredService<YamlRunner>(),
					_ => throw new NotImplementedException()
				};

				try
				{
					// Failures are logged and rethrown, so the caller receives the exception
					// instead of an error result.
					await runner.ProcessContinuously(taskEvent, cancellationTokenSource.Token);
				}
				catch (OperationCanceledException ex)
				{
					_logger.LogError(ex, "Agent task was cancelled. Details: {Message}", ex.Message);
					throw;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Error while processing agent task. Details: {Message}", ex.Message);
					throw;
				}
				finally
				{
					// The slot is released by id as soon as the runner finishes, succeeds or
					// fails, before the token source is disposed.
					_slots.TryRemove(taskEvent.Id, out var _);
				}
			}
			finally
			{
				// Frees the slot when an exception escapes before the inner try; only this call's
				// own entry is removed.
				_slots.TryRemove(new KeyValuePair<Guid, CancellationTokenSource>(taskEvent.Id, cancellationTokenSource));
				cancellationTokenSource.Dispose();
			}
		}
	}
}
