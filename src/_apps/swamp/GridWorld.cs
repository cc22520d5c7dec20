/*
 * Holds named resource grids inside one physics world and turns their collisions into messages.
 * Each grid added through Add gets its own render layers. Its solids and triggers unions are
 * appended to two shared unions, which back two static hulls registered in the constructor next to
 * the player's hull. Each frame, update collects grid items along the view direction. run then
 * tests all hulls, rebuilds messages from collision events of dynamic hulls, and steps the ECS
 * world. renderTo draws each grid with its rise and wind uniforms.
 */
using OpenTK;
using OpenTK.Graphics.ES20;
using OpenTK.Graphics.OpenGL;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using System;
using System.Collections.Generic;

namespace OTK3._apps.swamp {
    /// <summary>
    /// A collision notice parsed from the opponent key. For example, "tree#12" gives item "tree"
    /// and key "12". A key without '#' leaves item empty, and any parts after a second '#' are
    /// ignored.
    /// </summary>
    class Message {
        public string type;
        public string key;
        public string item = "";

        public Message(string type, string keyString) {
            String[] split = keyString.Split('#');
            this.type = type;
            if (split.Length > 1) {
                this.item = split[0];
                this.key = split[1];
            } else {
                this.key = split[0];
            }
        }
    }

    class GridWorld {
        //viewrule-based instance of grid layers
        public uint playerId;
        public List<OTK3.math.RessourceGrid3<OTK3.math.GridItem3>> layers = new List<OTK3.math.RessourceGrid3<OTK3.math.GridItem3>>();       //list of resettable grids            
        public Dictionary<string, OTK3.math.RessourceGrid3<OTK3.math.GridItem3>> layerByName = new Dictionary<string, OTK3.math.RessourceGrid3<OTK3.math.GridItem3>>();       //list of resettable grids            
        private sdfUnion solids;                        //solid items (colliders)
        private sdfUnion triggers;                      //trigger items (colliders that do not solid
        public bool showCollider = false;
        /// <summary>
        /// An 8 by 8 texture, filled white in the constructor and bound as diffuse for every grid
        /// layer.
        /// </summary>
        public HWTexture tex = new HWTexture(8, 8, 4);
        public OTK3._main.HWShader shader = OTK3._apps.swamp.gfx.SwampShader.getItemShader();

        /// <summary>
        /// The constructor replaces this instance with one built on physLoop.hulls.
        /// </summary>
        ECSWorld world = new ECSWorld();

        public ECSPhysLoop physLoop = new ECSPhysLoop();

        public List<Message> messages = new List<Message>();

        public GridWorld() {
            tex.fill(Colors.white);

            //all layers get the same collision components
            this.solids = new sdfUnion();
            this.solids.key = "all";
            this.triggers = new sdfUnion();
            this.triggers.key = "all";

            // Built on physLoop.hulls, so the hulls registered below are the components this world
            // updates.
            world = new ECSWorld(physLoop.hulls);
            playerId = world.newEntity();

            //---init player with collider
            {
                // The player's own hull. It is created with the flag argument true and with report
                // enabled, so its contacts can become messages in run.
                PhysComponent hull = new PhysComponent(new System3D(500, 0, 1055), 0.6f, true);       //comps.player
                hull.report = true;
                physLoop.hulls.addFor(playerId, hull);
            }

            //---init grid world
            {
                //solids component
                {
                    uint id = world.newEntity();
                    PhysComponent hull = new PhysComponent(new System3D(0, 0, 0), -1, false);           //comps.wall
                    // Keeps a reference to the shared union, so solids appended later by Add are
                    // seen by this hull without registering it again.
                    hull.sdfStatic = this.solids;
                    hull.rigidity = 0.7f;
                    physLoop.hulls.addFor(id, hull);
                }

                //triggers component
                {
                    uint id = world.newEntity();
                    PhysComponent hull = new PhysComponent(new System3D(0, 0, 0), -1, false);           //comps.wall
                    hull.sdfStatic = this.triggers;
                    // Triggers report contacts but do not block movement.
                    hull.solid = false;
                    hull.report = true;
                    physLoop.hulls.addFor(id, hull);
                }
            }
        }

