/*
 * Stores one polygon vertex, with an id and 2D coordinates, as a node in a doubly linked ring.
 * Every linking method makes the given vertex this one's predecessor, and every clearing method
 * nulls both links. IsDiagonalBlocked tests the diagonal between this vertex's neighbours against
 * other ring edges, and WriteRingIndices emits the triangle they form.
 */
using System;
using UnityEngine;
public partial class PolygonTriangulator {
	private partial class PolygonVertex {

		public PolygonVertex(int id, float x, float y) {

			this.Id = id;
			this.X = x;
			this.Y = y;
		}

		public void Unlink3() {
			Next = null;
			Previous = null;
		}
		/// <summary>
		/// Walks edges (e, d) from Next.Next up to the edge ending at Previous. For edges with a
		/// positive cross product against the diagonal, adx and adcx are intersection parameters
		/// scaled by abcx, and both falling in [0, abcx] means the segments cross. Crossings where
		/// an endpoint coincides with a neighbour are ignored.
		/// </summary>
		public bool IsDiagonalBlocked() {
			PolygonVertex a = Previous, b = Next;

			float cx = b.X - a.X;
			float cy = b.Y - a.Y;

			PolygonVertex e = b.Next;
			for (PolygonVertex d = e.Next; d != a; d = d.Next) {
				float abcx = (d.Y - e.Y) * cx - (d.X - e.X) * cy;
				if (abcx > 0) {
					float adx = (d.X - e.X) * (a.Y - e.Y) - (d.Y - e.Y) * (a.X - e.X);
					float adcx = (cx) * (a.Y - e.Y) - (cy) * (a.X - e.X);
					if (adx >= 0 && adx <= abcx && adcx >= 0 && adcx <= abcx && !a.IsSamePosition(e) && !a.IsSamePosition(d) && !b.IsSamePosition(e) && !b.IsSamePosition(d))
						return true;
				}
				e = d;
			}
			return false;
		}
	
		/// <summary>
		/// Makes vertex this one's predecessor by setting Previous and vertex.Next. A null vertex
		/// leaves the links unchanged.
		/// </summary>
		public void SetNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		public void ReleaseLinks() {
			Next = null;
			Previous = null;
		}
		public void LinkNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		public void Disconnect() {
			Next = null;
			Previous = null;
		}
		public void DropLinks() {
			Next = null;
			Previous = null;
		}
		public void AttachNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		public void ResetNeighbours() {
			Next = null;
			Previous = null;
		}
		public override string ToString() {
			// A null Previous marks a vertex that has been unlinked from the ring.
			if (Previous == null) return "Point i:" + Id.ToString() + ". Disposed";
			return "Point i:" + Id.ToString() + ", p:" + Previous.Id.ToString() + ", n:" + Next.Id.ToString() + ", w:" + Area.ToString() + ", pi:" + Index.ToString();
		}
		public void ChainNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		/// <summary>
		/// Writes the triangle this, Next, Previous and advances offset by 3.
		/// </summary>
		public void WriteRingIndices(int[] indices, ref int offset) {
			indices[offset++] = Id;
			indices[offset++] = Next.Id;
			indices[offset++] = Previous.Id;
		}
		public void ConnectNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		public void Detach() {
			Next = null;
			Previous = null;
		}
		public void JoinNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		private bool IsSamePosition(PolygonVertex other) {
			// float.Epsilon is the smallest positive float, so this is in effect exact equality.
			return Math.Abs(other.X - X) < float.Epsilon && Math.Abs(other.Y - Y) < float.Epsilon;
		}
		public void SpliceNext(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
		public void ClearLinks() {
			Next = null;
			Previous = null;
		}
		public void SeverLinks() {
			Next = null;
			Previous = null;
		}
		public void ClearAdjacency() {
			Next = null;
			Previous = null;
		}
		public void InsertAfter(PolygonVertex vertex) {
			if (vertex == null)
				return;
			Previous = vertex;
			vertex.Next = this;
		}
	}
}
