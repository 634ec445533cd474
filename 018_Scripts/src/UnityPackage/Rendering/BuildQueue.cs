/*
 * Keeps a list of pending cell build tasks that the scheduler drains. Every public operation takes
 * a lock on the queue object. Adding with override merges a task into an already queued task for
 * the same cell, so long as that cell is not being built. Otherwise the task is appended. Sorting
 * stores the streamer first, because the cached comparison delegate reads it to order tasks by
 * camera distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Streaming;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature
{
	internal class BuildQueue : IEnumerable<BuildTask>
	{
		private CellStreamer _streamer;
		/// <summary>
		/// Created once in the constructor, so every sort reuses the same delegate instance.
		/// </summary>
		private readonly Comparison<BuildTask> _sortByDistance;
		private readonly List<BuildTask> _queue = new List<BuildTask>(64);

		public int Length { get { using (new Lock(this)) { return _queue.Count; } } }

		public BuildQueue()
		{
			_sortByDistance = SortByDistance;
		}

		public IEnumerator<BuildTask> GetEnumerator() { using (new Lock(this)) { return _queue.GetEnumerator(); } }
		IEnumerator IEnumerable.GetEnumerator() { using (new Lock(this)) { return _queue.GetEnumerator(); } }

		public void Reverse() { using (new Lock(this)) { _queue.Reverse(); } }
		public void Clear() { using (new Lock(this)) { _queue.Clear(); } }
		public void Dispose() { Clear(); }

		public void Add(BuildTask task, bool overrideExisting)
		{
			using (new Lock(this))
			{
				BuildTask t = task;
				// With override, a task for a cell that is already queued is merged through
				// Combine instead of being added twice. A cell that is being built gets a new
				// entry instead, so the running task is left alone.
				if (overrideExisting)
				{
					int index = IndexOf(t.Cell);
					if (index > -1 && !t.Cell.IsBuilding)
					{
						_queue[index].Combine(t);
						return;
					}
				}

				_queue.Add(t);
			}
		}

		public int IndexOf(Cell cell)
		{
			using (new Lock(this))
			{
				for (int i = 0; i < _queue.Count; i++) if (_queue[i].Cell == cell) return i;
			}
			return -1;
		}

		public void AddRange(BuildTask[] tasks, bool overrideExisting)
		{
			using (new Lock(this))
			{
				// Without override, tasks are appended as they are, and the same cell can appear
				// more than once.
				if (overrideExisting)
				{
					foreach (BuildTask task in tasks) Add(task, true);
				}
				else _queue.AddRange(tasks);
			}
		}

		public void AddRange(List<BuildTask> tasks, bool overrideExisting)
		{
			using (new Lock(this))
			{
				if (overrideExisting)
				{
					foreach (BuildTask task in tasks) Add(task, true);
				}
				else _queue.AddRange(tasks);
			}
		}

		public void SortByCachedDistance(CellStreamer streamer)
		{
			if (streamer == null) throw new ArgumentNullException(nameof(streamer));
			using (new Lock(this))
			{
				// This must be set before Sort, because SortByDistance reads the field.
				_streamer = streamer;
				_queue.Sort(_sortByDistance);
			}
		}

		private int SortByDistance(BuildTask x, BuildTask y)
		{
			double xd = _streamer.GetDistanceToCamera(x.Cell.X, x.Cell.Z, false);
			double yd = _streamer.GetDistanceToCamera(y.Cell.X, y.Cell.Z, false);
			// Sorts in ascending order, nearest first. For example, cells at distances 30 and 10
			// end up ordered 10, then 30.
			return xd.CompareTo(yd);
		}
	}
}
