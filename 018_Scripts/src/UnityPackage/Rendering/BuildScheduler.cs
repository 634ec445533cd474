/*
 * Runs queued build tasks, either on a scoped task scheduler when threads are enabled or at once
 * on the calling thread. Each scheduled task carries its BuildTask as Data. A queued task whose
 * cell is already scheduled is merged into the existing task instead of being started again.
 * DoBuildTask unwraps the task, asks the build task for its data and then calls BuildCell.
 * BuildCell marks the cell as building, which BuildQueue checks before merging. It reports the
 * result through OnBuilt or OnSkipped and always disposes the build task. CancelAll cancels only
 * the tasks that belong to one grid and reports their cells as skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using BrisaFen.Rendering.Nature.Profiling;
using BrisaFen.Rendering.Nature.Streaming;
using BrisaFen.Threading;
using Task = BrisaFen.Threading.Task;
using TaskScheduler = BrisaFen.Threading.TaskScheduler;

namespace BrisaFen.Rendering.Nature
{
	internal class BuildScheduler
	{
		internal static readonly ScopedRegistry BuildScope = new ScopedRegistry();
		private readonly bool _enableThreads;
		private readonly TaskScheduler _taskScheduler;
		private readonly List<Cell> _cellsToCancel = new List<Cell>();

		public event Action<Cell> OnBuilt;
		public event Action<Cell> OnSkipped;
		public int PendingTaskCount { get => (_taskScheduler != null) ? _taskScheduler.PendingTaskCount : 0; }
		public bool PrioritizeView { get; set; } = true;

		public BuildScheduler(bool enableThreads)
		{
			_enableThreads = enableThreads;

			if (enableThreads)
			{
				_taskScheduler = TaskScheduler.CreateScoped(TaskScheduler.NameHash("Build Tasks"), 1, BuildScope);
			}
		}

		public void CancelAll(Grid owner)
		{
			ProfilerSampleScope.Begin("Cancel Build Tasks");

			// The list is reused across calls, so it is cleared first. It collects cells inside
			// the predicate, and the events are raised only after cancellation has finished.
			_cellsToCancel.Clear();
			_taskScheduler?.CancelAll(
				(task) =>
				{
					BuildTask buildTask = CastToBuildTask(task);
					bool isMine = (buildTask.Owner == owner);
					if (isMine) _cellsToCancel.Add(buildTask.Cell);
					return isMine;
				});

			if (OnSkipped != null)
			{
				foreach (Cell cell in _cellsToCancel)
					OnSkipped(cell);
			}

			ProfilerSampleScope.End();
		}

		public void Build(BuildQueue queue, BuildSettings buildSettings, StreamSettings streamSettings, TaskScheduler.ScheduleOrder order)
		{
			Build(queue, buildSettings, streamSettings, _taskScheduler != null ? _taskScheduler.MaximumConcurrencyLevel : 1, order);
		}

		public void Build(BuildQueue queue, BuildSettings buildSettings, StreamSettings streamSettings, int threadCount, TaskScheduler.ScheduleOrder order)
		{
			ProfilerSampleScope.Begin("Start Build Tasks");

			using (new Lock(queue))
			{
				if (_taskScheduler != null)
				{
					using (new Lock(_taskScheduler))
					{
						_taskScheduler.Order = order;
						_taskScheduler.MaximumConcurrencyLevel = threadCount;

						// Reverses the caller's queue in place. Under last-in, first-out order,
						// the task at the front of the queue is then started last and runs first.
						if (order == TaskScheduler.ScheduleOrder.LIFO) queue.Reverse();

						foreach (BuildTask buildTask in queue)
						{
							// Find the existing build task.
							System.Threading.Tasks.Task existingTask = null;

							// A linear search of the scheduled tasks for one with the same cell,
							// repeated for each queued task.
							foreach (System.Threading.Tasks.Task task in _taskScheduler)
							{
								BuildTask existingBuildTask = CastToBuildTask(task);

								if (existingBuildTask.Cell == buildTask.Cell)
								{
									existingTask = task;
									break;
								}
							}

							if (existingTask != null)
							{
								CastToBuildTask(existingTask).Combine(buildTask);
							}
							else
							{
								Task newTask = new Task(DoBuildTask, default(TaskLogger)) { Data = buildTask };
								newTask.Start(_taskScheduler);
							}
						}
					}
				}
				else foreach (BuildTask buildTask in queue) DoBuildTask(buildTask);
			}

			ProfilerSampleScope.End();
		}

		private Task CastToTask(object obj)
		{
			// Scheduler tasks may arrive as the system task, whose AsyncState holds the wrapper
			// task.
			if (obj is Task task) return task;
			else if (obj is System.Threading.Tasks.Task stask) return ((Task)stask.AsyncState);

			return null;
		}

		private BuildTask CastToBuildTask(object task)
		{
			// Three shapes are accepted: the wrapper task, a bare BuildTask from the synchronous
			// path, and a system task wrapping the wrapper. Anything else throws.
			if (task is Task t) return (BuildTask)t.Data;
			else if (task is BuildTask bt) return bt;
			else if (task is System.Threading.Tasks.Task ta) return (BuildTask)((Task)ta.AsyncState).Data;
			
			throw new InvalidCastException();
		}

		private void DoBuildTask(object taskObject)
		{
			BuildTask buildTask = null;

			try
			{
				Task task = CastToTask(taskObject);
				// On the synchronous path CastToTask returns null, so the BuildTask is read from
				// the argument itself and the cancellation token stays default.
				buildTask = CastToBuildTask(task ?? taskObject);
				if (buildTask.Cell == null || buildTask.TerrainData == null || buildTask.TerrainData.IsDisposed) return;

				buildTask.RequestData(
					(bt, cancellationToken) => BuildCell(bt, cancellationToken),
					task != null ? task.CancellationToken : default(CancellationToken));
			}
			catch (TimeoutException) { new Task(DoBuildTask, default(TaskLogger)) { Data = buildTask }.Start(_taskScheduler); }
			catch (ThreadAbortException) { }
			catch (Exception e) { Debug.LogException(e); }
		}

		private void BuildCell(BuildTask buildTask, CancellationToken cancellationToken)
		{
			Cell cell = null;

			try
			{
				if (buildTask.Cell == null) return;

				cell = buildTask.Cell;
				// While this is true, BuildQueue.Add will not merge new tasks into the queued
				// entry for this cell.
				cell.IsBuilding = true;

				ProfilerSampleScope.Begin("Build Cell");
				
				int result = buildTask.Build(cancellationToken);
				// A positive result counts as built and -1 as skipped. Zero or any other negative
				// value raises no event.
				if (result > 0) OnBuilt?.Invoke(cell);
				else if (result == -1) OnSkipped?.Invoke(cell);

				ProfilerSampleScope.End();
			}
			catch (ThreadAbortException) { }
			finally
			{
				// This runs even on failure, so the cell never stays marked as building and the
				// task is always disposed.
				if (cell != null) cell.IsBuilding = false;
				buildTask.Dispose();
			}
		}
	}
}
