using System.Collections.Generic;

namespace OTK3._apps.delaunay4 {
    /// <summary>
    /// triangle of a triangulation
    /// </summary>
    public interface ITriangle {
        /// <summary>
        /// Index identifies the triangle in its triangulation.
        /// </summary>
        IEnumerable<IPoint> Points { get; }
        int Index { get; }
    }
}
