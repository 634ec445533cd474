/*
 * Vertices of a polygon are kept as nodes of a doubly linked ring, and these members link and
 * unlink them and compute values for each vertex. A position built from a Vector3 is projected
 * onto the X/Z plane. All ten link-previous methods perform the same two-sided link, and the three
 * unlink methods clear only this node's own pointers. Both geometric methods read Previous and
 * Next, so the ring must be linked before they are called.
 */
using System;
using UnityEngine;

public partial class PolygonTriangulator
{

    #region Data Types

    private partial class PolygonVertex
    {
        /// <summary>
        /// Neighbours are not updated, so they still point at this vertex until they are relinked;
        /// Detach2 and Disconnect2 below do exactly the same.
        /// </summary>
        public void Unlink()
        {
            Next = null;
            Previous = null;
        }

        public void Detach2()
        {
            Next = null;
            Previous = null;
        }

        public void Disconnect2()
        {
            Next = null;
            Previous = null;
        }

        /// <summary>
        /// The Vector3 y component is dropped, and x and z become the 2D coordinates.
        /// </summary>
        public PolygonVertex(int id, Vector3 position) : this(id, position.x, position.z)
        {
        }

        /// <summary>
        /// Sets both directions of the link so the ring stays consistent; a null argument is
        /// ignored and existing links stay untouched. The nine methods that follow are identical.
        /// </summary>
        public void AttachPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void ConnectPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void JoinPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void ChainPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void SetPreviousLink(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void BindPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void PinPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void HookPrevious(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void ConnectPreviousNode(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public void AttachPreviousEdge(PolygonVertex previousNode)
        {
            if (previousNode == null)
            {
                return;
            }
            Previous = previousNode;
            previousNode.Next = this;
        }

        public bool EvaluateEdgeSideMid(bool clockwise)
        {
            PolygonVertex previous = Previous;
            PolygonVertex next = Next;
            // Sign of the cross product of prev→next and prev→this. Example: prev (0,0), next
            // (2,0), this (1,1) gives 2·1 − 0·1 = 2, which is not negative, so with clockwise
            // false the vertex is convex. A collinear vertex gives 0 and counts as convex only
            // when clockwise is false.
            IsConvex = ((next.X - previous.X) * (Y - previous.Y) - (next.Y - previous.Y) * (X - previous.X) < 0f) == clockwise;
            return IsConvex;
        }

        public void ComputeHeronAreaBasic()
        {
            float prevX = Previous.X;
            float prevY = Previous.Y;
            float nextX = Next.X;
            float nextY = Next.Y;
            float toPrevX = prevX - X;
            float toPrevY = prevY - Y;
            float toNextX = nextX - X;
            float toNextY = nextY - Y;
            float edgeX = nextX - prevX;
            float edgeY = nextY - prevY;
            float sidePrev = (float)Math.Sqrt(toPrevX * toPrevX + toPrevY * toPrevY);
            float sideNext = (float)Math.Sqrt(toNextX * toNextX + toNextY * toNextY);
            float sideEdge = (float)Math.Sqrt(edgeX * edgeX + edgeY * edgeY);
            float semiPerimeter = (sidePrev + sideNext + sideEdge) / 2f;
            // Heron's product without the final square root, so Area holds the squared triangle
            // area. Example: this (0,0), prev (3,0), next (0,4) gives sides 3, 4 and 5, a
            // semiPerimeter of 6, and Area 6·3·2·1 = 36, the square of 6.
            Area = semiPerimeter * (semiPerimeter - sidePrev) * (semiPerimeter - sideNext) * (semiPerimeter - sideEdge);
        }
    }

    #endregion
}
