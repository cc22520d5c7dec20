namespace OTK3._apps.delaunay4 {
    /// <summary>
    /// 2D point
    /// </summary>
    public interface IPoint {
        /// <summary>
        /// Mutable so points can be moved in place.
        /// </summary>
        double X { get; set; }
        double Y { get; set; }
    }
}
