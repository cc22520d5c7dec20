/*
 * Draws the near sky: sprites built by the map are turned into textured quads every frame, and
 * nebula lights are fed into a cube light. skySprite holds one sprite's frame, size, colour, atlas
 * tile and fade distance, while NearSkyGfx keeps the sprite list and a light list that stores
 * position and colour in pairs. renderTo shifts everything by an offset, fades sprites by
 * distance, clears the screen to the ambient colour and draws one additive layer without depth.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.math;
using OTK3.mesh;
using System;
using System.Collections.Generic;
using System.Linq;
using Vector3 = OpenTK.Vector3;
using Vector4 = OpenTK.Vector4;
using OTK3.shader;

namespace OTK3._apps.elite
{
    internal class skySprite
    {
        public System3D sys;
        public float size;
        public Vector4 col;
        /// <summary>
        /// Column and row of the sprite's tile in the 4×4 celestial atlas.
        /// </summary>
        public float tu;
        public float tv;
        /// <summary>
        /// Distance at which the sprite has faded to nothing.
        /// </summary>
        public float maxDist;
        /// <summary>
        /// 0 draws a camera-facing star quad; 1 draws a three-plane nebula cloud.
        /// </summary>
        public int type;
        public bool inList;

        public skySprite(int type, System3D sys, float size, float maxDist, Vector4 col, float tu, float tv)
        {
            this.type = type;
            this.sys = sys;
            this.size = size;
            this.col = col;
            this.tu = tu;
            this.tv = tv;
            this.maxDist = maxDist;
        }
    }

    internal class NearSkyGfx
    {
        HWTexture texCelestial = new HWTexture(paths.ress + "elite/celestials.png");
        public Vector3 starDir;
        public Vector4 starcol;
        public List<skySprite> objects = new List<skySprite>();
        HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        public List<Vector4> lights = new List<Vector4>();
        public CubeLight cubelight = new CubeLight();

        public NearSkyGfx()
        {
            gfx.blend = BlendFunc.Add;
            // Additive blending with no depth test or depth write, so sprites brighten each other
            // in any order and never block later layers.
            gfx.depthWrite = gfx.depthTest = false;
            cubelight.exposure = 3;
            cubelight.gamma = 1.5f;
        }

        public void addNewObject(math.GridItem key, skySprite obj)
        {
            objects.Add(obj);
            obj.inList = false; //ordered later
        }

        public void renderStatic(HWRenderer renderer, System3D skySys)
        {
            gfx.shader.setSampler("diffuse", texCelestial);
            renderer.drawLayer(gfx, skySys);
        }

        public void renderTo(HWRenderer renderer, Vector4 eye, Vector4 offset)
        {
            // Quads are rebuilt every frame from objects, since their orientation and fade depend
            // on the current eye and offset.
            gfx.clear();
            for (int x = 0; x < objects.Count; x++)
            {
                skySprite objItem = objects[x];
                drawParticleNew(objItem, eye, offset);
            }

            //lights
            cubelight.clear();
            Vector4 ambient = new Vector4(0.03f, 0.08f, 0.13f, 1f);
            cubelight.addAmbient(ambient);
            renderer.clearScreen(ambient.X, ambient.Y, ambient.Z);
            Vector4 lightCol = new Vector4(1, 1, 1, 0) + ambient * 0;
            // Reads lights as pairs: even entries are positions and odd entries colours, as the
            // map adds them.
            for (int i = 0; i < lights.Count; i += 2)
            {
                float rad = 50;
                Vector3 dir = lights[i].Xyz - offset.Xyz;
                float len = dir.Length;
                // Falloff rad / (len² + rad), squared below: 1 at distance 0, 50/75 ≈ 0.67 at
                // distance 5, which after squaring and × 0.1 gives about 0.044.
                float fader = rad / (len * len + rad);
                Vector4 lightColSrc = lights[i + 1] * fader * fader * 0.1f;
                cubelight.addLight(dir, lightColSrc * lightCol);
            }
            cubelight.mainLightDir.Xyz = starDir.Normalized();
            cubelight.mainLightCol = starcol;

            gfx.shader.setSampler("diffuse", texCelestial);
            renderer.drawLayer(gfx);
        }

        void drawParticleNew(skySprite obj, Vector4 eye, Vector4 offset)
        {
            obj.inList = true;
            Vector4 pos = obj.sys.Pos - offset;
            float tileSize = 0.25f;

            float dist = (pos.Xyz).Length;
            // Linear fade from full at the eye to zero at maxDist and beyond; with maxDist 4.5, a
            // sprite 3 away gets 1/3.
            float fader = Math.Max(0, obj.maxDist - dist) / obj.maxDist;

            //stars
            if (obj.type == 0)
            {
                System3D sys = new System3D(pos, 0, 0, 0);
                // Turns the star quad toward the eye, making it a billboard.
                sys.lookAt2(eye.Xyz - pos.Xyz);
                gfx.drawTexQuad(sys, obj.size, obj.size, obj.col * fader, obj.tu, obj.tv, tileSize, tileSize);
            }

            //nebulae
            if (obj.type == 1)
            {
                System3D sys = obj.sys.clone();
                sys.mat.Row3 -= offset;
                OpenTK.Matrix4 invSys = sys.mat.Inverted();
                Vector3 dir = pos.Xyz - eye.Xyz;
                dir.Normalize();
                // View direction in the sprite's own frame, with W = 0 so the translation is
                // ignored.
                dir = (new Vector4(dir, 0) * invSys).Xyz;
                // Multiplies per component, so each weight is the squared share of the view
                // direction along that axis, times the fade.
                dir *= dir * fader;

                // Three crossed quads, each weighted by one axis component, so the plane facing
                // the viewer most is brightest and edge-on planes fade out.
                gfx.drawTexQuad(sys, obj.size, obj.size, obj.col * dir.Z, obj.tu, obj.tv, tileSize, tileSize);
                sys.steer(0, 90, 0);
                gfx.drawTexQuad(sys, obj.size, obj.size, obj.col * dir.X, obj.tu, obj.tv, tileSize, tileSize);
                sys.steer(90, 0, 0);
                gfx.drawTexQuad(sys, obj.size, obj.size, obj.col * dir.Y, obj.tu, obj.tv, tileSize, tileSize);
            }
        }
    }
}
