/*
 * Declares a Patch class holding one line-mode land layer.
 */
using OTK3.basic;
using OTK3.mesh;

namespace OTK3._apps.swamp {
    internal class Patch {
        public HWLayer gfxLand = new HWLayer(OTK3.basic.FillMode.Lines, BlendFunc.Normal);
        

        public Patch() {}
    }
}
