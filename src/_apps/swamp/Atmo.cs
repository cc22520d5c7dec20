/*
 * Renders the swamp backdrop: a sky box, a cloud quad, a moon quad and a scrolling ground plane,
 * each in its own HWLayer, plus a water surface drawn by a separate call. The constructor builds
 * the fixed cloud and moon geometry once and assigns shaders. Each frame, renderTo eases biomeAtmo
 * toward the passed color, derives fog and sky values from it, and rewrites uniforms on the shared
 * item shader between draws, so the order of setVector and drawLayer calls decides which values
 * each layer receives. Both render methods scroll their plane's texture with the same
 * camera-and-time formula through drawFlatQuad.
 */
using OpenTK;
using OTK3.basic;
using OTK3.move;

namespace OTK3._apps.swamp {
    internal class Atmo {
        private static readonly string path = paths.ress + "assets/";

        /// <summary>
        /// Smoothed atmosphere color. It starts as the zero vector, and each renderTo call moves it
        /// 1% toward the requested color. Its W component becomes the sky fog density.
        /// </summary>
        public Vector4 biomeAtmo;

        private HWLayer gfxGround = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        private HWLayer gfxWater = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        private HWLayer gfxSky = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        private HWLayer gfxClouds = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        private HWLayer gfxMoon = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        /// <summary>
        /// Shared by the ground and sky layers. Uniforms set on it in renderTo carry over to
        /// whichever of those layers is drawn next.
        /// </summary>
        public OTK3._main.HWShader shader = gfx.SwampShader.getItemShader();

        public HWTexture texNoise = new HWTexture(path + "noise.png");
        public HWTexture texWater = new HWTexture(path + "water.png");
        public HWTexture texMoon = new HWTexture(path + "moon.png");
        public HWTexture texSky = new HWTexture(path + "sky.png");
        public HWTexture texClouds = new HWTexture(path + "clouds.png");

        public Vector4 skyCol = new Vector4(1.3f, 0.3f, 0.3f, 1.0f);
        public float gamma = 0.8f;

        public Atmo() {
            skyCol = new Vector4(0.13671875f, 0.1171875f, 0.14453125f, 1.0f);
            // Only RGB is scaled. For example, red 0.13671875 becomes about 0.342, and W stays 1.
            skyCol.Xyz *= 2.5f;

            // With depth writes off and additive blending, the cloud quad brightens what lies
            // behind it and does not hide later geometry.
            gfxClouds.depthWrite = false;
            gfxClouds.blend = BlendFunc.Add;
            gfxClouds.drawTexQuad(100, 100, new Vector4(skyCol.Xyz * 1.3f, 1));

            gfxMoon.color(3, 1);
            gfxMoon.drawTexQuad(50, 50, new Vector4(0.5f, 0.5f, 0.5f, 1));
            gfxMoon.blend = BlendFunc.Alpha;

            gfxGround.shader = shader;
            gfxWater.shader = gfx.SwampShader.getWaterShader();
            gfxSky.shader = shader;
       }

        /// <summary>
        /// Clones sys so that steer turns only the copy, never the caller's system. The quad is
        /// drawn at twice w and h, with a texture step of 1/tileNum. For example, tileNum 8 gives
        /// 0.125, and 1 gives one repeat across the quad.
        /// </summary>
        private void drawFlatQuad(HWLayer gfx, System3D sys, float w, float h, float tx, float ty, float tileNum = 8)
        {
            float f = 1.0f / tileNum;
            System3D sysSky = sys.clone();
            sysSky.steer(90f, 0f, 0f);
            gfx.drawTexQuad(sysSky, w * 2, h * 2, new Vector4(1f, 1f, 1f, 1f), tx, ty, f, f);
        }

