/*
 * Runs a small physics scene in which the player, an ellipsoid moved by a fly camera, walks among
 * a box, a trigger zone and ten collectible boxes above a ground plane. Each mainloop copies the
 * player into the camera, updates it, copies it back, detects collisions and reacts to the events
 * by printing messages and removing collected items. Removing an entity marks the scene dirty, so
 * the line layer is rebuilt from the statics list; render only draws that layer. killEntity keeps
 * statics and the two dictionaries in step with the world.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Linq;

using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;

namespace OTK3._apps.action_2023{
    class AppDivGrid2 : App {

        NewPhysEnvironment world = new NewPhysEnvironment();
        FlyCam cam = new FlyCam(0, 1, -10);
        View3D view = new View3D(90, 0.01f, 10000);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        /// <summary>
        /// Primitives that get drawn; the player is not in this list, so it is never drawn.
        /// </summary>
        List<sdfPrimitive> statics = new List<sdfPrimitive>();

        /// <summary>
        /// Map world primitives to display names, and membership also tells what kind of object a
        /// primitive is.
        /// </summary>
        Dictionary<sdfPrimitive, string> collectibles = new Dictionary<sdfPrimitive, string>();
        Dictionary<sdfPrimitive, string> triggers = new Dictionary<sdfPrimitive, string>();

        /// <summary>
        /// True when statics changed and the lines must be rebuilt; it starts true so the first
        /// frame draws.
        /// </summary>
        bool sceneDirty = true;

        public AppDivGrid2(){
            // basic ground / walls / collectibles
            sdfPrimitive ground = new sdfPrimitive(sdfType.BOX, new System3D(0, 1, 0), new Vector3(1,1,1));
            // Half-size 1 centered at height 1, so the box spans y 0 to 2; its key produces the
            // "player:box" events.
            ground.key = "box";
            world.addItem(ground);
            statics.Add(ground);

            // player
            var player = new sdfPrimitive(sdfType.ELLIPSOID, new System3D(0, 2, -10), new Vector3(0.4f, 0.4f, 0.4f));
            player.key = "player";
            world.addItem(player);
            world.dynamics.Add(player, new DynComponent(true)); // player-controlled

            // Centered at (4,2,0) with half-size 2, so the zone spans x 2 to 6, y 0 to 4 and z -2
            // to 2.
            var trigger = new sdfPrimitive(sdfType.BOX, new System3D(4, 2, 0), new Vector3(2, 2, 2));
            trigger.key = "trigger";
            // Non-rigid so the player can walk into the zone and keep receiving ENTER and TOUCH
            // events instead of being pushed out.
            trigger.rigid = false;
            trigger.color = new Vector3(0, 0, 1);
            world.addItem(trigger);
            statics.Add(trigger);
            triggers.Add(trigger, "T1");

            // collectible items
            Noise rnd = new Noise(123);
            for (int i = 0; i < 10; i++) {
                Vector3 p = rnd.nextVector3(true) * 10;
                // Items have half-size 0.2, so a center at y 0.2 puts their bottom at y 0, the
                // height of the ground plane's origin.
                p.Y = 0.2f;

                var item = new sdfPrimitive(sdfType.BOX, new System3D(p), new Vector3(0.2f, 0.2f, 0.2f));
                item.key = "item";
                item.color = new Vector3(1, 0, 0);
                world.addItem(item);
                statics.Add(item);

                collectibles.Add(item, "red item");

            }

            // ground plane
            sdfPrimitive gnd = new sdfPrimitive(sdfType.PLANE, new System3D(0, 0, 0), new Vector3(1000, 1, 1000));
            gnd.key = "ground";
            world.addItem(gnd);
            statics.Add(gnd);

        }

        /// <summary>
        /// Planes become a quad turned 90 degrees about X, sized twice their X and Z radii (2000 by
        /// 2000 here); other shapes become boxes twice their radii.
        /// </summary>
        void drawStaticPrimitives() {
            gfxLines.clear();

            foreach(var prim in statics) {
                if (prim.type == sdfType.PLANE) {
                    gfxLines.drawTexQuad(prim.sys.rotated(90, 0, 0), prim.radii.X * 2, prim.radii.Z * 2, new Vector4(prim.color, 1));
                }
                else {
                    gfxLines.drawBox(prim.sys, prim.radii.X * 2, prim.radii.Y * 2, prim.radii.Z * 2, new Vector4(prim.color, 1));
                }
            }            

            sceneDirty = false;
        }

        /// <summary>
        /// Removes the entity from the world and from every list and map that can hold it, then
        /// asks for a redraw.
        /// </summary>
        void killEntity(sdfPrimitive sdf) {
            world.killItem(sdf);
            if (statics.Contains(sdf)) {
                statics.Remove(sdf);
            }
            if (collectibles.ContainsKey(sdf)) {
                collectibles.Remove(sdf);
            }
            if (triggers.ContainsKey(sdf)) {
                triggers.Remove(sdf);
            }
            
            sceneDirty = true;
        }

        public override void mainloop(Rect viewport, InputData input){

            // find player dyn item, update cam
            foreach (var kv in world.dynamics) {
                sdfPrimitive sdf = kv.Key;

                if (sdf.key != "player") {
                    continue;
                }

                // The camera takes the player's pose and moves by input while the window has
                // focus; the result goes back to the player, flagged dirty for the physics step.
                cam.sys.copyFrom(sdf.sys);
                cam.update(((NativeWindow)window).Focused, input);
                sdf.sys.copyFrom(cam.sys);
                sdf.dirty = true;

                // temp mcollective picking test
                if (input.mClick) {
                    // The player is switched off only for this pick, so the ray cast from its
                    // position does not report it.
                    sdf.active = false;
                    world.sdfCollection.members.Clear();
                    Ray3D ray = view.screenRay(input.mpos);
                    // Gathers the primitives in grid cells along 1000 units of the ray into
                    // sdfCollection, which sdfPick then tests, returning a hit or null.
                    world.myHash.gridCast(ray.pos.Xyz, ray.rayAt(1000.0f).Xyz, world.sdfCollection);

                    float dist;
                    sdfPrimitive found = world.sdfCollection.sdfPick(ray, 1000, 0, out dist);

                    if (found != null) {
                        Console.WriteLine("klick " + found.key);
                    }
                    else {
                        Console.WriteLine("klick [nothing]");
                    }

                    sdf.active = true;
                }
            }

            // update physics
            world.findCollisions();



            // check for collisions
            foreach (var collEvent in world.collisions.Values){
                // Keys join both primitives' key strings with the player first; the printed count
                // is taken before removal, so 10 items print "remaining 9".
                if (collEvent.keys == "player:item" && collEvent.state == CollState.ENTER) {
                    if (collectibles.TryGetValue(collEvent.opponent, out string name)) {
                        Console.WriteLine("item " + name + " (remaining " + (collectibles.Count-1) + ")");
                    }
                    killEntity(collEvent.opponent);
                }
                if (collEvent.keys == "player:trigger"){
                    // Both first contact and continued contact are reported.
                    if (collEvent.state == CollState.ENTER || collEvent.state == CollState.TOUCH){
                        if (triggers.TryGetValue(collEvent.opponent, out string name)) {
                            Console.WriteLine("trigger " + name + " " + collEvent.state.ToString());
                        }
                    }
                }
                if (collEvent.keys == "player:box" && collEvent.state == CollState.ENTER) {
                    Console.WriteLine("ouch");
                }
            }

            if (sceneDirty) {
                drawStaticPrimitives();
            }


            // The view uses the camera after it was synced with the player.
            view.resize(viewport, cam.sys);
            
        }


        public override void render(HWRenderer renderer){
            renderer.clearScreen(0.2f);

            renderer.setViewport(view);
            gfxLines.renderTo(renderer);
        }
        
    }
}
