// Stand-in for the Clipper 6 polygon library (ClipperLib): the same call forms, with the
// clipping done by its successor, the Clipper2 package (Clipper2Lib.Clipper64).
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }
    public enum PolyType { ptSubject, ptClip }
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

    public struct IntPoint
    {
        public long X;
        public long Y;
        public IntPoint(long X, long Y) { this.X = X; this.Y = Y; }
    }

    public class Clipper
    {
        readonly Clipper64 clipper = new Clipper64();

        /// <summary>Adds a subject or clip path; as in Clipper 6, a closed path needs 3 points and
        /// an open one can only be a subject.</summary>
        public bool AddPath(List<IntPoint> pg, PolyType polyType, bool Closed)
        {
            if (pg == null || pg.Count < (Closed ? 3 : 2) || (!Closed && polyType == PolyType.ptClip)) return false;
            var path = new Path64(pg.Count);
            foreach (var p in pg) path.Add(new Point64(p.X, p.Y));
            var paths = new Paths64 { path };
            if (!Closed) clipper.AddOpenSubject(paths);
            else if (polyType == PolyType.ptSubject) clipper.AddSubject(paths);
            else clipper.AddClip(paths);
            return true;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType fillType = PolyFillType.pftEvenOdd) =>
            Execute(clipType, solution, fillType, fillType);

        /// <summary>Fills solution with the closed result paths. Clipper2 takes one fill rule for
        /// both sets, so the subject's is used.</summary>
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            var result = new Paths64();
            var type = clipType == ClipType.ctIntersection ? Clipper2Lib.ClipType.Intersection
                : clipType == ClipType.ctUnion ? Clipper2Lib.ClipType.Union
                : clipType == ClipType.ctDifference ? Clipper2Lib.ClipType.Difference : Clipper2Lib.ClipType.Xor;
            if (!clipper.Execute(type, (FillRule)(int)subjFillType, result)) return false;
            foreach (var path in result)
            {
                var pg = new List<IntPoint>(path.Count);
                foreach (var p in path) pg.Add(new IntPoint(p.X, p.Y));
                solution.Add(pg);
            }
            return true;
        }

        public void Clear() => clipper.Clear();
    }
}
