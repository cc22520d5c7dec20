namespace OTK3.basic {
    /// <summary>
    /// blending modes for layers
    /// </summary>
    internal enum BlendFunc {
        /// <summary>
        /// Values are explicit, so reordering the names does not change stored or compared numbers.
        /// </summary>
        Normal = 0,
        Alpha = 1,
        PreAlpha = 2,
        Add = 3,
        AddAlpha = 4,
        NewAlpha = 5,
        FlatAlpha = 6,
        Screen = 7,
        Multiply = 8,
    }
}
