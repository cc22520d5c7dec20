/*
 * A 2D point with fixed coordinates, a creation-order id used by ToString, and a set for adjacent
 * triangles.
 */
using System.Collections.Generic;

namespace OTK3._apps.delaunay
{
    public class Point
    {
        public double X { get; }
        public double Y { get; }

        private static int _counter;
        /// <summary>
        /// Post-increment of the shared counter numbers instances 0, 1, 2 in creation order.
        /// </summary>
        private readonly int _instanceId = _counter++;

        public HashSet<Triangle> AdjacentTriangles { get; } = new HashSet<Triangle>();

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return $"{nameof(Point)} {_instanceId} {X:0.##}@{Y:0.##}";
        }
    }
}
