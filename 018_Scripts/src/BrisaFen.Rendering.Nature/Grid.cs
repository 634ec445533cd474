/*
 * Splits a terrain into a grid of square cells and drives their rebuilding. The constructor
 * creates the shared TerrainData first, because the cell count per axis comes from its size. Each
 * Build variant picks cells (those overlapping a rect, all of them, or a given list) and wraps
 * them in BuildTasks. It then refills the BuildQueue and hands it to the BuildScheduler, sorted by
 * streaming distance when streaming is on. Move, Clear and Dispose cancel this grid's scheduled
 * work through the scheduler before touching cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using BrisaFen.Rendering.Nature.Profiling;
using BrisaFen.Rendering.Nature.Streaming;
using BrisaFen.Threading;
using Debug = UnityEngine.Debug;
using TaskScheduler = BrisaFen.Threading.TaskScheduler;

namespace BrisaFen.Rendering.Nature
{
    public class Grid
    {
        [ThreadStatic]
        private static List<BuildTask> _tmpTasks;

        public readonly ITerrainData Terrain;
        public readonly TerrainDataStreamer Streamer;
        private readonly float _cellSize;
        /// <summary>
        /// Scratch list shared by every Build variant, cleared before and after each use.
        /// </summary>
        private List<BuildTask> _buildList = new List<BuildTask>(64);
        private Camera _camera;
        private BuildQueue _buildQueue;
        private BuildScheduler _builder;
        private BuildSettings _buildSettings;
        private readonly bool _enableThreads;
        private bool _isDisposed;

        public event Action<Rect> Modified;
        
        internal bool IsBuilding { get; private set; }
        internal TerrainChangedFlags CurrentBuildFlags { get; private set; }
        internal TerrainData TerrainData { get; private set; }
        internal Bounds LocalBounds => TerrainData?.LocalBounds ?? default(Bounds);
        public Cell[,] Cells { get; private set; }
        internal BuildScheduler Builder => _builder;
        internal BuildQueue Queue => _buildQueue;
        internal bool IsDisposed => _isDisposed;
        internal float CellSize => _cellSize;
        /// <summary>
        /// One fifth of the cell size, e.g. 12.8 for 64-unit cells.
        /// </summary>
        internal float TileSize => _cellSize * 0.2f;
        
        public Grid(ITerrainData terrain, TerrainDataStreamer streamer, float cellSize, BuildSettings buildSettings, bool enableThreads, 
            TerrainDetail.Settings detailSettings)
        {
            _enableThreads = enableThreads;
            Terrain = terrain;
            Streamer = streamer;
            _cellSize = cellSize;
            _buildSettings = buildSettings;
            _buildQueue = new BuildQueue();
            _builder = new BuildScheduler(enableThreads);
            // Must run before the cell array is sized, because it creates TerrainData.
            CacheTerrainData(detailSettings, default(TerrainRect));
            // Rounds up so that a partial cell covers the terrain edge. For example, 1000 units at
            // cell size 64 gives 15.6, so 16 cells, with the last one spanning 960 to 1024.
            var cellsWide = Mathf.CeilToInt(TerrainData.Size.x / _cellSize);
            var cellsHigh = Mathf.CeilToInt(TerrainData.Size.z / _cellSize);
            Cells = new Cell[cellsWide, cellsHigh];
            for (int z = 0; z < Cells.GetLength(1); z++)
            {
                for (int x = 0; x < Cells.GetLength(0); x++)
                    Cells[x, z] = new Cell(TerrainData, new TerrainRect(x * _cellSize, z * _cellSize, _cellSize, _cellSize), x, z);
            }
        }

        /// <summary>
        /// Returns early after the first call. The queue is disposed, this grid's tasks are
        /// cancelled, and then the cells and TerrainData are disposed and their references set to
        /// null.
        /// </summary>
        public void Dispose()
        {
            if(_isDisposed)
                return;
            
            _isDisposed = true;

            _buildQueue.Dispose();
            _buildQueue = null;
            _builder.CancelAll(this);
            if (Cells != null)
            {
                var bounds = Cells.GetUpperBound(0);
                var upper = Cells.GetUpperBound(1);

                for (var x = Cells.GetLowerBound(0); x <= bounds; x++)
                {
                    for (var z = Cells.GetLowerBound(1); z <= upper; z++)
                    {
                        var cell = Cells[x, z];
                        if (cell == null)
                            continue;
                        cell.Dispose();
                    }
                }
                Cells = null;
            }

            TerrainData?.Dispose();
            TerrainData = null;
        }

        /// <summary>
        /// Shared last step of every Build path: sort when streaming, schedule, then empty the
        /// queue.
        /// </summary>
        private void BuildFromQueue(CellStreamer streamer, StreamSettings streamSettings, TaskScheduler.ScheduleOrder order)
        {
            ProfilerSampleScope.Begin("Sort Build Queue");
            if (streamSettings.Stream && streamer != null)
                _buildQueue.SortByCachedDistance(streamer);
            ProfilerSampleScope.End();
            ProfilerSampleScope.Begin("Build");
            // The worker limit is the processor count scaled by ProcessorLimit, with a minimum of
            // 1. For example, 8 cores at 0.5 allow 4, while 8 cores at 0.1 give 0.8, which
            // truncates to 0 and is raised to 1.
            _builder.Build(_buildQueue, _buildSettings, streamSettings, 
                Mathf.Max((int) (SystemInfo.processorCount * streamSettings.ProcessorLimit), 1), order);
            _buildQueue.Clear();
            ProfilerSampleScope.End();
        }

        /// <summary>
        /// Queues only the cells whose local bounds overlap rect, then builds them.
        /// </summary>
        internal void Build(TerrainRect rect, TerrainData terrainData, CellStreamer streamer, StreamSettings streamSettings, BuildSettings buildSettings, 
            TaskScheduler.ScheduleOrder order = TaskScheduler.ScheduleOrder.FIFO)
        {
            ProfilerSampleScope.Begin("Create Build List");
            _buildList.Clear();
            var bounds = Cells.GetUpperBound(0);
            var upper = Cells.GetUpperBound(1);
 
            for (var x = Cells.GetLowerBound(0); x <= bounds; x++)
            {
                for (var z = Cells.GetLowerBound(1); z <= upper; z++)
                {
                    var cell = Cells[x, z];
                    if (cell != null && cell.LocalBounds.Overlaps(rect))
                        _buildList.Add(new BuildTask(this, terrainData, streamer, cell, null, buildSettings, streamSettings));
                }
            }
            ProfilerSampleScope.End();
            ProfilerSampleScope.Begin("Add Cells to Build Queue");
            // Clearing first means only this call's cells are scheduled.
            _buildQueue.Clear();
            _buildQueue.AddRange(_buildList, overrideExisting: false);
            _buildList.Clear();
            ProfilerSampleScope.End();
            BuildFromQueue(streamer, streamSettings, order);
        }

        /// <summary>
        /// Same as the rect overload, but it queues every non-null cell.
        /// </summary>
        internal void BuildAll(TerrainData terrainData, CellStreamer streamer, StreamSettings streamSettings, BuildSettings 
            buildSettings, TaskScheduler.ScheduleOrder order = TaskScheduler.ScheduleOrder.FIFO)
        {
            ProfilerSampleScope.Begin("Create Build List");
            _buildList.Clear();
            var bounds = Cells.GetUpperBound(0);
            var upper = Cells.GetUpperBound(1);
 
            for (var x = Cells.GetLowerBound(0); x <= bounds; x++)
            {
                for (var z = Cells.GetLowerBound(1); z <= upper; z++)
                {
                    var cell = Cells[x, z];
                    if (cell != null)
                        _buildList.Add(new BuildTask(this, terrainData, streamer, cell, null, buildSettings, streamSettings));
                }
            }
            ProfilerSampleScope.End();
            ProfilerSampleScope.Begin("Add Cells to Build Queue");
            _buildQueue.Clear();
            _buildQueue.AddRange(_buildList, overrideExisting: false);
            _buildList.Clear();
            ProfilerSampleScope.End();
            BuildFromQueue(streamer, streamSettings, order);
        }

        /// <summary>
        /// Builds an explicit list and skips null entries. An empty list returns before the queue
        /// is touched.
        /// </summary>
        internal void Build(List<Cell> cells, TerrainData terrainData, CellStreamer streamer,
            StreamSettings streamSettings, BuildSettings buildSettings, TaskScheduler.ScheduleOrder order)
        {
            var count = cells.Count;

            if (count == 0)
                return;

            ProfilerSampleScope.Begin("Create Build List");
            _buildList.Clear();
            for (var i = 0; i < count; i++)
                if (cells[i] != null)
                    _buildList.Add(new BuildTask(this, terrainData, streamer, cells[i], null, buildSettings, streamSettings));
            ProfilerSampleScope.End();
            ProfilerSampleScope.Begin("Add Cells to Build Queue");
            _buildQueue.Clear();
            _buildQueue.AddRange(_buildList, overrideExisting: false);
            _buildList.Clear();
            ProfilerSampleScope.End();
            BuildFromQueue(streamer, streamSettings, order);
        }
        
        /// <summary>
        /// Cancels this grid's pending builds, then calls Clear on every cell, keeping the grid and
        /// its TerrainData.
        /// </summary>
        public void Clear()
        {
            _builder?.CancelAll(this);
            
            var bounds = Cells.GetUpperBound(0);
            var upper = Cells.GetUpperBound(1);
 
            for (var x = Cells.GetLowerBound(0); x <= bounds; x++)
            {
                for (var z = Cells.GetLowerBound(1); z <= upper; z++)
                {
                    var cell = Cells[x, z];
                    cell.Clear();
                }
            }
        }

        /// <summary>
        /// Applies a world offset to every cell. Cells still marked IsBuilding after the cancel are
        /// skipped and are not moved.
        /// </summary>
        public void Move(Vector3 offset, bool clearCache)
        {
            // Cancel all because cells may be reset to a new thread in Move.
            _builder.CancelAll(this);
            ProfilerSampleScope.Begin("Move Cells");
            var bounds = Cells.GetUpperBound(0);
            var upper = Cells.GetUpperBound(1);
 
            for (var x = Cells.GetLowerBound(0); x <= bounds; x++)
            {
                for (var z = Cells.GetLowerBound(1); z <= upper; z++)
                {
                    var cell = Cells[x, z];
                    if (cell.IsBuilding)
                        continue;
                    cell.Move(offset, clearCache);
                }
            }
            ProfilerSampleScope.End();
        }

        /// <summary>
        /// Creates TerrainData on the first call. Later calls refresh all of it for rect and
        /// rebuild the mesh generator from the new detail settings.
        /// </summary>
        private void CacheTerrainData(TerrainDetail.Settings detailSettings, TerrainRect rect)
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            if (TerrainData == null)
            {
                TerrainData = new TerrainData(Terrain, Streamer, detailSettings, _enableThreads);
            }
            else
            {
                TerrainData.Refresh(TerrainData.RefreshFlags.All, rect);
                TerrainData.RefreshMeshGenerator(detailSettings);
            }
            sw.Stop();
        }
    }
}
