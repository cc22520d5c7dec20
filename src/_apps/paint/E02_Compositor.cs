/*
 * Holds the per-layer settings for a compositing paint tool. A Layer keeps blend values, a square
 * alpha mask framebuffer and one LightMap per added Light, all sized by texSize. getModeId turns
 * the mode name into a number, and Light stores a named RGB colour with a visibility flag.
 */
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.layout;
using OTK3.mesh;
using OTK3.move;
using OTK3._main;

namespace OTK3._apps.paint
{
    class Layer
    {
        public string name = "";
        public string mode = "";
        public HWFrameBuffer alphaMap;
        public float temp;
        public float opacity= 1;
        public float darkness = 1;
        public float sketch= 0.5f;
        public float shift;
        public float brightness;
        public bool visible = true;
        public List<LightMap> lightmaps = new List<LightMap>();
        public Vector4 col = new Vector4(0, 0, 0, 1);
        public int texSize;
        public bool useMask;
        /// <summary>
        /// The size is truncated to an int, e.g. 512.7 gives 512 by 512 textures.
        /// </summary>
        public Layer(string name, string mode, float size)
        {
            this.name = name;
            this.mode = mode;
            texSize = (int)size;
            alphaMap = new HWFrameBuffer(new HWTexture(texSize, texSize));
        }
        /// <summary>
        /// Each light gets its own framebuffer, the same size as the alpha mask.
        /// </summary>
        public void addLightmap(Light light)
        {
            LightMap lmap = new LightMap();
            lmap.light = light;
            HWTexture tex = new HWTexture(texSize, texSize);
            lmap.frameBuffer = new HWFrameBuffer(tex);
            lightmaps.Add(lmap);
        }
        /// <summary>
        /// Maps normal, screen, multiply, add and map to 0 to 4; any other name gives -1.
        /// </summary>
        public int getModeId()
        {
            int m = -1;
            if (mode == "normal") m = 0;
            if (mode == "screen") m = 1;
            if (mode == "multiply") m = 2;
            if (mode == "add") m = 3;
            if (mode == "map") m = 4;
            return m;
        }
    }
    class Light
    {
        public string name;
        public bool visible = true;
        public Vector4 color;
        public Light(string name, float r, float g, float b)
        {
            this.name = name;
            this.color = new Vector4(r, g, b, 1);
        }
    }
}
