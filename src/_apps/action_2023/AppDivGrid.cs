/*
 * Fills a NewPhysEnvironment with thousands of randomly placed static boxes and a ground plane,
 * draws the static contents of its multi-level hash once, then adds 150 dynamic boxes that are
 * moved and redrawn every frame. The constructor draws the hash before any dynamic item is added,
 * so gfxFaces holds only static geometry and is never rebuilt afterwards. Each frame mainloop
 * updates the fly camera, steers every dynamic box and calls findCollisions. A mouse click casts a
 * screen ray through the hash and picks an object, and holding Space shows debug circles and the
 * result of a grid cast. render draws the layers in a fixed order, with gfxDebug last.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;
using OTK3.math;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using System;

namespace OTK3._apps.action_2023
{
    class AppDivGrid : App
    {
        /// <summary>
        /// gfxGrid and gfxFaces are filled once in drawContents, gfxObjects is cleared and refilled
        /// with the dynamic boxes every frame, and gfxDebug holds per-frame debug output.
        /// </summary>
        HWLayer gfxGrid = new HWLayer(FillMode.Lines);
        HWLayer gfxDebug = new HWLayer(FillMode.Lines);
        HWLayer gfxFaces = new HWLayer(FillMode.Faces);
        HWLayer gfxObjects = new HWLayer(FillMode.Faces);
        HWLayer gfxMesh = new HWLayer(FillMode.Faces);
        View3D view = new View3D(90, 0.1f, 10000);
        FlyCam cam = new FlyCam(0, 5, -20);
        /// <summary>
        /// playpos follows the camera projected to Y = 0 each frame; raypos is not changed here, so
        /// the per-frame grid cast runs from the player's ground position to the origin.
        /// </summary>
        Vector3 playpos = new Vector3(2, 0, 4);
        Vector3 raypos = new Vector3(0, 0, 0);
        NewPhysEnvironment world = new NewPhysEnvironment();



        public AppDivGrid() : base()
        {
 
            gfxMesh.drawBox(new System3D(0, 0, 0), 2, 2, 2, new Vector4(1f, 0, 0, 1));

            gfxFaces.shader = shader.ExampleShaders.getCubelightShader();

            // One 8x8 white texture is shared as the "diffuse" sampler by both face layers, which
            // also share one shader.
            var oneColorTex = new HWTexture(8, 8, new Vector4(1,1,1,1));
            gfxFaces.setSampler("diffuse", oneColorTex); //set a material


            // The same preset light is written into gfxFaces and gfxObjects, so static and dynamic
            // boxes are lit alike.
            CubeLight light = new CubeLight();
            light.presetSunnyDay();
            light.writeToLayer(gfxFaces);


            //static objects into gridhash
            gfxObjects.shader = gfxFaces.shader;
            gfxObjects.setSampler("diffuse", oneColorTex); 
            light.writeToLayer(gfxObjects);


            int num = 4000 ;
            float universeSize = 1500;
            Noise rnd = new Noise(123);
            for (int i = 0; i<num; i++)
            {
                // The box radii are used as half extents; with factors of 0.5 on an axis this
                // gives 0.5*0.5*0.5*40 + 0.5 = 5.5.
                var pos = rnd.nextVector3(true) * universeSize;
                var box = rnd.nextVector3() * rnd.nextVector3() * rnd.nextVector3() * 40 + new Vector3(1, 1, 1) * 0.5f;
                var rAng = rnd.NextFloat();
                var ang = rnd.nextVector3() * 360;
                // Only the Y angle survives, so each box is turned about the vertical axis only.
                ang.X = ang.Z = 0;

                // Setting the centre height to the half height box.Y makes each box rest on the Y
                // = 0 plane.
                pos.Y = box.Y;

                var sys = new System3D(pos, ang);
                var sdf = new sdfPrimitive(sdfType.BOX, sys, box, 0);
                sdf.color *= 0.6f;
                world.addItem(sdf);
            }

            // A second batch, twice as many, of smaller boxes with half extents nextVector3*2 +
            // 0.5 per axis, turned about Y only.
            for (int i = 0; i < num*2; i++)
            {
                var pos = rnd.nextVector3(true) * universeSize;
                var box = rnd.nextVector3() * 2 + new Vector3(1, 1, 1) * 0.5f;
                var ang = rnd.NextFloat() * 360;
                pos.Y = box.Y;

                var sys = new System3D(pos, new Vector3(0, ang, 0));
                var sdf = new sdfPrimitive(sdfType.BOX, sys, box, 0);
                sdf.color *= 0.7f;
                world.addItem(sdf);
            }

            var groundSdf = new sdfPrimitive(sdfType.PLANE, new System3D(0, 0, 0), new Vector3(1000, 1, 1000), 0);
            groundSdf.key = "ground";
            world.addItem(groundSdf);   //not boundless



            // Drawn here, before the dynamic loop below adds anything, so only static items reach
            // gfxFaces.
            drawContents(world.myHash);




            /// DYNAMIC ///
            for (int i = 0; i < 150; i++)
            {
                // Dynamic boxes start within a fifth of the static spread and 100 units above
                // their resting height.
                var pos = rnd.nextVector3(true) * universeSize * 0.2f;
                var box = new Vector3(1, 1, 1);
                bool large = rnd.NextFloat() < 0.1f;
                if (large)
                {
                    // Large boxes get half extent 6 instead of 1 and the green-tinted colour
                    // chosen below.
                    box *= 6;
                }
                var ang = rnd.NextFloat() * 360;
                pos.Y = box.Y + 100;

                var sys = new System3D(pos, new Vector3(0, ang, 0));
                var sdf = new sdfPrimitive(sdfType.BOX, sys, box, 0);
                sdf.color = large ? new Vector3(0.5f, 0.7f, 0.0f) : new Vector3(0.7f, 0.5f, 0.0f);
                sdf.key = "entity";
                // Shrinks the stored bounding sphere radius of each dynamic box to 70% of the
                // value the primitive was built with.
                sdf.bSphereRad *= 0.7f;
                world.addItem(sdf);

                // Only items in world.dynamics are steered and redrawn by mainloop and get debug
                // circles in drawScene2.
                world.dynamics.Add(sdf, new DynComponent(true));
            }


        }

        /// <summary>
        /// Clears the grid and face layers and redraws the contents of every grid level of the
        /// hash.
        /// </summary>
        private void drawContents(MultiHashGrid myHash)
        {
            gfxGrid.clear();
            gfxFaces.clear();
            foreach(var grid in myHash.grids) 
            {
                drawGridContent(grid);
            }
        }

        private void drawGridContent(SpatialHashGrid grid)
        {
            float u = grid.gridSize;

            float mySize = (float)Math.Floor(1500 / u) * u;
            float i = -mySize;
            while (i <= mySize)
            {
                gfxGrid.color(grid.debugColor * 0.2f);
                i += u;
            }


            foreach (var keyVal in grid.grid)
            {
                // Grid keys are strings of the form "x|y|z"; each value is drawn into gfxFaces at
                // full colour.
                var parts = keyVal.Key.Split('|');

                //in cell-size grid units (can be scaled to world units later)
                float x1 = float.Parse(parts[0]) * u;
                float y1 = float.Parse(parts[1]);
                float z1 = float.Parse(parts[2]) * u;
                Rect r = new Rect(x1, z1, u, u);
                r.inflate(-0.2f, -0.2f);

                gfxGrid.color(grid.debugColor * 0.5f);
                gfxFaces.tint(0, 0, 0);
                drawSdf(gfxFaces, keyVal.Value, 1);
            }
        }


        /// <summary>
        /// Draws circles with radius gridSize*maxRad of the first grid level around the player,
        /// raypos and each dynamic box, so the hash needs at least one grid; for example gridSize
        /// 10 and maxRad 2 give radius 20.
        /// </summary>
        private void drawScene2()
        {
            gfxDebug.tint(0.3f, 0, 0);
            gfxDebug.tint(0, 0.5f, 0);
            gfxDebug.color(0.3f);
            float mySize = world.myHash.grids[0].gridSize * world.myHash.grids[0].maxRad;
            gfxDebug.drawCircleXZ(playpos.X, playpos.Z, mySize);
            gfxDebug.drawCircleXZ(raypos.X, raypos.Z, mySize);
            var pp2 = (raypos - playpos);
            var pp3 = new Vector3(pp2.Z, 0, -pp2.X).Normalized() * mySize;
            gfxDebug.drawLine(playpos, raypos);
            foreach (var sdf in world.dynamics.Keys)
            {
                Vector3 pos = sdf.sys.Pos.Xyz;
      
                gfxDebug.color(sdf.color);
                gfxDebug.drawCircleXZ(pos.X, pos.Z, mySize); 

            }
        }

        /// <summary>
        /// Recurses through UNION nodes and draws every other sdf as a box twice its radii,
        /// coloured sdf.color*hue. The ground plane therefore shows as a 2000x2x2000 box. A UNION
        /// node is cast to sdfPrimitiveGroup, so it must be one.
        /// </summary>
        private void drawSdf(HWLayer target, sdfPrimitive sdf, float hue)
        {
            if (sdf.type == sdfType.UNION) {
                foreach(var mem in ((sdfPrimitiveGroup)sdf).members)
                {
                    drawSdf(target, mem, hue);
                }
            } else {
                target.color(sdf.color * hue);
                target.drawBox(sdf.sys, sdf.radii.X * 2, sdf.radii.Y * 2, sdf.radii.Z * 2, target.col);
            }
        }

        private void drawGridRect(float gridSize, string key, float inset)
        {
            var parts = key.Split('|');
            float x1 = float.Parse(parts[0]) * gridSize;
            float y1 = float.Parse(parts[1]);
            float z1 = float.Parse(parts[2]) * gridSize;

            Rect r = new Rect(x1, z1, gridSize, gridSize);
            r = r.inflated(-inset, -inset);
            gfxDebug.drawRectXZ(r);
        }

        /// <summary>
        /// Camera and projection update first, so screenRay uses this frame's view, and the dynamic
        /// boxes move before findCollisions tests them. gfxObjects and gfxDebug are cleared and
        /// refilled here, while gfxFaces and gfxGrid keep their constructor contents.
        /// </summary>
        public override void mainloop(Rect viewport, InputData input)
        {

            title = $"{input.fps}";

            cam.update(window.Focused, input, 0.5f, 0);
            view.resize(viewport, cam.sys);

            playpos = cam.sys.Pos.Xyz;
            playpos.Y = 0;

            gfxObjects.clear();
            
            gfxDebug.clear(); ;
            int i = 0;
            foreach(var sdf in world.dynamics.Keys)
            {
                // i starts at 1, so odd boxes turn by -0.2*tfac_1 and even ones by +0.2*tfac_1;
                // each also moves (0, -0.5, 0.5) scaled by tfac_1.
                i++;

                float f = input.tfac_1;
                float turn = i % 2 == 0 ? 1*0.2f*f : -1*0.2f*f;
                sdf.sys.steer(0, turn, 0);
                sdf.sys.move(0, -0.5f * f, 0.5f * f);

            }

            world.findCollisions();

            //sample shot ray
            if (input.mClick)
            {
                // The shared collection is emptied before the cast fills it, so the pick only
                // considers this frame's candidates along the 1000-unit ray.
                world.sdfCollection.members.Clear();
                var ray = view.screenRay(input.mpos);
                world.myHash.gridCast(ray.pos.Xyz, ray.rayAt(1000).Xyz, world.sdfCollection);

                sdfPrimitive shoot = world.sdfCollection.sdfPick(ray, 1000, 0); //init selection of an object
                Console.WriteLine($"{shoot}");
                if (shoot != null)
                {
                    gfxDebug.color(shoot.color);

                    // The picked object is drawn again into gfxDebug at 1.5 times its colour.
                    drawSdf(gfxDebug, shoot, 1.5f);
                }
            }

            foreach(var sdfspec in world.dynamics)
            {
                drawSdf(gfxObjects, sdfspec.Key, 1.0f);
            }
          



            // The same collection is reused for the player-to-raypos cast, replacing the click
            // candidates; it is drawn only while Space is held.
            world.sdfCollection.members.Clear();
            world.myHash.gridCast(playpos, raypos, world.sdfCollection);

            gfxDebug.tint(-0.1f, 0, 0);

            if (input.keyFire == "Space")
            {
                drawScene2();
                drawSdf(gfxDebug, world.sdfCollection, 1);
            }

        }

        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0);

            renderer.setViewport(view);

            gfxFaces.renderTo(renderer);
            gfxGrid.renderTo(renderer);
            gfxObjects.renderTo(renderer);

            // Debug output is rendered after faces, grid and dynamic objects.
            gfxDebug.renderTo(renderer);



        }
    }
}
