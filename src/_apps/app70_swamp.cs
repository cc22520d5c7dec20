/*
 * Runs a driving prototype in a swamp scene: a hull steered by the player, with gas, integrity and
 * speed readouts, pickups and atmospheric fog. mainloop builds the GUI layout each frame and sends
 * every hotspot to handleScene. Its "main" spot advances the vehicle physics, the camera and the
 * harvesting. render blends the fog colour toward a sample taken ahead of the camera. It then
 * draws sky box, clouds and moon before the swamp itself. saveGame and loadGame keep the camera
 * matrix in a data file, and both also reset `lastpos`, the reference point for the distance
 * readout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OTK3.basic;
using OTK3.mesh;
using OTK3.io;
using OTK3.math;
using OTK3.move;
using OTK3._main;
using OTK3._apps.swamp;
using OTK3._apps.swamp.gfx;
using OTK3.layout;

namespace OTK3._apps
{
    class App70_swamp : App
    {           
        /// <summary>
        /// Swamp owns the camera, physics loop, shader and harvestable item sets used throughout
        /// this class.
        /// </summary>
        Swamp swamp = new Swamp(500,500,5);
        static readonly string path = paths.ress + "assets/";
        Layout layout = new Layout(24);
        HWLayer gfxMoon = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxSky = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxEdit = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxClouds = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        GridPlane baseGrid = new GridPlane();
        public HWTexture texMoon = new HWTexture(path+"moon.png", 4);
        public HWTexture texSky = new HWTexture(path + "sky.png", 4);
        public HWTexture texClouds = new HWTexture(path + "clouds.png", 4);
        

        HWTexture texWht = new HWTexture(8, 8, 4);

        View3D view = new View3D(90, 0.1f, 10000);

        System3D ground = new System3D(0, 0, 0, 90, 0, 0);
        Steer steer = new Steer(InputType.XZSTEER);

        /// <summary>
        /// Starting values of the fog and gamma fields are the same ones the "reset" button
        /// restores.
        /// </summary>
        float heightFac = 17;
        float gamma = 0.1f;
        float fogPow = 0.075f;
        float gndFogHeight = 2;
        float gndFogD = 1.5f;
        float gas = 1;
        Vector4 skyCol;
        float finSpeed = 0.1f;
        string popup = "";

        float integrity = 1;

        System3D lastpos ;

        bool walk = true;
        string mode = "scene";

        Queue<int> times = new Queue<int>();

        float wobble = 0;

        SwampMeshes meshes = new SwampMeshes();


 

        public App70_swamp()
        {
            // The sky colour is brightened after construction; for example 0.13671875 * 2.5 =
            // 0.341796875 on the red channel.
            skyCol = new Vector4(0.13671875f, 0.1171875f, 0.14453125f, 1);
            skyCol.Xyz *= 2.5f;
            title = "some prototype";
            swamp.cam.copyFrom(new System3D(-5, 1.7f, -5, 0, 45, 0));
            lastpos = swamp.cam.clone();
            // Loading runs after the default camera is set, so without a save file the camera
            // stays at (-5, 1.7, -5) rotated 45 degrees.
            loadGame();
            Console.WriteLine(swamp.cam.Pos);
            swamp.shader = SwampShader.getItemShader();

            gfxSky.shader = swamp.shader;
            texWht.fill(new Vector4(1, 1, 1, 1));

            gfxMoon.color(3, 1);
            gfxMoon.drawTexQuad(50, 50, new Vector4(0.5f, 0.5f, 0.5f, 1));
            gfxMoon.blend = BlendFunc.Alpha;

            gfxClouds.depthWrite = false;
            gfxClouds.blend = BlendFunc.Add;
            gfxClouds.drawTexQuad(100, 100, new Vector4(skyCol.Xyz * 1.3f, 1));

            gfxEdit.clear();
            gfxEdit.shader = SwampShader.getItemShader();
        }


        public override void mainloop(Rect viewport, InputData input)
        {
            elapsed = input.elapsed;

            // Frame times are stored in milliseconds; since one is dropped once the count reaches
            // 100, the queue holds at most 99.
            times.Enqueue((int)(elapsed * 1000));
            if (times.Count >= 100)
            {
                times.Dequeue();
            }

            guiView.resize(viewport);
            layout.clear(viewport);


            // While Space is down the layout adds a tools column of buttons and sliders; otherwise
            // only the info, middle and bar areas exist.
            if (input.keyDown(OpenTK.Input.Key.Space))
            {
                layout.divideH("", "main:canvas.|tools:frame-----", 0, 0, 0);
                layout.divideV("tools", "walk:button-|debug:button-|height:hSlider-|-|gamma:hSlider-|fogPow:hSlider-|fogGndH:hSlider-|fogGndD:hSlider-|reset:button-|-|startpos:button-|lastpos:button-|savepos:button-|-|collider:button-|.", 4, 0, 0);
                layout.divideH("main", "info:label.", 4, 0, 0);
            }
            else
            {
                layout.divideV("", "main:canvas.", 0, 0, 0);
                layout.divideV("main", "info------|mid.|bar--", 4, 0, 0);
                // The grab button and the popup only get a hotspot when there is something to
                // show, so handleScene never sees them otherwise.
                if (grab)
                {
                    layout.divideH("bar", "msg:button.", 4, 0, 0);
                }

                if (popup != "")
                {
                    layout.divideV("mid", "popup:button.", 200, 200, 0);
                }
            }

            if (mode == "scene")
            {
                layout.processSurface(input, handleScene);
            }
            else
            { 
                layout.processSurface(input, handleEdit);
            }

            view.resize(viewport, swamp.cam);

            guiRenderer.draw(layout.spots, true);
        }

        private void handleEdit(Hotspot spot)
        {
          
        }

        private void handleScene(Hotspot spot)
        {
            // Each hotspot name is matched on its own, so one call can reach several branches only
            // through spots sharing a name.
            if (spot.name == "savepos" && spot.click)
            {
                saveGame();
            }
            if (spot.name == "startpos" && spot.click)
            {
                // Resetting to the origin also moves `lastpos` and `lastMes`, so the distance
                // readout starts again from zero.
                swamp.cam.copyFrom( new System3D(0, 0, 0));
                lastpos = swamp.cam.clone();
                lastMes = lastpos.Pos;
            }
            if (spot.name == "lastpos" && spot.click)
            {
                loadGame();
            }

            if (spot.name == "height")
            {
                heightFac = spot.hSlider(heightFac, 5, 100);
            }

            if (spot.name == "gamma")
            {
                gamma = spot.hSlider(gamma, 0, 1,spot.name+" "+gamma.ToString());
            }

            if (spot.name == "fogPow")
            {
                fogPow = spot.hSlider(fogPow, 0f, 0.5f, spot.name + " " + fogPow.ToString());
            }
            if (spot.name == "fogGndH")
            {
                gndFogHeight = spot.hSlider(gndFogHeight, 0.1f, 10, spot.name + " " + gndFogHeight.ToString());
            }
            if (spot.name == "fogGndD")
            {
                gndFogD = spot.hSlider(gndFogD, 0.1f, 10, spot.name + " " + gndFogD.ToString());
            }


            if (spot.name == "collider")
            {
                swamp.showCollider = spot.checkbox(swamp.showCollider, "button");
            }

            if (spot.name == "reset" && spot.click)
            {
                gamma = 0.1f;
                fogPow = 0.075f;
                gndFogHeight = 2;
                gndFogD = 1.5f;
            }

            
            if (spot.name == "debug" && spot.click)
            {
                gamma = 0.1f;
                fogPow = 0.005f;
                gndFogHeight = 2;
                gndFogD = 10;
            }
            if (spot.name == "walk")
            {
                walk = spot.checkbox(walk, "button");
            }

            if (spot.name == "info")
            {
                spot.renderType = "label";
                // Distance travelled since the last save or load, scaled by 0.3 and floored; 100
                // units away reads 30.
                int dist = (int)Math.Floor((swamp.cam.Pos.Xyz - lastpos.Pos.Xyz).Length * 0.3f);
                spot.textAlign = "left";
              
                string msg = "";
                // Gas is rounded up to two decimals, so 1.234 is shown as 1.24.
                msg += "gas   " + (Math.Ceiling(gas * 100) / 100f).ToString()+"\n";
                msg += "boxes " + boxes.ToString() + "\n";
                msg += "tech  " + tech.ToString() + "\n";
                msg += "speed " + Math.Floor(kmh) + "\n";
                msg += "motor " + (motor ? "ON" : "OFF") + "\n";
                msg += "integrity " + (Math.Floor(integrity*100)) + "%\n";
                msg += "dist  " + dist.ToString() + "\n";
                spot.caption = msg;
            }

            if (spot.name == "popup")
            {
                spot.caption = popup;
                if (spot.click) popup = "";
            }

            

            if (spot.name == "msg" && grab)
            {
                spot.caption = grab?"Press G to grab." : "";
                if (spot.click)
                {
                    trygrab = true;
                }
            }

         
            if (spot.name == "main")
            {
                if (spot.input.keyFire == "M")
                {
                    motor = !motor;
                }

                // A repair costs one full unit of gas and restores 0.1 integrity; the clamp below
                // caps it, so 0.95 becomes 1 rather than 1.05.
                if (spot.input.keyFire == "R" && integrity<1 && gas>1)
                {
                    gas -= 1;
                    integrity += 0.1f;
                }

                integrity = Math.Min(1, Math.Max(0, integrity));
                if (integrity <= 0)
                {
                    motor = false;
                }

                PhysComponent hull;
                float motorAccel = 0.0025f;
                float freeAccel = 0.0002f;
                float gasAccel = 0.00030f*1.25f;
                
                if (gas <= 0)
                {
                    motor = false;
                }
                // With the motor on, input acceleration is 0.0025 per frame instead of 0.0002, and
                // the motor adds forward thrust on top.
                float accel = motor ? motorAccel : freeAccel;
                
                if (swamp.physLoop.hulls.tryGetFor(swamp.playerId, out hull))
                {
                    steer.dim(0.5f, 0.9f, 1);
                    steer.update(spot.input, InputType.SIXDOF);
                    // Roll follows yaw in proportion to speed: the factor is kmh * 0.05, capped at
                    // 2, so it reaches 1 at 20 km/h and the cap at 40.
                    steer.rotations.Z = -steer.rotations.Y * Math.Min(2, kmh * 0.05f);

                    hull.sys.steer(steer.rotations * (motor?0.07f : 0.1f));
                    
                
                    hull.velocity += hull.sys.deltaTransform(steer.moves.Xyz) * accel;
                    if (motor)
                    {
                        hull.velocity += hull.sys.Dir * gasAccel*2;
                    }
                    // Clearing the vertical velocity keeps the hull moving only in the horizontal
                    // plane.
                    hull.velocity.Y = 0;
                    effSpeed = hull.velocity.Length;
                    hull.update(spot.input.elapsed);
                }
                // Smoothed speed keeps 90% of the old value. Per-frame distance divided by elapsed
                // seconds and times 3.6 gives the readout; 0.1 units over 0.02 s makes 5 units/s,
                // or 18.
                kmh = kmh * 0.9f + 0.1f * ((float)(effSpeed / spot.input.elapsed) * 3.6f);

                
                float steering = Math.Abs(steer.moves.Z);

                if (motor)
                {
                    // The motor burns 0.01 gas per second going straight and up to twice that at
                    // full steering, so a full tank of 5 lasts at least 250 seconds.
                    gas -= (steering * 0.01f + 0.01f) * (float)elapsed;
                }
                gas = Math.Max(0, gas);
                // Integrity loss grows with the square of speed: at 50 km/h the factor is (0.1)^2
                // = 0.01 times the value returned by swamp.run.
                integrity -= swamp.run() * (float)Math.Pow(kmh * 0.002f, 2);

                float sw = swamp.cam.Right.Y;
                // The camera tilts down slightly more as speed rises, up to 0.3, unless the
                // pointer is held down on the canvas. Roll is corrected from the tilt of the
                // camera's right axis.
                float pitch = spot.down ? 0 : swamp.cam.Dir.Y - Math.Min(0.3f, kmh * 0.001f);
                swamp.cam.steer(pitch * 2.5f, 0, -sw * 10 + wobble * 0);
                // Writing the translation row's Y pins the camera height at 1.2 every frame,
                // whatever the steering did.
                swamp.cam.mat.Row3.Y = 1.2f;

            
                float gasMax = 5;
                if (gas < gasMax)
                {
                    gas += swamp.lights.tryHarvest(swamp.cam, 3, spot.input.elapsed);
                }
                gas = Math.Min(gasMax, Math.Max(0, gas));

                const float mD = 2;

                string g1 = swamp.lootBoxes1.checkHarvest(swamp.cam, mD, spot.input.elapsed);
                string g2 = swamp.lootBoxes2.checkHarvest(swamp.cam, mD, spot.input.elapsed);
                string g3 = swamp.techstuff1.checkHarvest(swamp.cam, mD, spot.input.elapsed);
                // checkHarvest returns a non-empty string when an item of that set is in range, so
                // grab is true if any of the three sets has one.
                grab = (g1 + g2 + g3) != "";
                if (grab)
                {
                    if (spot.input.keyFire == "G" || trygrab)
                    {
                        // Only one set is harvested per grab, checked in the order lootBoxes1,
                        // lootBoxes2, techstuff1. trygrab is cleared afterwards, so a button click
                        // grabs once.
                        if (g1 != "")
                        {
                            boxes += swamp.lootBoxes1.tryHarvest(swamp.cam, 3, spot.input.elapsed);
                        }
                        else
                        if (g2 != "")
                        {
                            boxes += swamp.lootBoxes2.tryHarvest(swamp.cam, 3, spot.input.elapsed);
                        }else
                        if (g3 != "")
                        {
                            tech += swamp.techstuff1.tryHarvest(swamp.cam, 3, spot.input.elapsed);
                        }
                        trygrab = false;
                    }
                }
            }
        }

      
        /// <summary>
        /// The four matrix rows are written in order Row0 to Row3; loadGame reads them back in that
        /// same order.
        /// </summary>
        public void saveGame()
        {
            MemStream2 line = new MemStream2();
            line.writeVec(swamp.cam.mat.Row0);
            line.writeVec(swamp.cam.mat.Row1);
            line.writeVec(swamp.cam.mat.Row2);
            line.writeVec(swamp.cam.mat.Row3);
            line.save("gamedata.dat");
            lastpos = swamp.cam.clone();
            Console.WriteLine("saved: "+ swamp.cam.Pos);
        }

        private void loadGame()
        {
            MemStream2 line = new MemStream2();
            // When the file cannot be loaded the camera is left as it is, but `lastpos` and
            // `lastMes` are still reset to its current pose.
            if (line.load("gamedata.dat"))
            {
                swamp.cam.mat.Row0 = line.readVec();
                swamp.cam.mat.Row1 = line.readVec();
                swamp.cam.mat.Row2 = line.readVec();
                swamp.cam.mat.Row3 = line.readVec();
                Console.WriteLine("loaded: "+swamp.cam.Pos);
                
            }
            lastpos = swamp.cam.clone();
            lastMes = lastpos.Pos;
        }

        /// <summary>
        /// Being a struct field, biomeAtmo starts at zero, so the fog fades in from black over the
        /// first frames.
        /// </summary>
        Vector4 biomeAtmo ;

        int boxes = 0;
        int tech = 0;

        bool trygrab = false;
        bool grab = false;

        float effSpeed = 0;
        double elapsed;
        float kmh = 0;
        bool motor = false;
        Vector4 lastMes;
        double mesTime = 0;

        public override void render(HWRenderer renderer)
        {
           
            
            if (mode == "scene")
            {

                Vector3 skyColor = skyCol.Xyz;
                float aSpeed = 0.01f;
                // Below Y=0 the sky turns green and dims as 100/(100 - y), so at y=-100 it is
                // halved. The atmosphere also adapts ten times faster there.
                if (swamp.cam.Pos.Y < 0)
                {
                    skyColor = new Vector3(0.1f, 0.3f, 0.2f) * 100 / (100 - swamp.cam.Pos.Y);
                    aSpeed = 0.1f;
                }
                // Atmosphere is sampled 15 units ahead along the view direction and blended in by
                // aSpeed each frame, which smooths biome changes.
                Vector4 target = swamp.getAtmo(swamp.cam.Pos + new Vector4(swamp.cam.Dir * 15, 0), skyColor);
                biomeAtmo = biomeAtmo * (1 - aSpeed) + target * aSpeed;


                Vector3 LDR = biomeAtmo.Xyz * 0.99f;
                // The sky's fog strength is the atmosphere's W scaled by the ground-fog density
                // slider.
                float LDRPower = biomeAtmo.W * gndFogD;

                swamp.shader.setVector("fogColor", new Vector4(LDR, fogPow));

                Vector4 gcol = new Vector4(biomeAtmo.Xyz * 1f, gndFogHeight );

                gcol.X *= 1.15f;
                gcol.Y *= 1.1f;
                gcol.Z *= 0.8f;
                swamp.shader.setVector("gndFogColor", gcol);

                swamp.shader.setVector("eye", swamp.cam.Pos);
                
                // The sun vector becomes (0,100,500); its W slot carries gamma into the shaders
                // rather than being a position component.
                Vector4 sun = new Vector4(0, 200, 1000, 0)*0.5f;

                sun.W = gamma;
                gfxMoon.shader.setSampler("diffuse", texMoon);
                swamp.shader.setVector("sunDir", sun);
                gfxMoon.shader.setVector("sunDir", sun);

                renderer.setViewport(view);
                renderer.clearScreen(skyCol, true);


                gfxSky.clear();
                gfxSky.depthWrite = false;
                gfxSky.shader = swamp.shader;
                gfxSky.shader.setVector("fogColor", new Vector4(LDR, fogPow));
                swamp.shader.setVector("skyColor", new Vector4(0, 0.02f, 0.05f,LDRPower));
           
                // The sky box follows the camera and does not write depth, so everything drawn
                // after it appears in front.
                gfxSky.drawBox(new System3D(swamp.cam.Pos), 2000, 2000, 2000, new Vector4(1, 1, 1, 1), 0, 0, 0, -1);


                renderer.drawLayer(gfxSky);

                gfxClouds.shader.setSampler("diffuse", texClouds);

                Vector4 plCloud = swamp.cam.Pos + new Vector4(0, 0.4f, 0, 0);
                renderer.drawLayer(gfxClouds, new System3D(plCloud, 90, 0, 0));

                // Elevation of the sun in degrees, atan2(100, 500) ≈ 11.3; the moon quad is tilted
                // by the negative of it, at the sun offset from the camera.
                float ang = (float)(Math.Atan2(sun.Y, sun.Z) / Math.PI * 180);

                gfxMoon.blend = BlendFunc.Add;
                gfxMoon.shader.setSampler("diffuse", texMoon);
                renderer.drawLayer(gfxMoon,new System3D(swamp.cam.Pos+sun, -ang,0,0) );



                bool noFog = false;
                // Fog and sky colour are set again here because the sky pass above changed
                // skyColor on the shared shader.
                swamp.shader.setVector("fogColor", new Vector4(LDR, noFog?0:fogPow));
                swamp.shader.setVector("skyColor", new Vector4(0, 0, 0, LDRPower));
                
                swamp.renderTo(renderer, swamp.cam, elapsed);
            }
            else
            {
                renderer.setViewport(view);
                meshes.renderTo(renderer);
            }

            // The GUI is drawn last in both modes so it overlays the scene.
            guiRenderer.render(guiView, renderer);

        }
    }
}
