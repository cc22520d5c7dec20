/*
 * An undirected edge between two points: equality ignores the order of the endpoints, and the hash
 * code is built to match.
 */
namespace OTK3._apps.delaunay
{
    public class Edge
    {
        public Point Point1 { get; }
        public Point Point2 { get; }

        public Edge(Point point1, Point point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            var edge = obj as Edge;

            // Endpoints are compared by reference, because Point does not override equality, so
            // two separate Point objects at the same coordinates make different edges.
            bool firstComparison = (this.Point1 == edge.Point1 && this.Point2 == edge.Point2);
            bool secondComparison = (this.Point1 == edge.Point2 && this.Point2 == edge.Point1);

            return firstComparison || secondComparison;
        }

        public override int GetHashCode()
        {
            // XOR does not depend on order, so (A,B) and (B,A) hash alike; each coordinate is
            // truncated first, e.g. 1.7 becomes 1.
            return ((int)Point1.X ^ (int)Point1.Y ^ (int)Point2.X ^ (int)Point2.Y).GetHashCode();
        }
    }
}