        /// <summary>
        /// Returns 1 if any dynamic hull entered a collider during this step, and 0 otherwise.
        /// messages is cleared at the start of each call, so callers must read it before the next
        /// run.
        /// </summary>
        public float run() {
            //...testing
            physLoop.testAll(physLoop.hulls);

            //---collect all events from entities
            PhysComponent hull;
            float touchCount = 0;
            messages.Clear();

            //...loop over events

            foreach (var item in physLoop.collisions) {
                CollisionEvent ev = item.Value;
                // Skips events whose candidate has no hull or a non-dynamic hull. Only events
                // involving such hulls, like the player, produce messages.
                if (physLoop.hulls.tryGetFor(ev.eCandidate, out hull)) {
                    if (hull.dynamic) {
                        String key = ev.keyOpponent;
                        switch (ev.state) {
                            case CollisionState.Enter:
                                touchCount = 1;
                                messages.Add(new Message("enter", key));
                                break;
                        }

                        switch (ev.state) {
                            case CollisionState.Touching:
                                messages.Add(new Message("touching", key));
                                break;
                        }

                        switch (ev.state) {
                            case CollisionState.Leave:
                                messages.Add(new Message("leave", key));
                                break;
                        }
                    }
                }
            }

            //...integrate
            world.update();

            //...return
            return touchCount;
        }

        /// <summary>
        /// Add a new resettable grid layer gfx elements
        /// </summary>
        public RessourceGrid3<GridItem3> Add(uint seed, float cellSize, int viewRad, float regeneration, float density, string name, OTK3.math.RessourceGrid3<GridItem3>.MakeItem handler) {
            // Each grid gets an alpha-blended face layer using the shared item shader, plus a line
            // layer for showing colliders.
            RessourceGrid3<GridItem3> g = new RessourceGrid3<GridItem3>(seed, cellSize, viewRad, regeneration, density, name, handler);
            g.gfx = new HWLayer(OTK3.basic.FillMode.Faces, BlendFunc.Normal);
            g.gfx.blend = BlendFunc.Alpha;
            g.gfx.shader = this.shader;
            g.gfxCollider = new HWLayer(OTK3.basic.FillMode.Lines, BlendFunc.Normal);
            layers.Add(g);
            // Names must be unique, because Dictionary.Add throws on a duplicate key.
            layerByName.Add(name, g);

            // Appending to the shared unions makes the new grid's colliders part of the two static
            // hulls.
            solids.Add(g.solids);
            triggers.Add(g.triggers);
            return g;
        }

        public bool tryGetItem(string layerName, string key, out RessourceGrid3<GridItem3> layer, out GridItem3 item) {
            // Needs its own assignment: if the layer name is missing, the && stops before
            // items.TryGetValue runs.
            item = null;
            return this.layerByName.TryGetValue(layerName, out layer) && layer.items.TryGetValue(key, out item);
        }

        /// <summary>
        /// Returns false when either the layer or the key is missing. killKey runs only for an
        /// existing item.
        /// </summary>
        public bool killItem(string layerName, string key) {
            RessourceGrid3<GridItem3> layer;
            GridItem3 item;
            bool b = this.tryGetItem(layerName, key, out layer, out item);
            if (b) {	   
                layer.killKey(key);
            }
            return b;
        }

        /// <summary>
        /// Update all grids and connect the grid gfx to the physLoop
        /// </summary>
        /// <param name="pos0">Camera position</param>
        /// <param name="dir">Viewing dir of camera</param>
        public void update(Vector4 pos0, Vector4 dir) {
            //update all grids
            foreach (var layer in layers) {
                //collect grid items
                float r = (layer.viewRad - 1) * layer.cellSize;
                // Looks ahead along dir. With viewRad 4 and cellSize 10, the second point lies 30
                // units in front of pos0.
                layer.collect(pos0, pos0 + dir * r, null);
            }
        }

        /// <summary>
        /// Draw the world item-layers to renderer.
        /// </summary>
        /// <param name="renderer">target to draw to</param>
        public void renderTo(OTK3._main.HWRenderer renderer, float windfac) {
            // Every grid's gfx uses the same shader, so rise, wind and diffuse are set right
            // before each layer's draw and overwrite the previous layer's values.
            foreach (var layer in layers) {
                HWLayer gfx = layer.gfx;
                gfx.shader.setVector("rise", layer.rise);
                // Vector4 is a struct, so scaling the copy's X by windfac leaves layer.wind
                // unchanged.
                Vector4 windVect = layer.wind; windVect.X *= windfac;
                gfx.shader.setVector("wind", windVect);
                gfx.shader.setSampler("diffuse", tex);
                renderer.drawLayer(gfx);

                if (this.showCollider) {
                    renderer.drawLayer(layer.gfxCollider);
                }
            }
        }
    }
}
