/*
 * Runs a small 2D pursuit demo in which an agent chases a player through random rectangular
 * obstacles held as a signed-distance union. mainloop lays out a toolbar and a canvas each frame,
 * reads the buttons and sliders into fields, and moves the player to the mouse while the canvas is
 * pressed. It then calls bubbleAi, which samples random reachable points near the player or the
 * last place it was seen, steers toward the first one, pushes the agent out of obstacles and
 * records line of sight. The timer, target and speckle fields carry the chase from one frame to
 * the next.
 */
using System;
using System.Collections.Generic;

using OpenTK;

using OTK3.layout;
using OTK3.sdf;
using OTK3._main;


using OTK3.basic;

namespace OTK3._apps
{
    class App12_AI : App
    {
        View3D view = new View3D(-1f, 0.01f, 10000f);

        HWLayer gfxObstacles = new HWLayer(FillMode.Lines);
        HWLayer gfxEntities = new HWLayer(FillMode.Lines);

        System3D player = new System3D(0, 0, 0);
        System3D ai = new System3D(0, 0, 0);

        /// <summary>
        /// Player position from the last frame that had a clear ray. lastVisReached turns true once
        /// the agent is within 10 units of it.
        /// </summary>
        Vector4 lastVis;
        bool lastVisReached;

        /// <summary>
        /// Candidate destinations from the latest sampling; only speckles[0] is steered toward.
        /// </summary>
        List<Vector4> speckles = new List<Vector4>();
        Vector4 currentTarget;
        float currentDist;
        /// <summary>
        /// ti counts down by elapsed time and forces a resample once it drops below zero. maxTi is
        /// the value it is reset to.
        /// </summary>
        float ti;
        float maxTi;
        bool traveling;
        bool speckling;
        bool useLastSeen;
        bool dtest;

        sdfUnion level = new sdfUnion();

        Vector4 colLvl = new Vector4(1, 1, 1, 1);
        Vector4 colAi = new Vector4(1, 0.5f, 0.5f, 1);
        Vector4 colPl = new Vector4(0.3f, 1, 0.3f, 1);
        Vector4 colGrey = new Vector4(0.5f, 0.5f, 0.5f, 1);
        Layout layout = new Layout();
        Random rnd = new Random();

