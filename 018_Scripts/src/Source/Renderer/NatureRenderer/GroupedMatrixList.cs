/*
 * Stores instance transforms in one of two forms, full Matrix4x4 or CompressedMatrix, chosen once
 * by a flag. GroupedMatrixList owns a single GroupedList of the chosen form and forwards every
 * operation to it. MatrixList wraps a NativeArray of either form so both can travel as one type,
 * and GroupedMatrixList.Add unwraps it after checking that the forms match. InstanceBuffer is a
 * range view over a MatrixList and its colors, and its identity comes from a static counter rather
 * than from its contents.
 */
using System;
using Unity.Collections;
using UnityEngine;
using BrisaFen.Memory;

namespace BrisaFen.Rendering {
  public class AddBufferEventArgs {
    public InstanceBuffer Buffer;
  }

  /// <summary>
  /// Class to manage matrices.
  /// </summary>
  public class GroupedMatrixList : IDisposable {
    /// <summary>
    /// Fixed at construction. It decides which of the two lists below is created, and every method
    /// branches on it.
    /// </summary>
    public readonly bool IsCompressed;

    public GroupedList<Matrix4x4> MergedInstances;
    public GroupedList<CompressedMatrix> MergedInstancesCompressed;
    public int Count => MergedInstancesCompressed != null ? MergedInstancesCompressed.Count : MergedInstances.Count;
    public int GroupCount => MergedInstancesCompressed != null ? MergedInstancesCompressed.Count : MergedInstances.Count;

    public GroupedMatrixList(bool isCompressed, int capacity, bool allowFragmentation = true) {
      IsCompressed = isCompressed;
      if (isCompressed) MergedInstancesCompressed = new GroupedList<CompressedMatrix>(capacity, allowFragmentation);
      else MergedInstances = new GroupedList<Matrix4x4>(capacity, allowFragmentation);
    }

    public void Dispose() {
      MergedInstances?.Dispose();
      MergedInstancesCompressed?.Dispose();
    }

    /// <summary>
    /// Returns the offset that is used to find the start of a group.
    /// </summary>
    public int OffsetOfGroup(int groupIndex) {
      if (IsCompressed) return MergedInstancesCompressed.OffsetOfGroup(groupIndex);
      else return MergedInstances.OffsetOfGroup(groupIndex);
    }

    /// <summary>
    /// Sort out the buffer so that no fragmentation occurs.
    /// </summary>
    public void Defragment() {
      if (IsCompressed) MergedInstancesCompressed.Defragment();
      else MergedInstances.Defragment();
    }

    /// <summary>
    /// Add a set of new instances to the merged list.
    /// </summary>
    /// <param name="instances">Matrices to add</param>
    /// <param name="offset">Offset into the original array to start adding from</param>
    /// <param name="count">Instance count</param>
    public int Add(MatrixList instances, int offset, int count) {
      // Mixing forms throws InvalidOperationException. The explicit cast that follows still throws
      // NullReferenceException for an array that was never created. Returns whatever the
      // underlying GroupedList.Add returns.
      if (instances.IsCompressed != IsCompressed) throw new InvalidOperationException();
      if (IsCompressed) return MergedInstancesCompressed.Add((NativeArray<CompressedMatrix>)instances, offset, count);
      else return MergedInstances.Add((NativeArray<Matrix4x4>)instances, offset, count);
    }

    /// <summary>
    /// Remove a group.
    /// </summary>
    /// <param name="groupIndex">Index of the group to remove</param>
    public void Remove(int groupIndex) {
      if (IsCompressed) MergedInstancesCompressed.Remove(groupIndex);
      else MergedInstances.Remove(groupIndex);
    }
  }

  /// <summary>
  /// Only the array matching IsCompressed is set; the constructors leave the other one default.
  /// </summary>
  public struct MatrixList {
    public readonly bool IsCompressed;

    private readonly NativeArray<Matrix4x4> _instances;
    private readonly NativeArray<CompressedMatrix> _compressed;

    public bool IsCreated => IsCompressed ? _compressed.IsCreated : _instances.IsCreated;
    /// <summary>
    /// Length is chosen by which array is created, not by the IsCompressed flag.
    /// </summary>
    public int Length => _compressed.IsCreated ? _compressed.Length : _instances.Length;

    public static bool operator ==(MatrixList a, MatrixList b) {
      return a.Equals(b);
    }

