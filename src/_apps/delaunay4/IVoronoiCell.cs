namespace OTK3._apps.delaunay4 {
    /// <summary>
    /// cell of a voronoi diagram
    /// </summary>
    public interface IVoronoiCell {
        /// <summary>
        /// Points outline the cell; Index identifies it.
        /// </summary>
        IPoint[] Points { get; }
        int Index { get; }
    }
}