        bool debugRender = true;
        /// <summary>
        /// spFocus is a minimum cosine between the heading to the target and the heading to a
        /// candidate, so -0.1 accepts directions up to about 96 degrees off. spRad scales the
        /// sampling square by the agent–target distance, and spNum is the sample count.
        /// </summary>
        float spFocus = -0.1f;
        float spRad = 1.2f;
        float spNum = 150;
        string aiType = "bubble";
        public App12_AI()
        {
            gfxEntities.blend = BlendFunc.Alpha;
            gfxEntities.lineWidth = 3;

            createLevel();
        }
        private void createLevel()
        {
            title = "local heuristic pathfinder";
            level.members.Clear();
            gfxObstacles.clear();

            float dist = 500;
            float rdist = 150;
            // Makes twenty rectangles with x and y in [-500, 500) and width and height in [20,
            // 170). The same values feed both the distance field and the drawn box.
            for (int i = 0; i < 20; i++)
            {
                sdfRect rect = new sdfRect((float)rnd.NextDouble() * dist * 2 - dist, (float)rnd.NextDouble() * dist * 2 - dist, (float)rnd.NextDouble() * rdist + 20, (float)rnd.NextDouble() * rdist + 20);
                level.members.Add(rect);
                gfxObstacles.drawBox(new System3D(rect.x, rect.y, 0), rect.w, rect.h, 0, colLvl);
            }

            lastVis = new Vector4();
            speckles = new List<Vector4>();
            currentTarget = new Vector4();
        }
        /// <summary>
        /// Appends to the list without clearing it, so the caller empties it first. Each candidate
        /// is the target plus an offset of up to dist on x and y. It is kept when it lies inside
        /// the focus cone and castRay from origin with radius r returns 1, the value bubbleAi also
        /// treats as a clear sight line. If origin equals target, dir has zero length and its NaN
        /// components make every focus test fail, so nothing is added.
        /// </summary>
        private void createSpeckles(Vector4 origin, Vector4 target, float dist, float r)
        {
            

            Vector4 dDir = target - origin;
            Vector4 dir = dDir.Normalized();
            
            // spNum is a float, so a slider value of 150.5 gives 151 iterations.
            for (int i = 0; i < spNum; i++)
            {
                Vector4 dest = target + new Vector4((float)rnd.NextDouble() * dist * 2 - dist, (float)rnd.NextDouble() * dist * 2 - dist, 0, 1);
                dDir = dest - origin;
                Vector4 nDir = dDir.Normalized();
                
                float df = Vector3.Dot(dir.Xyz, nDir.Xyz);
                if (df >= spFocus && level.castRay(origin, dest, r) == 1)
                {
                    speckles.Add(dest);
                }
            }
        }
        public override void mainloop(Rect viewport, InputData input)
        {
            
            layout.clear(viewport);
            layout.divideH("", "lt.|main:canvas.....", 40);
            layout.divideV("lt", "toolbox:title-|tools:frame.", 0);
            layout.divideV("tools", "debug:button-|travel:button-|useLastSeen:button-|focus:hSlider-|rad:hSlider-|num:hSlider-|time:hSlider-|-|dtest:button-|new level:button-|.", 4);

            layout.processSurface(input);

            for (int i = 0; i < layout.spots.Count; i++)
            {
                Hotspot spot = layout.spots[i];
                if (spot.name == "new level" && spot.click)
                {
                    createLevel();
                }
                if (spot.name == "debug")
                {
                    debugRender = spot.checkbox(debugRender);
                }
                if (spot.name == "dtest")
                {
                    dtest = spot.checkbox(dtest);
                }
                if (spot.name == "useLastSeen")
                {
                    useLastSeen = spot.checkbox(useLastSeen);
                }
                if (spot.name == "speckles")
                {
                    speckling = spot.checkbox(speckling);
                }
                if (spot.name == "travel")
                {
                    // Copies the button's down state every frame, so with debug rendering on the
                    // agent moves only while travel reports down.
                    traveling = spot.down;
                }
                if (spot.name == "focus")
                {
                    spFocus = spot.hSlider(spFocus, -1, 1, "focus",0);
                }
                if (spot.name == "rad")
                {
                    spRad = spot.hSlider(spRad, 0, 5, "radius", 0);
                }
                if (spot.name == "num")
                {
                    spNum = spot.hSlider(spNum, 1f, 200, "num", 0);
                }

                if (spot.name == "time")
                {
                    maxTi = spot.hSlider(maxTi, 0, 10, "time", 0);
                }
        
                if (spot.name == "main")
                {
                    // The resample timer runs only while the canvas spot is processed.
                    ti -= (float)spot.input.elapsed;

                // Pins the agent to the z = 0 plane before it is drawn or moved.
                ai.mat.Row3.Z = 0;


                    view.resize(spot.rect);

                    gfxEntities.clear();

                    // Converts the mouse position into world coordinates of the canvas view, used
                    // both to place the player and for the distance test.
                    Vector4 mwpos = view.spaceCoords(new Vector4(spot.input.mpos.X, spot.input.mpos.Y, 1, 1));

                


                    if (spot.down)
                    {
                        player.mat.Row3 = new Vector4(mwpos.X, mwpos.Y, 0, 1);
                    }
                    


                    gfxEntities.drawBox(player, 20, 20, 0, colPl);
                    gfxEntities.drawBox(ai, 20, 20, 0, colAi);

                    if (dtest)
                    {
                        gfxEntities.color(new Vector4(1, 1, 1, 1));
                        // Shows the level's distance value at the mouse as a circle radius.
                        gfxEntities.drawCircleZ(mwpos, level.distance(mwpos, 0), 1);
                    }

                    if (aiType == "bubble")
                        bubbleAi();
                    if (aiType == "trail")
                        trailAi();
                }
             
            }

            guiView.resize(viewport);

            guiRenderer.clear();
            guiRenderer.draw(layout.spots);


        }
        private void bubbleAi()
        {
            Vector4 ait = ai.mat.Row3;
            Vector4 plt = player.mat.Row3;
            // The sampling half-width grows with separation: 200 units apart with spRad 1.2 gives
            // 240, so candidates fall within ±240 of the target on each axis.
            float visibleRad = (ait - plt).Length * spRad;
            
            if (useLastSeen && !lastVisReached)
            {
                visibleRad = (ait - lastVis).Length * spRad;
            }

            if ((ait - lastVis).Length < 10)
            {
                lastVisReached = true;
            }


            speckling = false;
            // Resample when there are no candidates, when the timer has run out, or when the agent
            // is closer to its smoothed target than half the distance measured at the last
            // sampling (100 then means resampling inside 50). With maxTi 0, this happens on every
            // frame with positive elapsed time.
            if (speckles.Count == 0 || ti < 0 || (ait - currentTarget).Length < currentDist * 0.5)
            {
                speckling = true;
            }

            if (speckling)
            {
                speckles.Clear();

                // The last-seen point is the goal only until it is reached. After that, and
                // whenever the option is off, candidates surround the player.
                if (useLastSeen)
                {
                    if (!lastVisReached)
                    {
                        createSpeckles(ait, lastVis, visibleRad, 15);
                    }
                    else
                    {
                        createSpeckles(ait, plt, visibleRad, 15);
                    }
                }
                else
                {
                    createSpeckles(ait, plt, visibleRad, 15);
                }


                ti = maxTi;

                if (speckles.Count > 0)
                {
                    // Only the first candidate is measured, and currentTarget is left as is here.
                    // The half-distance test therefore compares the smoothed target against this
                    // new length.
                    currentDist = (ait - speckles[0]).Length;
                }
                    
            }

            if (traveling || !debugRender) // if debugRendering is off, the AI should just move
            {
                if (speckles.Count > 0)
                {
                    // Moves the target 10% of the way to the first candidate each frame: from
                    // (0,0) toward (100,0) it goes to 10, then 19, then 27.1.
                    currentTarget = (currentTarget * 0.9f) + (0.1f * speckles[0]);
                }
                
                Vector4 dDist = currentTarget - ai.mat.Row3;
                dDist.Normalize();
                // The step has unit length, so the agent moves one world unit per frame whatever
                // the frame time.
                ai.mat.Row3 += dDist * 1;
            }

            // Anything closer than 16 units to an obstacle counts as overlap. At distance 10,
            // distmod is -6 and the position is offset by the gradient times -6.
            float distmod = level.distance(ai.mat.Row3, 0) - 16;
            if (distmod < 0)
            {
                Vector3 grad = level.getGradient(ai.mat.Row3);
                ai.mat.Row3.Xyz += grad * distmod;
            }

            // When a radius-0 ray to the player returns 1, the last-seen point is refreshed and
            // becomes a fresh goal.
            if (level.castRay(ai.mat.Row3, player.mat.Row3, 0) == 1)
            {
                lastVis = player.mat.Row3;
                lastVisReached = false;
            }

            // Draws candidates as 3-unit boxes, a line to the smoothed target, and a
            // half-transparent square of side 2·visibleRad. The square is centred on the last-seen
            // point or the player, by the same condition used when sampling.
            if (debugRender)
            {
                for (int i = 0; i < speckles.Count; i++)
                {
                    Vector4 p = speckles[i];
                    gfxEntities.drawBox(new System3D(p), 3, 3, 0, new Vector4(colAi.Xyz, 1));
                }

                gfxEntities.color(new Vector4(1, 1, 1, 1));
                gfxEntities.drawLine(ai.mat.Row3, currentTarget);

                if (useLastSeen && !lastVisReached)
                {
                    gfxEntities.drawBox(new System3D(lastVis), 3, 3, 0, colPl);
                    gfxEntities.drawBox(new System3D(lastVis), visibleRad * 2, visibleRad * 2, 0, new Vector4(colAi.Xyz, 0.5f));
                }
                else
                {
                    gfxEntities.drawBox(new System3D(plt), visibleRad * 2, visibleRad * 2, 0, new Vector4(colAi.Xyz, 0.5f));
                }


            }
            else
            {
                if (useLastSeen && !lastVisReached)
                {
                    gfxEntities.drawBox(new System3D(lastVis), 3, 3, 0, colPl);
                }
            }
        }
        private void trailAi()
        {
            for (int i = 0; i < 10; i++)
            {
            }
        }
        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(new Vector4(0.2f, 0.3f, 0.4f, 1));

            guiRenderer.render(guiView, renderer);

            // The GUI is rendered first; the obstacle and entity layers are drawn after it under
            // the canvas view.
            renderer.setViewport(view);
            renderer.drawLayer(gfxObstacles);
            renderer.drawLayer(gfxEntities);
        }
    }
}