    public static bool operator !=(MatrixList a, MatrixList b) {
      return !a.Equals(b);
    }

    /// <summary>
    /// Each cast checks the flag first, then that the array exists. A default MatrixList is
    /// uncompressed, so casting it to NativeArray&lt;Matrix4x4&gt; throws NullReferenceException.
    /// </summary>
    public static explicit operator NativeArray<Matrix4x4>(MatrixList list) {
      if (list.IsCompressed) throw new InvalidCastException();
      if (!list._instances.IsCreated) throw new NullReferenceException();
      return list._instances;
    }

    public static explicit operator NativeArray<CompressedMatrix>(MatrixList list) {
      if (!list.IsCompressed) throw new InvalidCastException();
      if (!list._compressed.IsCreated) throw new NullReferenceException();
      return list._compressed;
    }

    public MatrixList(NativeArray<Matrix4x4> instances) {
      IsCompressed = false;
      _instances = instances;
      _compressed = default(NativeArray<CompressedMatrix>);
    }

    public MatrixList(NativeArray<CompressedMatrix> instances) {
      IsCompressed = true;
      _compressed = instances;
      _instances = default(NativeArray<Matrix4x4>);
    }

    public override bool Equals(object obj) {
      // Lists of different forms are never equal; otherwise only the active array is compared,
      // using NativeArray equality.
      if (!(obj is MatrixList) || !((MatrixList)obj).IsCompressed == IsCompressed) return false;
      MatrixList m = (MatrixList)obj;
      if (IsCompressed) {
        return _compressed == m._compressed;
      } else {
        return _instances == m._instances;
      }
    }

    public bool Equals(MatrixList obj) {
      if (!obj.IsCompressed == IsCompressed) return false;
      if (IsCompressed) {
        return _compressed == obj._compressed;
      } else {
        return _instances == obj._instances;
      }
    }

    /// <summary>
    /// Mixes both arrays' hashes. Because the inactive one is always default, the result follows
    /// the active array.
    /// </summary>
    public override int GetHashCode() {
      int hashCode = -1033754427;
      hashCode = hashCode * -1521134295 + _instances.GetHashCode();
      hashCode = hashCode * -1521134295 + _compressed.GetHashCode();
      return hashCode;
    }
  }

  public struct InstanceBuffer {
    static object _idCounterLock = new object();
    static ulong _idCounter;
    /// <summary>
    /// The increment and the read happen inside one using scope on _idCounterLock. The counter
    /// starts at 0, so the first id returned is 1.
    /// </summary>
    public static ulong NewId() {
      using (new Threading.Lock(_idCounterLock)) {
        _idCounter++;
        return _idCounter;
      }
    }

    public readonly MatrixList Instances;
    public readonly NativeArray<Vector4> Colors;
    public readonly int Offset;
    public readonly int Count;
    public readonly ulong Id;

    /// <summary>
    /// Offset must be non-negative, and count must lie between 0 and the full instance length.
    /// Colors are stored without any check.
    /// </summary>
    public InstanceBuffer(ulong id, MatrixList instances, NativeArray<Vector4> colors, int offset, int count) {
      if (offset < 0) throw new ArgumentOutOfRangeException("offset");
      if (count < 0 || count > instances.Length) throw new ArgumentOutOfRangeException("count");

      Id = id;
      Instances = instances;
      Colors = colors;
      Offset = offset;
      Count = count;
    }

    /// <summary>
    /// Always takes a new id, so a slice never equals its source. In relative mode the offset is
    /// added to the current Offset: with Offset 100, Slice(10, 5, false) gives offset 110, while
    /// Slice(10, 5, true) gives 10.
    /// </summary>
    public InstanceBuffer Slice(int offset, int count, bool absoluteOffset) {
      return new InstanceBuffer(NewId(), Instances, Colors, absoluteOffset ? offset : (offset + Offset), count);
    }

    /// <summary>
    /// Equality and the hash use only Id, so two buffers over the same range but with different ids
    /// are unequal. The hash keeps the low 32 bits of Id.
    /// </summary>
    public override bool Equals(object obj) {
      if (!(obj is InstanceBuffer)) return false;
      InstanceBuffer buff = (InstanceBuffer)obj;
      return Id == buff.Id;
    }

    public override int GetHashCode() {
      unchecked {
        return (int)Id;
      }
    }
  }
}
