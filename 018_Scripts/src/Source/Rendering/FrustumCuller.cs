/*
 * Tests axis-aligned boxes against six planes to decide whether they can be seen. SetPlanes must
 * run first; it caches each plane's normal, absolute normal and distance, which IsInFrustum reads
 * for every box. A box is rejected only when it lies wholly on the negative side of some plane, so
 * the plane normals must face the inside region.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering
{
    public class FrustumCuller
    {               
        const int PlaneCount = 6;

        Plane[] _planes = new Plane[PlaneCount];
        Vector3[] _absNormals = new Vector3[PlaneCount];
        Vector3[] _planeNormal = new Vector3[PlaneCount];
        float[] _planeDistance = new float[PlaneCount];        
        
        /// <summary>
        /// Extends holds half the box size along each axis, measured from Center.
        /// </summary>
        public struct Box
        {
            public Vector3 Center;
            public Vector3 Extends;
        }
        
        /// <summary>
        /// Keeps the passed array itself and reads its first six planes, so the array must hold at
        /// least six.
        /// </summary>
        public void SetPlanes(Plane[] planes)
        {
            _planes = planes;
            for (int i = 0; i < PlaneCount; i++)
            {
                var plane = _planes[i];
                var pn = plane.normal;
                _absNormals[i] = new Vector3(Math.Abs(pn.x), Math.Abs(pn.y), Math.Abs(pn.z));
                _planeNormal[i] = pn;
                _planeDistance[i] = plane.distance;
            }
        }
        
        public bool IsInFrustum(Box box)
        {            
            var pn0 = _absNormals[0];
            var pn1 = _absNormals[1];
            var pn2 = _absNormals[2];
            var pn3 = _absNormals[3];
            var pn4 = _absNormals[4];
            var pn5 = _absNormals[5];

            var pn0e = _planeNormal[0];
            var pn1e = _planeNormal[1];
            var pn2e = _planeNormal[2];
            var pn3e = _planeNormal[3];
            var pn4e = _planeNormal[4];
            var pn5e = _planeNormal[5];

            var pd0 = _planeDistance[0];
            var pd1 = _planeDistance[1];
            var pd2 = _planeDistance[2];
            var pd3 = _planeDistance[3];
            var pd4 = _planeDistance[4];
            var pd5 = _planeDistance[5];
            
            var center = box.Center;
            var extends = box.Extends;
            
            bool cull = false;
            // Extends dotted with the absolute normal is the box's largest reach toward the plane;
            // adding the center's signed distance gives the box's farthest point along the normal.
            // For normal (1,0,0), distance 0, center (-3,0,0) and extends (2,2,2), the sum is 2 -
            // 3 = -1 < 0, so the box is culled. With extends (4,4,4) the sum is 4 - 3 = 1, and the
            // box passes.
            cull = cull || ((extends.x * pn0.x) + (extends.y * pn0.y) + (extends.z * pn0.z) + (pn0e.x * center.x + pn0e.y * center.y + pn0e.z * center.z) < -pd0);
            cull = cull || ((extends.x * pn1.x) + (extends.y * pn1.y) + (extends.z * pn1.z) + (pn1e.x * center.x + pn1e.y * center.y + pn1e.z * center.z) < -pd1);
            cull = cull || ((extends.x * pn2.x) + (extends.y * pn2.y) + (extends.z * pn2.z) + (pn2e.x * center.x + pn2e.y * center.y + pn2e.z * center.z) < -pd2);
            cull = cull || ((extends.x * pn3.x) + (extends.y * pn3.y) + (extends.z * pn3.z) + (pn3e.x * center.x + pn3e.y * center.y + pn3e.z * center.z) < -pd3);
            cull = cull || ((extends.x * pn4.x) + (extends.y * pn4.y) + (extends.z * pn4.z) + (pn4e.x * center.x + pn4e.y * center.y + pn4e.z * center.z) < -pd4);
            cull = cull || ((extends.x * pn5.x) + (extends.y * pn5.y) + (extends.z * pn5.z) + (pn5e.x * center.x + pn5e.y * center.y + pn5e.z * center.z) < -pd5);
            // A box outside the frustum but not wholly behind any single plane, such as one near a
            // corner, still returns true.
            return !cull;
        }
    }
}
