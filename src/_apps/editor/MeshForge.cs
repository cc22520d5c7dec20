/*
 * Paints foliage onto signed-distance surfaces and holds the editable SDF scene. BrushData turns a
 * stroke of cursor positions into PointSample quads. draw interpolates stamps between the last and
 * current position, doStamp places a randomly tilted quad only where the hovered SDFMesh surface
 * is within 0.1, and erase removes samples near the cursor. Both mark the sample list dirty, and
 * renderTo rebuilds the shared gfxQuads layer from that list, but only while it is dirty, before
 * drawing it. EditScene keeps a root union of SDFs, picks against it with a ray and draws its
 * boxes and nested unions.
 */
using OpenTK;
using OTK3.basic;
using OTK3.math;
using OTK3.mesh;
using OTK3.sdf;
using OTK3.shader;
using System;
using System.Collections.Generic;

namespace OTK3._apps.editor {


    //
    // mesh editing engine
    //


    class PointSample {

        /// <summary>
        /// One foliage quad: sys gives its position and orientation, size its width and height, uv
        /// the texture rectangle (the whole texture by default), and bentNormal the normal handed
        /// to drawTexQuad, which doStamp bends between the surface normal and the quad's facing.
        /// </summary>
        public System3D sys;
        public Vector2 size;
        public Vector3 bentNormal;
        public Vector4 color;
        public Vector3 offset;
        public Vector4 uv = new Vector4(0, 0, 1, 1);

        public PointSample(System3D sys, Vector2 size, Vector4 color, Vector4 uv, Vector3 bentNormal) {
            this.sys = sys;
            this.size = size;
            this.color = color;
            this.uv = uv;
            this.bentNormal = bentNormal;
        }

        public void drawTo(HWLayer target) {
            target.drawTexQuad(sys, size.X, size.Y, color, uv, bentNormal);
        }

        /// <summary>
        /// Distance from the quad's origin to pos, ignoring orientation and size; getNearest
        /// compares it strictly against a radius.
        /// </summary>
        public float testDist(Vector3 pos) {
            return Vector3.Distance(sys.Pos.Xyz, pos);
        }

        public void flatten() {

        }

    }

    /// <summary>
    /// Brush settings, the painted samples and the layer they render into. size is both the quad
    /// edge and the erase radius, and with spacing it sets the stroke step: 0.5 × 0.4 = 0.2 between
    /// stamps.
    /// </summary>
    class BrushData {

        public bool usePlane = false;

        public HWLayer gfxQuads = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        public CubeLight cubeLight = new CubeLight();

        public float size = 0.4f;
        public float spacing = 0.5f;
        public float lifting = 0.01f;
        public float roughness = 0.3f;
        public float bending = 0.3f;
        public Vector4 color = new Vector4(1, 1, 1, 1);

        /// <summary>
        /// Set by doStamp and erase; renderTo rebuilds gfxQuads from samples only while this is
        /// true.
        /// </summary>
        bool samplesDirty = true;
        public List<PointSample> samples = new List<PointSample>();

        HWTexture foliage;

        Noise rnd = new Noise(123);
        /// <summary>
        /// End of the current stroke. W works as a flag: 0 means no stroke is in progress, so the
        /// next press stamps once at the cursor instead of interpolating.
        /// </summary>
        Vector4 lastStamp = new Vector4(0, 0, 0, 0);

        HWTexture ftex = new HWTexture(8, 8, new Vector4(0, 1, 1, 1));

        public BrushData() {
            string foliageFile = "foliage05w.png";
            foliage = new HWTexture(paths.ress + "trees/" + foliageFile, 4, false);
            ftex.devtex();
            // Every sample quad in gfxQuads is textured with the foliage image.
            gfxQuads.setSampler("diffuse", foliage);
        }

        public void clear() {
            gfxQuads.clear();
            samples.Clear();
        }

        /// <summary>
        /// Linear scan over all samples that returns a new list, so callers may change samples
        /// while walking the result, as erase does.
        /// </summary>
        public List<PointSample> getNearest(Vector4 overPos, float rad) {
            List<PointSample> near = new List<PointSample>();
            foreach (PointSample sample in samples) {
                if (sample.testDist(overPos.Xyz) < rad) {
                    near.Add(sample);
                }
            }
            return near;
        }


        /// <summary>
        /// Dispatches by tool name; any other name does nothing.
        /// </summary>
        public void action(string tool, SDFMesh overObj, Vector4 overPos, bool lDown) {
            if (tool == "draw") draw(overObj, overPos, lDown);
            if (tool == "erase") erase(overPos, lDown);
        }

        public void draw(SDFMesh overObj, Vector4 overPos, bool lDown) {
            List<PointSample> near = getNearest(overPos, 0.5f);
            if (lDown) {
                // While the button is held, stamps fill the gap from lastStamp to overPos every
                // spacing × size. Example: size 0.4, spacing 0.5 and a 1.0 move give segments = 5,
                // with stamps at 0.2, 0.4, 0.6 and 0.8 of the way; the next frame continues from
                // the last of them. A move shorter than 0.2 stamps nothing and keeps lastStamp.
                float dist = Vector3.Distance(lastStamp.Xyz, overPos.Xyz);
                if (lastStamp.W != 0) {
                    float segments = dist / (spacing * size);
                    Vector4 nextPos = lastStamp;
                    Vector4 lastPos = lastStamp;
                    for (float t = 1; t < segments; t += 1) {
                        float tv = t / segments;
                        nextPos = lastPos * (1 - tv) + overPos * tv;
                        nextPos = doStamp(overObj, nextPos);
                    }
                    lastStamp = nextPos;
                }
                else {
                    // First stamp of a stroke. Its W comes from overPos, so the stroke only
                    // continues on later frames when overPos.W is nonzero.
                    lastStamp = doStamp(overObj, overPos);
                }
            }
            else {
                // Releasing clears the flag, so the next press starts a fresh stroke instead of
                // connecting to the old one.
                lastStamp.W = 0;
            }

        }

