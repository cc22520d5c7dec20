namespace OTK3._apps.delaunay4 {
    /// <summary>
    /// edge between two points
    /// </summary>
    public interface IEdge {
        /// <summary>
        /// Endpoints of the edge; Index identifies it in its collection.
        /// </summary>
        IPoint P { get; }
        IPoint Q { get; }
        int Index { get; }
    }
}
