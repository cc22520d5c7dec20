using OTK3.basic;
using OpenTK;

namespace OTK3._apps.paint {
    /// <summary>
    /// caching light maps within lux
    /// </summary>
    internal struct LightMap {
        /// <summary>
        /// Pairs a light with the framebuffer its map is cached in.
        /// </summary>
        public Light light;
        public HWFrameBuffer frameBuffer;
    }

}
