namespace OTK3.basic {
    /// <summary>
    /// fill modes for layers
    /// </summary>
    internal enum FillMode {
        /// <summary>
        /// Values are explicit; Faces = 0 is the default of an unset field.
        /// </summary>
        Faces = 0,
        Lines = 1,
        Points = 2,
    }
}