        /// <summary>
        /// Removes every sample within size of the cursor while the button is held. The separate
        /// list from getNearest avoids changing samples inside its own foreach, which List rejects
        /// with an exception.
        /// </summary>
        public void erase(Vector4 overPos, bool lDown) {
            if (lDown) {
                List<PointSample> near = getNearest(overPos, size);
                foreach (var s in near) {
                    samples.Remove(s);
                }
                samplesDirty = true;
            }
        }


        /// <summary>
        /// Stamps only when the surface is close (SDF distance under 0.1); otherwise pos comes back
        /// unchanged and still serves as the stroke anchor. The returned point is pos moved against
        /// the gradient by size × 0.3 × roughness + lifting, which is 0.4 × 0.3 × 0.3 + 0.01 =
        /// 0.046 with the defaults, and it keeps pos.W.
        /// </summary>
        public Vector4 doStamp(SDFMesh obj, Vector4 pos) {

            Vector4 next = pos;

            if (obj != null && obj.sdf.distance(pos) < 0.1f) {
                Vector4 coord = new Vector4(0, 0, 1, 1);

                // gradient (normal) and stuff
                Vector3 normal = obj.sdf.getGradient(pos);
                float distAdd = size * 0.3f * roughness + lifting;
                next.Xyz = pos.Xyz - normal * distAdd;
                // A random offset mapped through × 2 − 1 and scaled by roughness tilts the quad's
                // facing away from the normal; with roughness 0 the quad faces straight along the
                // normal.
                Vector3 rndNorm = rnd.nextVector3() * 2 - new Vector3(1, 1, 1);
                Vector3 view = normal;
                view = view + rndNorm * roughness;
                view.Normalize();

                // make sample
                System3D sys = new System3D(next);
                sys.lookAt2(view);
                rndNorm.Z *= 18f;
                sys.steer(0, 0, rnd.NextFloat() * 360);
                // The bent normal blends normal and view by bending (at 0.3, that is 70 % normal
                // and 30 % view) and is negated before being stored.
                samples.Add(new PointSample(sys, new Vector2(size, size), color, coord, - (normal * (1f - bending) + view * bending)));
                samplesDirty = true;
               
            }
            return next;

        }

        /// <summary>
        /// Rebuilds the whole layer from samples, so an erase costs one full redraw instead of
        /// removing single quads.
        /// </summary>
        void redrawSamples() {
            gfxQuads.clear();
            foreach (var sample in samples) {
                gfxQuads.drawTexQuad(sample.sys, sample.size.X, sample.size.Y, sample.color, sample.uv, sample.bentNormal);
            }
            samplesDirty = false;
            Console.WriteLine(samples.Count);
        }

        /// <summary>
        /// Call once per frame. The redraw happens lazily here, so many stamps in one frame cost a
        /// single rebuild.
        /// </summary>
        public void renderTo(OTK3._main.HWRenderer renderer) {
            if (samplesDirty) redrawSamples();
            gfxQuads.renderTo(renderer);
        }
    }



    //
    // editing state
    //
    class EditScene {
        /// <summary>
        /// Root of the pickable scene; testScene only looks at its direct members.
        /// </summary>
        public sdfUnion scene = new sdfUnion();
        /// <summary>
        /// boxes and unions map an SDF to its concrete type, so drawSdf can reach radii or members
        /// after switching on geometry. An SDF missing from its map is skipped when drawing. The
        /// constructor registers scene and selection as their own keys.
        /// </summary>
        public Dictionary<SDF, sdfBox> boxes = new Dictionary<SDF, sdfBox>();
        public Dictionary<SDF, sdfUnion> unions = new Dictionary<SDF, sdfUnion>();
        public sdfUnion selection = new sdfUnion();

        public EditScene() {
            unions.Add(scene, scene);
            unions.Add(selection, selection);
            new sdfBox(new System3D(0, 0.5f, 0), new Vector3(0.5f, 0.5f, 0.5f));
            new sdfBox(new System3D(5, 3.5f, 0, 10, 60, 30), new Vector3(0.5f, 0.5f, 0.5f));
        }

        /// <summary>
        /// Returns the member of scene the ray hits first, or null when pick reports -1. hitT is
        /// multiplied by 200, the same value passed to pick as its second argument.
        /// </summary>
        public SDF testScene(Ray3D ray, out float hitT) {
            var result = scene.pick(ray, 200, 0, out hitT);
            hitT = hitT * 200;
            if (result != -1) {
                return scene.members[result];
            }
            return null;
        }

        public void drawScene(HWLayer target, Vector4 col) {
            drawSdf(target, col, scene);
        }

        /// <summary>
        /// Recurses through unions and draws each box at full size, so radii of 0.5 give a 1 × 1 ×
        /// 1 box. Geometries other than box and union draw nothing.
        /// </summary>
        public void drawSdf(HWLayer target, Vector4 col, SDF sdf) {
            if (sdf == null) return;
            switch (sdf.geometry) {
                case "box":
                    if (boxes.TryGetValue(sdf, out sdfBox box)) {
                        target.drawBox(box.sys, box.radii.X * 2, box.radii.Y * 2, box.radii.Z * 2, col);
                    }
                    break;
                case "union":
                    if (unions.TryGetValue(sdf, out sdfUnion union)) {
                        foreach (SDF mem in union.members) {
                            drawSdf(target, col, mem);
                        }
                    }
                    break;
            }
        }

    }
}
