using OpenTK;

namespace OTK3.mesh {
    /// <summary>
    ///  vertex for lattice structure
    /// </summary>
    internal struct uVert {
        /// <summary>
        /// Position, texture coordinate, normal and material name for each lattice vertex.
        /// </summary>
        public Vector4 v;
        public Vector2 uv;
        public Vector3 n;
        public string mat;
    }
}
