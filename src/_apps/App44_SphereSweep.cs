/*
 * A 2D sphere-sweep collision test. A steerable circle, stored as ECS components, moves inside a
 * 600 by 400 rectangle whose walls are four sdfLine segments joined in an sdfUnion. Each frame,
 * mainloop rebuilds the tool column and reads its controls, redraws the walls and integrates the
 * player velocity. It then sweeps the circle along that velocity with castRay, and on contact it
 * pushes the circle out and reflects its velocity. In stepping mode, physics advances only on
 * frames after a step click. solveTimeStep and collide work against the separate sdfRect and the
 * velocity field instead.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using OTK3.basic;
using OTK3.layout;
using OTK3.logics;
using OTK3.mesh;
using OTK3.move;
using OTK3.sdf;
using OTK3.sound;
using OTK3._main;

namespace OTK3._apps
{
    class App44_SphereSweep : App
    {
        HWLayer gfxLines = new HWLayer(FillMode.Lines);
        View3D view2D = new View3D(-1);
        View3D view = new View3D(0);   //ignore this one
        Vector4 mpos = new Vector4(100, 100, 0, 1);
        ECSWorld world = new ECSWorld();

        ComponentList<PhysComponent> thingies = new ComponentList<PhysComponent>("");
        ComponentList<Steer> players = new ComponentList<Steer>("");
        ECSPhysLoop physLoop = new ECSPhysLoop();

        sdfRect rect = new sdfRect(300, 200, 100, 100);
        sdfLine line = new sdfLine(new Vector4(20, 300, 0, 1), new Vector4(300, 400, 0, 1));
        bool stepping;
        Vector3 velocity;

        sdfUnion levelCollider = new sdfUnion();  //collider for map/world/level

        Layout layout = new Layout();

        /// <summary>
        /// Starts true, so the first frame advances physics.
        /// </summary>
        bool step = true;
        float rad = 10;

        List<Vector4> lines = new List<Vector4>();

        public App44_SphereSweep()
        {
            title = "some phys tests";
            world.components.Add(thingies);

            uint ent = world.newEntity();
            // The first entity gets both a PhysComponent and a Steer, which makes it the player
            // loop's target. The second carries only the level collider as its static SDF.
            thingies.addFor(ent, new PhysComponent(new System3D(0, 0, 0), rad, true));
            players.addFor(ent, new Steer(InputType.CURSORS));

            ent = world.newEntity();

            PhysComponent physo = new PhysComponent(new System3D(0, 0, 0));
            physo.sdfStatic = levelCollider;
            thingies.addFor(ent, physo);

            // Corners at ±300, ±200. Each consecutive pair in lines is one wall segment, used both
            // for drawing and for the collider.
            float w = 300, h = 200;
            lines.Add(new Vector4(-w, -h, 0, 1));
            lines.Add(new Vector4(w, -h, 0, 1));

            lines.Add(new Vector4(w, -h, 0, 1));
            lines.Add(new Vector4(w, h, 0, 1));

            lines.Add(new Vector4(w, h, 0, 1));
            lines.Add(new Vector4(-w, h, 0, 1));

            lines.Add(new Vector4(-w, h, 0, 1));
            lines.Add(new Vector4(-w, -h, 0, 1));

            for (int i = 0; i < lines.Count; i += 2)
            {
                levelCollider.members.Add(new sdfLine(lines[i], lines[i + 1]));
            }
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            this.layout.clear(viewport);
            this.layout.divideH("", ".|tools----", 40);


            this.layout.divideV("tools", "stepping:button-|" +
                 "step:button-|" +
                 "rad:hSlider-|" +
                 ".");

            this.layout.processSurface(input, null);

            foreach (Hotspot spot in this.layout.spots)
            {
                if (spot.name == "stepping") stepping = spot.checkbox(stepping);
                if (spot.name == "step") if (spot.click) step = true;
                // Radius slider ranging from 2 to 20; it is applied to the player each frame, even
                // while paused.
                if (spot.name == "rad") rad = spot.hSlider(rad, 2, 20, spot.name);
            }

            guiRenderer.draw(this.layout.spots);

            guiView.resize(viewport);
            view2D.resize(viewport);

            gfxLines.clear();


            for (int i = 0; i < lines.Count; i += 2)
            {
                gfxLines.drawLine(lines[i], lines[i + 1]);
            }

            // Without stepping, step is forced on every frame. It is cleared at the end of
            // mainloop, so with stepping on, exactly one frame advances per click.
            if (!stepping)
            {
                step = true;
            }
            foreach (uint ent in players.entities)
            {
                PhysComponent thingy;
                if (thingies.tryGetFor(ent, out thingy))
                {
                    thingy.rad = rad;
                    if (step)
                    {
                        Steer mover = players.getFor(ent);

                        mover.update(input);

                        // Velocity loses 1% per step, then gains 0.7 times the steer move; 10
                        // becomes 9.9 plus 0.7 times the move.
                        thingy.velocity = thingy.velocity*0.99f;
                        thingy.velocity.X += mover.moves.X*0.7f;
                        thingy.velocity.Y += mover.moves.Y *0.7f;

                        mover.dim(0.5f, 0f, 1f);
                        // Position is held in Row3 of the matrix and moved before the collision
                        // test, so the sweep below starts from the new position.
                        Vector4 next = new Vector4(thingy.sys.mat.Row3.Xyz + thingy.velocity, 1);
                        thingy.sys.mat.Row3 = next;
                    }
                    gfxLines.drawCircleZ(thingy.sys.Pos, thingy.rad);

                    //try collisions
                    if (thingy.velocity.Length > 0)
                    {
                        Vector4 v0 = thingy.sys.Pos;
                        Vector4 v1 = new Vector4(v0.Xyz + thingy.velocity, 1);
                        float t = 0;
                        // t is used as the fraction along v0 to v1 at which the circle of this
                        // radius meets the walls; values below 1 count as contact.
                        t = levelCollider.castRay(thingy.sys.Pos, v1, thingy.rad);

                        gfxLines.drawLine(thingy.sys.Pos, v1);
                        if (t < 1)
                        {
                            Console.WriteLine(t);
                            if (t == 0)
                            {
                                Console.WriteLine("touch/inside - no ray");
                            }
                            if (t > 0)
                            {
                                // Linear interpolation: t = 0.5 puts the impact halfway between v0
                                // and v1.
                                Vector4 impact = v0 * (1 - t) + v1 * (t);
                                Vector3 n = levelCollider.getGradient(impact);
                                // dist is the component of impact minus v1 along the normal. Half
                                // of it is added to push the circle back toward the impact side.
                                float dist = Vector3.Dot((impact - v1).Xyz, n);
                                thingy.sys.mat.Row3.Xyz += n * dist * 0.5f;
                                // Reflects the velocity about the normal, v - 2n(n·v). With n =
                                // (0,1,0) and v = (3,-4,0), the result is (3,4,0).
                                thingy.velocity -= 2 * n * Vector3.Dot(n, thingy.velocity) * 1;
                            }
                            else
                            {//entered material

                                // Only a non-positive distance at the ray end counts as
                                // penetration; the circle is then moved by half of d along the
                                // gradient at v0.
                                float d = levelCollider.distance(v1, thingy.rad);
                                if (d <= 0)
                                {
                                    Vector3 n = levelCollider.getGradient(v0);
                                    thingy.sys.mat.Row3.Xyz += n * d * 0.5f;

                                    thingy.velocity -= 2 * n * Vector3.Dot(n, thingy.velocity) * 1;
                                }
                            }
                        }
                        // In stepping mode, the predicted end circle is drawn in red; the colour
                        // is reset to white right after.
                        if (stepping)
                        {
                            gfxLines.color(1, 0, 0, 1);
                            gfxLines.drawCircleZ(v1, thingy.rad);
                        }
                        gfxLines.color(1, 1, 1, 1);
                    }
                }
            }
            step = false;
        }

        /// <summary>
        /// Casts from v0 along dir*dist against rect. If t is below 0.1 while the move has a
        /// positive component along the negated gradient at v0, t is raised to 0.1. On a hit, the
        /// end point goes a further rad/dist past t unless that exceeds 1, and the velocity field
        /// is zeroed. Example: dist 50, rad 10 and t 0.4 give tt 0.6.
        /// </summary>
        private Vector4 solveTimeStep(Vector4 v0, Vector3 dir, float dist, float rad, out float t)
        {
            //find the max ray distance

            Vector4 v1 = new Vector4(v0.Xyz + dir * dist, 1);
            t = rect.castRay(v0, v1, rad);

            Vector3 n = -rect.getGradient(v0);

            //unstuck
            if (t < 0.1f && Vector3.Dot(n, v1.Xyz - v0.Xyz) > 0)
            {
                t = 0.1f;
            }
            Vector4 rayend = v1;
            if (t < 1)
            {
                rayend = v0 * (1 - t) + v1 * t;
                float tt = t + rad / dist;
                if (tt > 1) tt = t;
                rayend = v0 * (1 - tt) + v1 * tt;
                velocity *= 0;
            }
            return rayend;
        }

        /// <summary>
        /// Acts only when the distance to rect for this radius is negative. The point then moves by
        /// half of gradient times d, and the full amount is added to velocity. Example: d = -4 with
        /// gradient (1,0,0) moves the point by (-2,0,0).
        /// </summary>
        private Vector4 collide(Vector4 v0, float rad)
        {
            Vector4 v1 = v0;

            //get the closest point
            float d = rect.distance(v0, rad);

            if (d < 0)
            {
                Vector3 ww = rect.getGradient(v1) * d;
                v1.Xyz += ww*0.5f;
                velocity += ww;
                gfxLines.drawLine(v1, new Vector4(v1.Xyz + ww * d * 10, 1));
            }

            return v1;
        }

        public override void render(HWRenderer renderer)
        {
            // The 2D line view is drawn over a grey clear, and the GUI is drawn last, on top.
            renderer.setViewport(view2D);
            renderer.clearScreen(0.3f);
            renderer.drawLayer(gfxLines);

            guiRenderer.render(guiView, renderer);
        }
    }
}
