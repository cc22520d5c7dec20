/*
 * Holds one homogeneous position. Both constructors route through fill, so omitted coordinates
 * default to 0 and an omitted w to 1.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using OpenTK.Audio;

namespace OTK3.basic {
    /// <summary>
    /// data class for Vertices to be stored in VBOs
    /// </summary>
    internal class Vertex {
        public Vector4 pos;
        public Vertex(float x = 0, float y = 0, float z = 0, float w = 1) {
            fill(x, y, z, w);
        }
        public Vertex(Vector4 v) {
            fill(v.X, v.Y, v.Z, v.W);
        }
        /// <summary>
        /// Overwrites all four components of pos in place.
        /// </summary>
        public void fill(float x = 0, float y = 0, float z = 0, float w = 1) {
            pos.X = x;
            pos.Y = y;
            pos.Z = z;
            pos.W = w;
        }
    }
}
