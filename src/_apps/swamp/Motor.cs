/*
 * Declares an empty Motor class with only a no-argument constructor.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OTK3.basic;
using OTK3.mesh;
using OTK3.move;

namespace OTK3._apps.swamp {
    internal class Motor {

        public Motor() {
            
        }
    }
}
