// Stand-in for the Clipper polygon clipping library (ClipperLib, Clipper 6; the registry serves only Clipper2, whose
// API differs): the intersection that the vector tiles ask for, of subject paths with a rectangle (the clip paths'
// bounding box, the only clip the scripts pass). Closed paths are clipped with Sutherland-Hodgman, open paths segment
// by segment (Liang-Barsky). Points are the vector tiles' TilePoint (integer coordinates).
using System;
using System.Collections.Generic;
using TilePoint = TileArchive.TilePoint;

namespace ClipperLib
{
    public class Clipper
    {
        private readonly List<List<TilePoint>> closedSubjects = new List<List<TilePoint>>();
        private readonly List<List<TilePoint>> openSubjects = new List<List<TilePoint>>();
        private long minX = long.MaxValue, minY = long.MaxValue, maxX = long.MinValue, maxY = long.MinValue;

        public Clipper(int initOptions = 0)
        {
        }

        public bool AddPaths(List<List<TilePoint>> paths, PolyType type, bool closed)
        {
            foreach (List<TilePoint> path in paths)
            {
                if (type == PolyType.ptSubject) (closed ? closedSubjects : openSubjects).Add(path);
                else foreach (TilePoint p in path)
                {
                    minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                    minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                }
            }
            return true;
        }

        /// <summary>The closed subjects clipped to the rectangle.</summary>
        public bool Execute(ClipType clipType, List<List<TilePoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            if (clipType != ClipType.ctIntersection || minX > maxX) return false;
            foreach (List<TilePoint> subject in closedSubjects)
            {
                List<TilePoint> ring = subject;
                for (int edge = 0; edge < 4 && ring.Count > 0; edge++) ring = ClipEdge(ring, edge);
                if (ring.Count >= 3) solution.Add(ring);
            }
            return true;
        }

        /// <summary>The open subjects clipped to the rectangle, as the tree's open paths.</summary>
        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            polytree.OpenPaths.Clear();
            if (clipType != ClipType.ctIntersection || minX > maxX) return false;
            foreach (List<TilePoint> subject in openSubjects)
            {
                List<TilePoint> current = null;
                for (int i = 0; i + 1 < subject.Count; i++)
                {
                    double x0 = subject[i].X, y0 = subject[i].Y, x1 = subject[i + 1].X, y1 = subject[i + 1].Y;
                    double t0 = 0, t1 = 1, dx = x1 - x0, dy = y1 - y0;
                    if (!Clip(-dx, x0 - minX, ref t0, ref t1) || !Clip(dx, maxX - x0, ref t0, ref t1) ||
                        !Clip(-dy, y0 - minY, ref t0, ref t1) || !Clip(dy, maxY - y0, ref t0, ref t1))
                    {
                        current = null;
                        continue;
                    }
                    TilePoint a = Point(x0 + t0 * dx, y0 + t0 * dy), b = Point(x0 + t1 * dx, y0 + t1 * dy);
                    if (current == null || t0 > 0)
                    {
                        current = new List<TilePoint> { a };
                        polytree.OpenPaths.Add(current);
                    }
                    current.Add(b);
                    if (t1 < 1) current = null;
                }
            }
            return true;
        }

        public static List<List<TilePoint>> OpenPathsFromPolyTree(PolyTree polytree)
        {
            return new List<List<TilePoint>>(polytree.OpenPaths);
        }

        private static bool Clip(double p, double q, ref double t0, ref double t1)
        {
            if (p == 0) return q >= 0;
            double r = q / p;
            if (p < 0) { if (r > t1) return false; if (r > t0) t0 = r; }
            else { if (r < t0) return false; if (r < t1) t1 = r; }
            return true;
        }

        private static TilePoint Point(double x, double y)
        {
            TilePoint p = new TilePoint();
            p.X = (long)Math.Round(x);
            p.Y = (long)Math.Round(y);
            return p;
        }

        private bool Inside(TilePoint p, int edge)
        {
            switch (edge)
            {
                case 0: return p.X >= minX;
                case 1: return p.X <= maxX;
                case 2: return p.Y >= minY;
                default: return p.Y <= maxY;
            }
        }

        private TilePoint Cross(TilePoint a, TilePoint b, int edge)
        {
            double x0 = a.X, y0 = a.Y, x1 = b.X, y1 = b.Y;
            double bound = edge == 0 ? minX : edge == 1 ? maxX : edge == 2 ? minY : maxY;
            double t = edge < 2 ? (bound - x0) / (x1 - x0) : (bound - y0) / (y1 - y0);
            return Point(x0 + t * (x1 - x0), y0 + t * (y1 - y0));
        }

        private List<TilePoint> ClipEdge(List<TilePoint> ring, int edge)
        {
            List<TilePoint> output = new List<TilePoint>();
            for (int i = 0; i < ring.Count; i++)
            {
                TilePoint current = ring[i], previous = ring[(i + ring.Count - 1) % ring.Count];
                bool ci = Inside(current, edge), pi = Inside(previous, edge);
                if (ci)
                {
                    if (!pi) output.Add(Cross(previous, current, edge));
                    output.Add(current);
                }
                else if (pi) output.Add(Cross(previous, current, edge));
            }
            return output;
        }
    }
}
