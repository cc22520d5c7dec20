/*
 * Runs one procedurally generated space scene: a player physics body that drives the camera, ten
 * seeded ship hulls with collision and trigger volumes, a sun that feeds the cube light,
 * collectable debris and speed-streak particles. The constructor sets up the render layers and
 * calls createNewScene, which clears the world and rebuilds entities and geometry from a seed.
 * Each frame, update applies steering and thrust to the player body and makes it the camera. It
 * then gathers debris, runs collision tests, reacts to trigger entries and resizes the views.
 * renderTo then draws the sky, each ship's material subset, debris, streaks and, optionally, the
 * HUD from that state, so update must run before renderTo.
 */
using OpenTK;
using OpenTK.Input;
using OTK3._apps;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using OTK3.sound;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace OTK3._apps.elite
{
    class datScene
    {
        //resources

        public NearSkyGfx gfxMapSky;

        /// <summary>
        /// Recomputed every update by multiplying the player's world velocity (w = 0) by the
        /// inverse of its transform, giving the velocity along the ship's own right, up and forward
        /// axes.
        /// </summary>
        public Vector3 curSpeed; //normed
        /// <summary>
        /// Set every update to the current steering rotations scaled by 0.01.
        /// </summary>
        public Vector3 curRoll;
        public float minSpeed;

        /// <summary>
        /// Once boosting turns this on, it stays on until S is pressed. While on, forward input is
        /// forced to 1 each frame and the base speed factor rises from 0.001 to 0.002.
        /// </summary>
        public bool engine;
        /// <summary>
        /// Entity id of the player's physics body, assigned in createNewScene; update looks up its
        /// PhysComponent by this id.
        /// </summary>
        uint ePlayer;

        public bool cockpitActive;

        //seeds
        public uint sceneSeed;

        //material ids
        public int spheremat;
        public int boxmat;

        //sounds
        WaveData sndCollide = new WaveData(paths.ress + "sound/260435__sampleauthor__metal-impact-ceramic-piece-in-sink.wav");
        WaveData sndScratch = new WaveData(paths.ress + "sound/noise01.wav");
        WaveData sndEnter = new WaveData(paths.ress + "sound/won.wav");
        WaveData sndLeave = new WaveData(paths.ress + "sound/lost.wav");

        //procedural
        Noise noise = new Noise(123);

        //graphical resources
        HWLayer gfxSky = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxSun = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        System3D skySys = new System3D(0, 0, 0);

        HWLayer gfxSpeed = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        System3D speedSys = new System3D(0, 0, 0);
        /// <summary>
        /// World positions of the streak particles. The constructor creates 100 around the starting
        /// camera, and update respawns any that drift more than 5 units from the camera.
        /// </summary>
        List<Vector4> speedParts = new List<Vector4>();
        Random rnd = new Random();

        HWLayer gfxThingieLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        HWLayer gfxThingieFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxThingieLights = new HWLayer(FillMode.Points, BlendFunc.Normal);
        HWLayer gfxHighlight = new HWLayer(FillMode.Lines, BlendFunc.Normal);

        HWLayer gfxDebris = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        HWLayer gfxHUD = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        GuiRenderer gfxLabels = new GuiRenderer();
        
        /// <summary>
        /// Debris around the camera. update calls collect each frame and rebuilds gfxDebris only
        /// when it returns true.
        /// </summary>
        RessourceGrid2<GridItem> debris = new RessourceGrid2<GridItem>(0, 100f, 5, 0f, 0.01f, "");

        //textures
        OTK3.basic.HWTexture tex = new HWTexture(128, 128, 4);
        

        //views
        View3D hudView = new View3D(-1, 0.01f, 10000f);
        View3D labelView = new View3D(0, 0.01f, 10000f);
        public View3D view = new View3D(90, 0.1f, 10000f);
        public View3D skyView = new View3D(90, 0.01f, 100f);

        //objects
        public System3D cam = new System3D(0, 0, -500);
        Steer steer = new Steer(InputType.SIXDOF);

        //props
        public float dimSpeed = 0.9f;
        /// <summary>
        /// Overwritten every update (0.001 base, 0.002 with engine, 0.05 while boosting), so this
        /// initial value only matters before the first update.
        /// </summary>
        public float maxSpeed = 0.01f;
        /// <summary>
        /// Boost reserve, drained by 0.001 per frame while Space is held and refilled by the same
        /// amount otherwise. A full reserve therefore lasts about 1000 frames of boosting.
        /// </summary>
        public float boost = 1f;

        //components

        ECSWorld world = new ECSWorld(new cList[0]);

        /// <summary>
        /// Physics bodies for the player, every ship and every trigger volume, keyed by entity id.
        /// </summary>
        ComponentList<PhysComponent> thingies = new ComponentList<PhysComponent>("");
        /// <summary>
        /// Ship index per entity, used as the material id when drawing that ship's part of
        /// gfxThingieFaces.
        /// </summary>
        ComponentList<int> meshes = new ComponentList<int>("");
        /// <summary>
        /// Index of a trigger within its ship's trigger list, keyed by the trigger entity.
        /// </summary>
        ComponentList<int> triggers = new ComponentList<int>("");

        ECSPhysLoop physLoop = new ECSPhysLoop();

        //scene props
        HWTexture texCelestial = new HWTexture(paths.ress + "elite/celestials.png");
        HWTexture texShip = new HWTexture(paths.ress + "elite/tex01.png");
        HWTexture texHud = new HWTexture(paths.ress + "elite/hud.png");

        /// <summary>
        /// Cleared in clearScene and refilled by createCelestial, so the lights always match the
        /// current seed.
        /// </summary>
        public CubeLight lightDome = new CubeLight();

        public datScene()
        {
            world.components.Add(thingies);
            world.components.Add(meshes);
            world.components.Add(triggers);

            texShip.repeat = true;

            gfxSky.blend = BlendFunc.Add;
            gfxSky.pointSize = 2f;
            gfxSky.depthWrite = false;

            gfxThingieLines.blend = BlendFunc.Alpha;
            gfxThingieFaces.blend = BlendFunc.Normal;
            gfxThingieFaces.shader = ExampleShaders.getCubelightShader();
            gfxThingieFaces.cullFace = -1;
            gfxDebris.blend = BlendFunc.Normal;
            gfxDebris.shader = ExampleShaders.getCubelightShader();
            gfxDebris.cullFace = -1;

            gfxHUD.blend = BlendFunc.Add;
            gfxHUD.shader = ExampleShaders.getTexShader(false);
            gfxHUD.depthTest = gfxHUD.depthWrite = false; ;
            gfxHUD.color(1, 1, 1, 1);
            // The HUD quad is drawn once here, and clearScene never clears gfxHUD, so it survives
            // scene rebuilds.
            gfxHUD.drawTexQuad(100, 100);


            gfxThingieLights.blend = BlendFunc.Alpha;
            gfxThingieLights.pointSize = 2f;


            gfxSun.blend = BlendFunc.Add;
            gfxSun.depthTest = gfxSun.depthWrite = false;
            gfxSun.shader = ExampleShaders.getTexShader(false);


            gfxSpeed.blend = BlendFunc.Alpha;
            gfxSpeed.lineWidth = 3f;
            // Seeds 100 streak particles, each within a 10-unit cube centred on the starting
            // camera position.
            for (int i = 0; i<100; i++)
            {
                createSpeedParticle(cam.Pos);
            }

            gfxHighlight.blend = BlendFunc.Add;
            gfxHighlight.lineWidth = 4;
            gfxHighlight.depthTest = true;
            gfxHighlight.depthWrite = false;

            createNewScene(10);
        }

        /// <summary>
        /// Each axis gets a uniform offset in [-5, 5); the added w is 0, so the particle keeps p's
        /// w component.
        /// </summary>
        private void createSpeedParticle(Vector4 p)
        {
            float x = (float)rnd.NextDouble() * 10f - 5f;
            float y = (float)rnd.NextDouble() * 10f - 5f;
            float z = (float)rnd.NextDouble() * 10f - 5f;
            speedParts.Add(p + new Vector4(x, y, z, 0));
        }

        /// <summary>
        /// Resets the world, the scene-dependent layers and the lights. Debris, streaks, the HUD
        /// and speedParts are left as they are.
        /// </summary>
        public void clearScene()
        {
            world.clear();
            gfxSky.clear();
            gfxThingieLines.clear();
            gfxThingieFaces.clear();
            gfxThingieLights.clear();
            gfxHighlight.clear();
            gfxSun.clear();
            lightDome.clear();
        }

        public void createNewScene(uint seed)
        {
            clearScene();
            
            Console.WriteLine(seed);

            //your entity and ship
            uint ec = world.newEntity();
            // Built on cam, with report enabled so physLoop includes the player in its collision
            // reports.
            PhysComponent phys = new PhysComponent(cam, 0.5f, true);
            phys.report = true;
            thingies.addFor(ec, phys);
            ePlayer = ec;

            //---procedural section---
            uint throwCount = 4;
            //throws some stuff at you

            for (uint i = 0; i < 10; i++)
            {
                // Each ship reads consecutive noise indices starting at i * throwCount + seed; for
                // seed 10, ship 1 starts at 14. Subtracting 0.5 centres the value, and the
                // System3D below scales it by 1000, so a noise value of 0.8 places the ship at 300
                // on that axis.
                double x = Noise.noise1D(i * throwCount + seed) - 0.5;
                double y = Noise.noise1D(i * throwCount + seed + 1) - 0.5;
                double z = Noise.noise1D(i * throwCount + seed + 2) - 0.5;

                
                // The 10th power pushes most values toward 0, so large ships are rare. For a noise
                // value of 0.9, r ≈ 0.349 gives createHull a size of about 27.4, and l ≈ 0.349 *
                // 150 + 15 ≈ 67.3.
                double r = Math.Pow(Noise.noise1D(i * throwCount + seed + 3), 10) * 1; // size of ship
                double l = Math.Pow(Noise.noise1D(i * throwCount + seed + 4), 10) * 150 + 15; // "comlexity" of ship

                ShipType ship = new ShipType();

                
                System3D forShip = new System3D((float)x * 1000, (float)y * 1000, (float)z * 1000);
                forShip.steer(
                    Noise.fNoise2D(seed, i * throwCount + 100) * 360,
                    Noise.fNoise2D(seed, i * throwCount + 100) * 360,
                    Noise.fNoise2D(seed, i * throwCount + 100) * 360);

                // Each hull gets its own seed, spaced 100 apart, so ship i uses seed + 100 * i.
                ship.createHull(seed + i * 100, (float)r * 50 + 10, (float)l);
                
                uint e = world.newEntity();

                // The loop index doubles as the material id, giving ships 0 to 9 separate subsets
                // of the shared face layer that renderTo can draw one by one.
                spawnShipFor(e, forShip, ship, (int)i);
                
            }


            // After the ship loop the layer's matId holds the last ship's id, so the sphere and
            // box take the next two ids. No entity references them in meshes, so renderTo does not
            // draw them.
            spheremat = gfxThingieFaces.matId + 1;
            gfxThingieFaces.matId = spheremat;
            TriMesh m = TriMesh.sdfEllipsoid(new OTK3.sdf.sdfEllipsoid(new System3D(0, 0, 0), (new Vector3(10, 10, 10))), 6);
            gfxThingieFaces.color(0.5f, 0.5f, 0.5f, 1f);
            gfxThingieFaces.drawMesh(m, null, false);

            boxmat = gfxThingieFaces.matId + 1;
            gfxThingieFaces.matId = boxmat;
            gfxThingieFaces.drawBox(new System3D(0, 0, 0), 0.1f, 0.1f, 0.1f, new Vector4(1f, 0.5f, 0f, 1f), 0, 0, 0, -1f);

            // the system's sun: the main light of lightDome (the wharf's light)
            createCelestial(1, seed, new Vector4(0, 0, 0, 1), new Vector3(1000, 1000, 1000), new Vector3(1, 1, 1), 0, 0, 2, true);
        }

        /// <summary>
        /// Registers a solid ship body and its material id, then draws every hull box into the
        /// face, line and highlight layers under that id. It also builds a detail SDF from the
        /// boxes and a bounding-box collider, and spawns one non-solid reporting entity per trigger
        /// volume.
        /// </summary>
        private void spawnShipFor(uint e, System3D sys, ShipType ship, int matID)
        {
            
            PhysComponent phys = new PhysComponent(sys, 1.0f, false);
            thingies.addFor(e, phys);
            meshes.addFor(e, matID);

            gfxThingieLines.matId = matID;
            gfxThingieFaces.matId = matID;
            gfxHighlight.matId = matID;

            gfxThingieFaces.color(0.5f, 0.5f, 0.5f, 1f);
            gfxThingieFaces.color(1f, 1f, 1f, 1f);
            gfxHighlight.color(1f, 0.5f, 0f, 1f);

            //detail sdf
            sdfTriangleSoup sdf = new sdfTriangleSoup();
            Vector4 col = new Vector4(0.5f, 0.5f, 0.5f, 1);

            gfxThingieFaces.color(col);
            gfxThingieLines.color(col);
            for (int i = 0; i < ship.boxes.Count; i++)
            {
                // The first box resets ship.min and ship.max, and later boxes extend them, so
                // after the loop they enclose the whole hull.
                if (i == 0)
                    ship.boxes[i].getBounds(ref ship.min, ref ship.max, false);
                else 
                    ship.boxes[i].getBounds(ref ship.min, ref ship.max, true);

                gfxThingieFaces.drawMesh(ship.boxes[i], null, true);
                gfxThingieLines.drawMesh(ship.boxes[i], null, true);
                gfxHighlight.drawMesh(ship.boxes[i], null, true);
                sdf.addMesh(ship.boxes[i]);
            }
            
            //simple collision box
            Vector3 rad = ship.max - ship.min;
            phys.sdfStatic = new sdfBox(new System3D(0,0,0), rad*0.5f);
            phys.sdfDetail = sdf;
            col = new Vector4(0.5f, 0.5f, 0f, 1);
            // drawBox takes full widths, so the outline uses rad directly.
            gfxThingieLines.drawBox(new System3D(0,0,0), rad.X, rad.Y, rad.Z,col, 0, 0, 0, -1);

            //trigger boxes
            col = new Vector4(0.5f, 0f, 0f, 1);
            for(int j = 0; j < ship.triggers.Count; j++)
            {
                SDF trig = ship.triggers[j];

                uint e2 = world.newEntity();
                // The clone leaves the ship type's trigger template untouched. Multiplying by the
                // ship's matrix moves the copy from ship space into the ship's world placement.
                System3D sys2 = trig.sys.clone();
                sys2.mat *= sys.mat;
                // A zero-mass, non-solid body with reporting on, so overlaps with it appear in
                // physLoop.collisions, where update treats them as trigger events.
                phys = new PhysComponent(sys2, 0.0f, false);
                phys.sdfStatic = trig;
                phys.report = true;
                phys.solid = false;
                thingies.addFor(e2, phys);
                // Stores the trigger's index within its ship; update compares this value when an
                // Enter event arrives.
                triggers.addFor(e2, j);

                if (trig is sdfBox b)
                {
                    // Box radii are half-extents, so they are doubled for drawBox's widths.
                    gfxThingieLines.drawBox(b.sys, b.radii.X*2, b.radii.Y * 2, b.radii.Z * 2, col, 0, 0, 0, -1);
                }
            }
        }

        //procedural celestials
        private void createCelestial(uint num, uint seed, Vector4 p0, Vector3 s, Vector3 rgb, float tx, float ty, float intensity, bool mainLight = false)
        {
            // Each celestial reads seven consecutive noise values, which matches throwCount.
            uint throwCount = 7;

            for (uint i = 0; i < num; i++)
            {
                double x = Noise.noise1D(i * throwCount + seed) - 0.5;
                double y = Noise.noise1D(i * throwCount + seed + 1) - 0.5;
                double z = Noise.noise1D(i * throwCount + seed + 2) - 0.5;
                double r = Noise.noise1D(i * throwCount + seed + 3) - 0.5;
                // q sets both the quad's spin (q * 360 degrees) and the colour's alpha.
                double q = Noise.noise1D(i * throwCount + seed + 4) + 0.2;

                double tx2 = Noise.noise1D(i * throwCount + seed + 5);
                double ty2 = Noise.noise1D(i * throwCount + seed + 6);

                System3D sys = new System3D((float)x * s.X + p0.X, (float)y * s.Y + p0.Y, (float)z * s.Z + p0.Z);
                // Forces the w component of the position row to 1 while keeping xyz.
                sys.mat.Row3 = new Vector4(sys.mat.Row3.Xyz * 1f, 1f);
                sys.lookAt2(sys.Pos.Xyz);
                sys.steer(0, 0, (float)q * 360);

                // r tints red and blue in opposite directions. With r = 0.1, red gains 0.2 and
                // blue loses 0.2.
                Vector4 c = new Vector4(rgb.X + (float)r * 2f, rgb.Y, rgb.Z - (float)r * 2f, (float)q);
                // A tile of (0,0) draws the first tile of the texture, which is treated as a 4×4
                // grid of 0.25-wide UV cells. Any other tile request picks a random cell and bumps
                // (0,0) to (1,0). For example, tx2 = 0.3 and ty2 = 0.1 give tile (1, 0).
                if (tx == 0 && ty == 0)
                {
                    gfxSun.drawTexQuad(sys, 1.5f, 1.5f, c, tx, ty, 0.25f, 0.25f);
                }
                else
                {
                    tx = (float)Math.Floor(tx2 * 4);
                    ty = (float)Math.Floor(ty2 * 4);
                    if (tx == 0 && ty == 0)
                        tx = 1;

                    gfxSun.drawTexQuad(sys, 1.5f, 1.5f, c, tx, ty, 0.25f, 0.25f);
                }

                // Distance falloff: a celestial 99 units away gets d = 0.01.
                float d = 1f / (sys.Pos.Xyz.Length + 1);
                if (mainLight)
                {
                    // The main light sets the dome's direction and full colour, and is also added
                    // as a point light at only 1% intensity.
                    lightDome.mainLightDir = new Vector4(sys.Pos.Xyz.Normalized(), 1); //maybe set outside
                    lightDome.mainLightCol = c * intensity;
                    lightDome.addLight(sys.Pos.Xyz, c * intensity * 0.01f);
                }
                else
                {
                    lightDome.addLight(sys.Pos.Xyz, c * intensity * d);
                }
            }
        }

        //UPDATE

        public void update(_main.Rect viewport, _main.InputData input, bool active)
        {
            //---views---
            hudView.resize(viewport, -viewport.Width/50f);
            // Keyboard state is read every frame, but thrust, engine and boost changes only apply
            // while active is true.
            labelView.resize(viewport);

            
            bool boosting = input.keys[Key.Space];
            bool zero = input.keys[Key.S];
            Vector3 oldSpeed = new Vector3(0, 0, 0);
            // Position before this frame's movement, used later to derive the streak direction.
            Vector3 oldPos = cam.mat.Row3.Xyz;


            //---physics---
            if(active)
                steer.update(input);
            
            
            // If the player entity has no body, nothing moves and cam keeps its last transform.
            if (thingies.tryGetFor(ePlayer, out var phys))
            {
                maxSpeed = 0.001f;
                if(active)
                {
                    if (zero)
                        engine = false;
                    if (engine)
                        maxSpeed = 0.002f;

                    // Boosting forces the engine on, so after releasing Space the ship continues
                    // at engine speed until S is pressed.
                    if (boosting && boost > 0f)
                    {
                        engine = true;
                        maxSpeed = 0.05f;
                        boost -= 0.001f;
                    }
                    else if (!boosting && boost < 1f)
                    {
                        boost += 0.001f;
                    }

                    if (engine)
                        steer.moves.Z = 1f;
                }
                

                // Local thrust input is turned into world space using the body's right, up and
                // forward axes.
                Vector3 accel =
                    phys.sys.Right * steer.moves.X +
                    phys.sys.Up * steer.moves.Y +
                    phys.sys.Dir * steer.moves.Z;
                // Velocity is added straight into the translation row rather than handed to the
                // physics loop.
                phys.velocity += accel * maxSpeed;
                Vector4 p = phys.sys.Pos;
                Vector4 p2 = new Vector4((p.Xyz + phys.velocity), 1);
                phys.sys.mat.Row3 = p2;
                curSpeed = (new Vector4(phys.velocity, 0) * phys.sys.mat.Inverted()).Xyz;
                curRoll = steer.rotations.Xyz * 0.01f;

                // With constant thrust, 1% damping per frame settles the per-frame step at 100 ×
                // maxSpeed: 0.2 units with the engine on and 5 while boosting.
                phys.velocity *= 0.99f; //dampen
                phys.sys.steer(steer.rotations * 0.1f);
                // Thrust is cleared after use, so input must be reapplied every frame. Rotations,
                // by contrast, decay by 3% per frame.
                steer.moves *= 0f;
                steer.rotations *= 0.97f; //dampen

                // Makes the camera the player body's transform, so views and debris checks use the
                // updated position.
                cam = phys.sys;
            }

            //---background content---
            

            if(debris.collect(cam.Pos))
            {
                Console.WriteLine("new debris set");
                gfxDebris.clear();
                var col = new Vector4(0.5f, 0.25f, 0f, 1);
                float size = 0.5f;
                // Items still regenerating are left out of the rebuilt debris layer.
                foreach (var kv in debris.items2)
                {
                    if (!debris.regenerating.ContainsKey(kv.Key))
                        gfxDebris.drawBox(kv.Value.sys, size, size, size*2, col, 0, 0, 0, -1);
                }
            }

            // Debris within 2 units of the camera is collected by killing its grid key.
            foreach (var kv in debris.items2)
            {
                if (!debris.regenerating.ContainsKey(kv.Key))
                {
                    var p = cam.Pos - kv.Value.sys.Pos;
                    var p2 = p.Xyz;
                    if (p2.Length < 2)
                    {
                        debris.killKey(kv.Key);
                        Console.WriteLine("collected: debris");
                    }
                }
            }

            //---collisions---
            physLoop.testAll(thingies);
            // Only Enter events on trigger entities are handled; a trigger index of 123 removes
            // that trigger entity.
            foreach (var c in physLoop.collisions)
            {
                var col = c.Value;
                if (triggers.tryGetFor(col.eCandidate, out var trigID))
                {
                    if(col.state == CollisionState.Enter)
                    {
                        if(trigID == 123)
                        {
                            Console.WriteLine("orange container");
                            world.killEntity(col.eCandidate);
                        }
                        else
                        {
                           
                            Console.WriteLine("unknown trigger " + trigID);
                        }
                    }
                }
            }

            //ECS update
            world.update();

            //move dome
            oldPos -= (cam.mat.Row3.Xyz + oldSpeed);
            if(oldPos.Length > 1)
                oldPos.Normalize();
            oldPos *= 0.5f;


            //---speed indicators---
            gfxSpeed.clear();
            float respawnRange = 5f;
            for (int i = 0; i < speedParts.Count; i++)
            {
                var v = speedParts[i];
                speedParts[i] = new Vector4(speedParts[i].Xyz - oldSpeed, 1);

                // Transparent points on either side of v, offset along the frame's motion, stretch
                // each particle into a streak that fades at both ends.
                gfxSpeed.color(1,1,1,0); // for culling
                gfxSpeed.drawPoint(new Vector4(v.Xyz+oldPos, 1));

                
                gfxSpeed.color(0.5f, 0.5f, 0.5f, 0.3f);
                gfxSpeed.drawPoint(v);
                gfxSpeed.drawPoint(v);

                gfxSpeed.color(1, 1, 1, 0);
                gfxSpeed.drawPoint(new Vector4(v.Xyz - oldPos, 1));

                
                

                // Particles more than 5 units from the camera are respawned anywhere in a ±5 cube
                // around it.
                var r = cam.Pos - v;
                if (r.Xyz.Length > respawnRange)
                {
                    var x = (float)(rnd.NextDouble()) * respawnRange * 2 - respawnRange;
                    var y = (float)(rnd.NextDouble()) * respawnRange * 2 - respawnRange;
                    var z = (float)(rnd.NextDouble()) * respawnRange * 2 - respawnRange;
                    speedParts[i] = cam.Pos + new Vector4(x, y, z, 0);
                }
            }

            //---render system---
            skySys.mat.Row3 = cam.mat.Row3;
            view.resize(viewport, cam);
            skyView.resize(viewport,cam);
        }

        //RENDER TO
        public void renderTo(_main.HWRenderer renderer)
        {
            //sky
            renderer.setViewport(skyView);
            // The sky is drawn first, through its own short-range view.
            renderer.clearScreen(0.03f,0.08f,0.13f,true);
            if(gfxMapSky != null)
                gfxMapSky.renderStatic(renderer, skySys);


            //inner
            renderer.setViewport(view);

            //shader
            gfxThingieFaces.shader.setSampler("diffuse", texShip);
            if(gfxMapSky != null)
                gfxMapSky.cubelight.writeToShader(gfxThingieFaces.shader);

            // Labels are rebuilt every frame, but they only appear when the cockpit is active.
            gfxLabels.clear();
            gfxLabels.writeText3D(view, new Vector4(0,0,0,1), "origin", labelView.viewport, "h1");

            // Only entities with a mesh entry and a physics body are drawn, each with its own
            // material subset placed by its transform.
            foreach(uint e in meshes.entities)
            {
                if (thingies.tryGetFor(e, out var phys))
                {
                    int m = meshes.getFor(e);
                    renderer.drawLayer(gfxThingieFaces, m, phys.sys);

                    gfxLabels.writeText3D(view, phys.sys.Pos, "entity " + e + "\ndist: n.a.", labelView.viewport,"");
                }
            }

            renderer.drawLayer(gfxDebris);
            renderer.drawLayer(gfxSpeed);
            
            // The HUD and labels go through a separate view.
            if (cockpitActive)
            {
                renderer.setViewport(hudView);
                gfxHUD.shader.setSampler("diffuse", texHud);
                renderer.drawLayer(gfxHUD);
                gfxLabels.render(labelView, renderer, null);
            }
        }

        
    }
}
