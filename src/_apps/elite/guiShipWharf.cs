/*
 * Test bench for procedurally shaped ship hulls: it builds a random mesh, lights it with a
 * cube-light shader and shows it on a canvas with a side panel. The panel's sliders change the
 * light's gamma and exposure and the zoom, and the "generate" button rebuilds the mesh with new
 * random shapes. The camera orbits the origin at a fixed distance that only zoom changes, and
 * render draws the mesh and two axis lines under the model transform mdl.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.shader;
using System;
using Vector3 = OpenTK.Vector3;
using Vector4 = OpenTK.Vector4;

namespace OTK3._apps.elite
{
    internal class guiShipWharf : GuiSubSystem
    {
        View3D view = new View3D(90, 0.01f, 10000f);
        move.Steer steer = new move.Steer();
        public global::OTK3.basic.System3D cam = new global::OTK3.basic.System3D(0, 0, 1f * -50);
        global::OTK3.basic.System3D mdl = new global::OTK3.basic.System3D(0, 0, 0, 0, 90, 0);

        HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        public CubeLight lightDome = new CubeLight();

        //scene
        ShipType ship = new ShipType();
        /// <summary>
        /// Holds the latest generated shape; generate replaces it and redraws gfxFaces from it.
        /// </summary>
        mesh.TriMesh mesh = new mesh.TriMesh();
        float zoom = 0;
        bool moveCam;

        public guiShipWharf()
        {
            //scene
            ship.createHull(123, 10, 5);

            gfxFaces.clear();
            gfxFaces.color(1, 1, 1, 1);
            gfxFaces.shader = ExampleShaders.getCubelightShader();
            generate();
            gfxFaces.cullFace = -1;

            gfxLines.blend = BlendFunc.Alpha;
            gfxLines.color(1, 1, 1, 1);
            // Axis guides along Z (±50) and Y (±20), drawn under the same mdl transform as the
            // mesh, so they turn with it.
            gfxLines.drawLine(v4(0, 0, -50, 1), v4(0, 0, 50, 1));
            gfxLines.drawLine(v4(0, -20, 0, 1), v4(0, 20, 0, 1));
        }

        private void generate()
        {
            mesh = new mesh.TriMesh();
            System3D origin = new System3D(0, 0, 0);
            // A new unseeded Random on each call, so every generate gives a different hull.
            Random rnd = new Random();
            global::OTK3.mesh.TriMesh msh = global::OTK3.mesh.TriMesh.createBox(origin, 10, 10, 10);
            float dis = 5;
            float dish = dis * 0.5f;
            // Each taper shifts the box ends sideways by up to ±2.5 per axis (dis 5 centred by
            // dish 2.5), bending a 10-unit cube into a skewed block.
            msh.taperZ(-5, 5, 0, new Vector3((float)rnd.NextDouble() * dis - dish, (float)rnd.NextDouble() * dis - dish, 0), new Vector3((float)rnd.NextDouble() * dis - dish, (float)rnd.NextDouble() * dis - dish, 0));
            msh.taperY(-5, 5, 0, new Vector3((float)rnd.NextDouble() * dis - dish, 0, (float)rnd.NextDouble() * dis - dish), new Vector3((float)rnd.NextDouble() * dis - dish, 0, (float)rnd.NextDouble() * dis - dish));
            mesh.addMesh(new System3D(0, 0, 0), msh);
            // The same tapered block is placed twice, 20 units apart along Z.
            mesh.addMesh(new System3D(0, 0, 20), msh);

            // The face layer is cleared first, so the mesh is drawn again from scratch rather than
            // added on top of the previous shape.
            gfxFaces.clear();
            gfxFaces.color(0.5f, 1f);
            gfxFaces.drawMesh(mesh, new System3D(0, 0, 0), false);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            this.viewport = viewport;
            layout.clear(viewport);
            layout.divideH("", "canvas:canvas....|tools:frame.", 40, 0, 0);
            layout.divideV("tools", "info:label-----|zoom:hSlider-|gamma:hSlider-|exposure:hSlider-|generate:button-|.", 10, 0, 0);
            layout.processSurface(input, handle);
        }

        private void handle(Hotspot spot)
        {
            if (spot.name == "gamma")
                lightDome.gamma = spot.hSlider(lightDome.gamma, 0.3f, 3, "gamma " + lightDome.gamma.ToString());
            if (spot.name == "exposure")
                lightDome.exposure = spot.hSlider(lightDome.exposure, 0, 3, "exposure " + lightDome.exposure.ToString());

            if (spot.name == "zoom")
            {
                zoom = spot.hSlider(zoom, -1, 1);
                // When the slider is released, zoom decays to 90% per frame, so the camera glides
                // to a stop slowly.
                if (!spot.down) zoom *= 0.9f;
            }

            if (spot.name == "generate" && spot.click)
            {
                generate();
            }

            if (spot.name == "canvas")
            {
                cam.move(0, 0, zoom);
                moveCam = true;
                if (spot.down)
                {
                    steer.update(spot.input, move.InputType.DOLLY);
                }
                if (!moveCam)
                {
                    mdl.rotateAxis(Vector3.UnitX, steer.rotations.X * 0.1f);
                    mdl.rotateAxis(Vector3.UnitY, steer.rotations.Y * 0.1f);
                }
                else
                {
                    // Measures the orbit distance before steering, so rotation keeps the camera at
                    // the same radius.
                    float len = cam.Pos.Xyz.Length;
                    cam.steer(steer.rotations);
                    Vector3 dir = cam.mat.Row2.Xyz;
                    // Puts the camera back on the view axis at that distance, so it always looks
                    // at the origin.
                    cam.mat.Row3 = new Vector4(dir * -len, 1);
                }
                steer.dim(0.5f, 0.5f);
                // Uses the viewport stored in mainloop, so the view fills the whole window rather
                // than just the canvas area.
                view.resize(viewport, cam);
            }

            if (spot.name == "info")
            {
                spot.caption = "\n[h1b]wharf\n[h2](dev experimental)";
            }
        }

        public override void render(HWRenderer renderer)
        {
            renderer.setViewport(view);

            // Light settings go into the shader just before drawing, so slider changes show up in
            // the same frame.
            lightDome.writeToShader(gfxFaces.shader);
            renderer.drawLayer(gfxFaces, mdl);
            renderer.drawLayer(gfxLines, mdl);
        }
    }
}