        /// <summary>
        /// Draw the world senery onto HWRenderer
        /// </summary>
        /// <param name="cam">Game or world span camera</param>
        /// <param name="renderer">Renderer</param>
        /// <param name="atmo">Atmosphere color</param>
        /// <param name="time">Time elapsed</param>
        public void renderTo(System3D cam, OTK3._main.HWRenderer renderer, Vector4 atmo, float time) {
            float fogDensity = 0.075f;      //fog at ground
            float skyFogDensity = 2f;       //fog at max height
            float skyRise = 1.5f;           //how fast is the 2nd fog increasing
            // Scaled to (0, 100, 500). W is then replaced by gamma, so one vector carries both
            // values to the shader.
            Vector4 sunDir = new Vector4(0, 200, 1000, 0) * 0.5f;
            sunDir.W = this.gamma;
            Vector3 skyCol = this.skyCol.Xyz;
            {
                // Closes 1% of the remaining gap per call. Going from 0 toward 1, it reaches 0.01,
                // then 0.0199. The easing speed therefore depends on how often renderTo runs.
                float time_level = 0.01f;
                biomeAtmo           //smooth level to biome color
                    = biomeAtmo * (1 - time_level)
                    + time_level * atmo;
            }
            Vector4 bgCol = biomeAtmo;
            // Gamma darkens RGB only. W is kept for the fog density below.
            bgCol.Xyz *= this.gamma;

            Vector3 fogColor = bgCol.Xyz * 0.99f;
            float spaceFogDensity = bgCol.W * skyRise;
            Vector4 gndFogCol = new Vector4(bgCol.Xyz * 1.0f, skyFogDensity);
            // Tints the ground fog warmer: red and green are raised, and blue is cut to 80%.
            gndFogCol.X *= 1.15f; gndFogCol.Y *= 1.1f; gndFogCol.Z *= 0.8f;

            // Below the surface the fog turns green and thins with depth. At Y = -0.5, fac = 0.4,
            // and color = (0.084, 0.28, 0.168).
            if (cam.Pos.Y < 0) {
                float fac = 1.0f - (-cam.Pos.Y / 1) - 0.1f;
                Vector3 color = new Vector3(0.3f, 1.0f, 0.6f) * 0.7f * fac;
                fogColor *= color;
                spaceFogDensity *= (fac);
                gndFogCol.Xyz *= color;
                gndFogCol.W *= 2;
            }

            shader.setVector("rise", new Vector4(0));
            shader.setVector("fogColor", new Vector4(fogColor, fogDensity));        //fog color
            shader.setVector("skyColor", new Vector4(skyCol, skyRise));              //sky falloff top
            shader.setVector("gndFogColor", gndFogCol);                              //fog falloff
            shader.setVector("eye", cam.Pos);                                        //eye pos
            shader.setVector("sunDir", sunDir);                                      //sun direction

            // The box is rebuilt every frame centred on the camera, so the sky never comes closer.
            // With depth writes off, it never occludes later layers.
            gfxSky.depthWrite = false;
            gfxSky.shader = shader;
            gfxSky.clear();
            gfxSky.drawBox(new System3D(cam.Pos), 2000, 2000, 2000, new Vector4(1, 1, 1, 1), 0, 0, 0, -1);

            shader.setVector("fogColor", new Vector4(fogColor, fogDensity));        //fog color
            // Replaces the skyColor set above before the sky layer is drawn, giving the sky a dark
            // blue tint with spaceFogDensity.
            shader.setVector("skyColor", new Vector4(0.0f, 0.02f, 0.05f, spaceFogDensity));           //sky
            shader.setSampler("diffuse", texSky);
            renderer.drawLayer(gfxSky);

            //clouds layer
            {
                gfxClouds.shader.setSampler("diffuse", texClouds);

                //...draw
                Vector4 pos = cam.Pos + new Vector4(0, 0.4f, 0, 0);
                // The cloud quad follows the camera, 0.4 units above it.
                renderer.drawLayer(gfxClouds, new System3D(pos, 90, 0, 0));
            }

            //draw moon orbit
            {
                // For sunDir (0, 100, 500), the angle is about 11.3 degrees. The moon sits at the
                // camera plus sunDir, turned by the negative of that angle.
                float sunAngle = (float)(System.Math.Atan2(sunDir.Y, sunDir.Z) / System.Math.PI * 180.0);
                gfxMoon.blend = BlendFunc.Add;
                gfxMoon.shader.setSampler("diffuse", texMoon);
                renderer.drawLayer(gfxMoon, new System3D(cam.Pos + sunDir, -sunAngle, 0, 0));
            }

            // While grid stays false, the ground keeps the normal fog density of 0.075.
            bool grid = false;
            shader.setVector("fogColor", new Vector4(fogColor, grid ? 0f : fogDensity));        //fog color
            shader.setVector("skyColor", new Vector4(0, 0, 0, spaceFogDensity));           //sky

            //water layer
            {
                Vector4 posW = cam.Pos;
                // The ground plane lies 0.5 below the water surface, which renderWater places at Y
                // = 0.
                posW.Y = -0.5f;
                gfxGround.clear();

                //...draw
                {
                    float speed = 0.1f;
                    float amplitude = 0.03f;
                    // The texture shifts one repeat per 600 units of camera travel, plus a slow
                    // wobble. With camera X = 300 and time 0, sx = 0.5. With Z = 0, sy = 0 +
                    // cos(0) * 0.03 = 0.03.
                    float sx = cam.Pos.X / 600 + ((float)System.Math.Sin((double)(time * speed)) * amplitude);
                    float sy = cam.Pos.Z / 600 + ((float)System.Math.Cos((double)(time * speed * 0.3f)) * amplitude);
                    drawFlatQuad(gfxGround, new System3D(posW), 600, 600, sx, -sy, 1);
                    shader.setSampler("diffuse", texWater);
                    // Repeat mode lets offsets beyond 1 wrap instead of clamping.
                    texWater.repeat = true;
                    renderer.drawLayer(gfxGround);
                }
            }
        }

        /// <summary>
        /// Draw the water surface onto HWRenderer
        /// </summary>
        /// <param name="cam">Game or world span camera</param>
        /// <param name="renderer">Renderer</param>
        /// <param name="atmo">Atmosphere color</param>
        /// <param name="time">Time elapsed</param>
        public void renderWater(System3D cam, OTK3._main.HWRenderer renderer, Vector4 atmo, float time) {   
            //water layer
            {
                Vector4 posW = cam.Pos;
                posW.Y = 0f;
                gfxWater.clear();
                // Additive blending over black adds the water shader's output onto what is already
                // drawn.
                gfxWater.color(0, 0, 0, 1);
                gfxWater.blend = BlendFunc.Add;
                // Time travels in the X component of the uniform.
                gfxWater.shader.setVector("time", new Vector4(time, 0, 0, 0));
                gfxWater.shader.setVector("eye", cam.Pos);

                //...draw
                {
                    float speed = 0.1f;
                    float amplitude = 0.03f;
                    float sx = cam.Pos.X / 600 + ((float)System.Math.Sin((double)(time * speed)) * amplitude);
                    float sy = cam.Pos.Z / 600 + ((float)System.Math.Cos((double)(time * speed * 0.3f)) * amplitude);
                    drawFlatQuad(gfxWater, new System3D(posW), 600, 600, sx, -sy, 1);
                    renderer.drawLayer(gfxWater);
                }
            }
        }
    }
}
