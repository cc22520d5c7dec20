/*
 * Builds a seeded maze level and shows it in 3D. App111_Maze5 turns each MazeRoom into faces and
 * an additive wireframe whenever the level is flagged dirty, and renders them with cube lighting,
 * either opaque or see-through (G key). The C key rebuilds the level with the constructor's
 * settings. App112_Maze6 is a 2D line sketch of a room, a wall and a splitter, with a helper that
 * splits a room's rect in two.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

    
using  OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.move;
using OTK3.shader;
using OTK3.math;

namespace OTK3._apps.action_2023
{
    class App111_Maze5 : App
    {
        /// <summary>
        /// Read by render each frame to choose between see-through additive drawing and normal
        /// opaque drawing.
        /// </summary>
        bool ghosted = false;
        public App111_Maze5()
        {
            title = "mondrian";
            gfxRooms.shader = ExampleShaders.getCubelightShader();
            cubeLight.presetSunnyDay();

            level.seed = 123;
            level.subdiv = 10;
            level.Width = 25;
            level.Height = 50;
            level.reset();
        }
        CubeLight cubeLight = new CubeLight();
        HWLayer gfxRooms = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Add);
        Vector3 wht = new Vector3(1,1,1)*1;
        FlyCam cam = new FlyCam(0, 50, -100);
        View3D view = new View3D(90, 0.1f, 1000f);

        MazeLevel level = new MazeLevel(123, 20, 25, 50 );
        public override void mainloop(Rect viewport, InputData input)
        {
            cam.update(true, input, 0.1f, 0);
            view.resize(viewport, cam.sys);

            if (input.keyFire == "C")
            {
                level.seed = 123;
                level.subdiv = 10;
                level.Width = 25;
                level.Height = 50;
                level.reset();
            }

            if (input.keyFire == "G")
                ghosted = !ghosted;
        }

        /// <summary>
        /// Rebuilds both layers from scratch, rooms first and then walls, and clears level.dirty so
        /// render skips it until the flag is set again. drawRoom draws from level.noise, so this
        /// visiting order fixes which random colours and openings each cell gets.
        /// </summary>
        void redraw()
        {
            gfxRooms.clear();
            gfxLines.clear();

            foreach (MazeRoom room in level.rooms)
                drawRoom(room);
            foreach (MazeRoom wall in level.walls)
                drawRoom(wall);

            Rect r = new Rect(-100, -50, 200, 100);

            level.dirty = false;

        }
        void drawRect(Rect rect, Vector3 col)
        {
            gfxRooms.color(col, 1f);
            if(!rect.degenerated(0.001f))
                gfxRooms.drawRect(rect.inflated(-0.1f, -0.1f), 1);
        }
        /// <summary>
        /// Emits one cell according to room.type: a floor plus an optional ceiling slab for rooms,
        /// full-height boxes for blocks, pillars and fixed cells, split boxes with a lintel for
        /// walls, and a magenta quad for anything else.
        /// </summary>
        void drawRoom(MazeRoom room)
        {
            float h = room.height;
            float doorW = level.doorW;
            float doorH = 3;
            float diag = 0;

            // NextFloat is scaled by 0.1 and 0.9 is added, so a draw of 0.5 gives a grey of 0.95.
            Vector3 doorCol = wht * (level.noise.NextFloat() * 0.1f + 0.9f);
            Vector3 floorCol = wht * 0.85f;

            Rect r = room.rect;

            Vector3 v0 = new Vector3(r.X, 0, r.Y);
            Vector3 v1 = new Vector3(r.X + r.Width, 0, r.Y);
            Vector3 v2 = new Vector3(r.X + r.Width, 0, r.Y + r.Height);
            Vector3 v3 = new Vector3(r.X, 0, r.Y + r.Height);

            Vector3 ceilOffset = new Vector3(0, h - 0.5f, 0);
            Vector3 up = new Vector3(0, h, 0);

            Vector3 c1 = new Vector3(1, 0.5f, 0.5f);
            Vector3 c2 = new Vector3(0.5f, 0.5f, 1f);

            if (room.type == "room")
            {
                drawFloorQuad(v3, v2, v1, v0, floorCol);

                // Wide, low rooms get no ceiling: a 25 by 25 room of height 5 skips both slab
                // quads, while the same room at height 8 gets them. The slab is 0.5 thick, and its
                // underside is wound opposite to its top.
                if (!(room.rect.Width > 20 && room.rect.Height > 20 && room.height < 7))
                {
                    drawFloorQuad(v0 + ceilOffset, v1 + ceilOffset, v2 + ceilOffset, v3 + ceilOffset, doorCol);
                    drawFloorQuad(v3 + up, v2 + up, v1 + up, v0 + up, doorCol);
                }
                
            }
            else if (room.type == "blockH")
                drawRectBox(room.rect.inflated(0, -diag), 0, h, doorCol);
            else if (room.type == "blockV")
                drawRectBox(room.rect.inflated(-diag, 0), 0, h, doorCol);
            else if (room.type == "wallH" || room.type == "wallV")
            {
                // A copy, so rep can shrink and move while room.rect still gives the right edge
                // for placing the second box.
                Rect rep = room.rect.clone();

                bool hasLintel = level.noise.NextFloat() > 0.5f;
                
                drawFloorQuad(v3, v2, v1, v0, floorCol);

                if (level.noise.NextFloat() > 0)
                {
                    bool sep = level.noise.NextFloat() > 0.5f;
                    hasLintel = true;

                    if (room.type == "wallH")
                    {
                        float min = 1.0f;
                        // With sep, the width left after the door is halved between two end boxes:
                        // Width 10 and doorW 4 give w2 = 3, boxes at X..X+3 and X+7..X+10, and a
                        // 4-wide opening; Math.Max keeps each box at least 0.5 wide. Without sep,
                        // each box is min = 1 wide and sits at an end.
                        float w2 = (sep ? Math.Max(min, rep.Width - doorW) : 0) * 0.5f;
                        rep.Width = w2 + (sep ? 0 : min);
                        drawRectBox(rep, 0, h, doorCol);
                        rep.X = room.rect.X + room.rect.Width - w2 - (sep ? 0 : min);
                        drawRectBox(rep, 0, h, doorCol);
                    }
                    if (room.type == "wallV")
                    {
                        float min = 1.0f;
                        // The same split as for wallH, applied along the rect's height.
                        float h2 = (sep ? Math.Max(min, rep.Height - doorW) : 0);
                        if(h2<=0)
                            h2=0;
                        h2*=0.5f;
                        rep.Height = h2 + (sep ? 0 : min);
                        drawRectBox(rep, 0, h, doorCol);
                        rep.Y = room.rect.Y + room.rect.Height - h2 - (sep ? 0 : min);
                        drawRectBox(rep, 0, h, doorCol);
                    }
                }

                // The lintel covers the whole wall rect, from doorH up to h.
                if (hasLintel)
                    drawRectBox(room.rect, doorH, h - doorH, doorCol);
            }
            else if (room.type == "pillar")
                drawRectBox(room.rect.inflated(0, 0), 0, h + 0, doorCol);
            else if (room.type == "fixed")
                drawRectBox(room.rect, 0, h, doorCol);
            else//frame
            {
                drawFloorQuad(v0, v1, v2, v3, new Vector3(1, 0, 1));

                drawFloorQuad(v0, v1, v2, v3, new Vector3(1, 0, 1));
            }
        }
        /// <summary>
        /// Draws a box on rect's footprint that spans heights lvl to lvl + h and is centred at lvl
        /// + h/2; lvl 3 and h 4 give a centre of 5 and a box from 3 to 7. The face layer gets the
        /// colour, with negated dimensions when inverted, while the line layer always gets a white
        /// outline with positive dimensions.
        /// </summary>
        void drawRectBox(Rect rect, float lvl, float h, Vector3 color, bool inverted = false)
        {
            Vector3 c = new Vector3(rect.X + rect.Width * 0.5f, h*0.5f + lvl, rect.Y + rect.Height * 0.5f);
            if (inverted)
                gfxRooms.drawBox(new System3D(c), -rect.Width, -h, -rect.Height, new Vector4(color, 1f), 0, 0, 0);
            else
                gfxRooms.drawBox(new System3D(c), rect.Width, h, rect.Height, new Vector4(color, 1f), 0, 0, 0);

            gfxLines.drawBox(new System3D(c), rect.Width, h, rect.Height, new Vector4(1, 1, 1, 1), 0, 0, 0);
        }
        void drawFloorQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 color)
        {
            gfxRooms.drawQuad(a, b, c, d, color, true);
            gfxLines.drawQuad(a, b, c, d, color, true);
        }
        /// <summary>
        /// Ghost mode draws faces additively without depth test or depth writes, so hidden rooms
        /// show through, and uses exposure 0.1 instead of 0.8.
        /// </summary>
        public override void render(HWRenderer renderer)
        {
            if (ghosted)
            {
                gfxRooms.blend = BlendFunc.Add;
                gfxRooms.depthTest = gfxRooms.depthWrite = false;
                cubeLight.exposure = 0.1f;
            }
            else
            {
                gfxRooms.blend = BlendFunc.Normal;
                gfxRooms.depthTest = gfxRooms.depthWrite = true;
                cubeLight.exposure = 0.8f;
            }

            if (level.dirty)
                redraw();

            renderer.clearScreen(0.2f, true);
            renderer.setViewport(view);
            // The light settings, including the exposure chosen above, go into the room shader
            // before the faces are drawn.
            cubeLight.writeToShader(gfxRooms.shader);
            gfxRooms.renderTo(renderer);
            gfxLines.renderTo(renderer);
        }
    }

    class mRoom2
    {
        public Rect rect;
        public mRoom2(Rect rect)
        {
            this.rect = rect;
        }
    }
    class mWall2
    {
        public Rect rect;
        public mWall2(Rect rect)
        {
            this.rect = rect;
        }
    }
    class App112_Maze6 : App
    {
        HWLayer gfxRooms = new HWLayer(FillMode.Lines, BlendFunc.Add);
        List<mRoom2> rooms = new List<mRoom2>();
        List<mWall2> walls = new List<mWall2>();
        List<Rect> posts = new List<Rect>();
        public App112_Maze6()
        {
            // One 150 by 100 room, a 10-high wall just above it and a splitter at x 30 are all
            // drawn once here; render only replays the layer.
            mRoom2 level = new mRoom2(new Rect(0, 0, 150, 100));
            rooms.Add(level);

            walls.Add(new mWall2(new Rect(0, -10, 150, 10)));

            Rect splitter = new Rect(30, 0, 10, 100);
            drawRect(splitter);
            foreach (mWall2 wall in walls)
                drawRect(wall.rect);
        }

        /// <summary>
        /// Cuts room.rect at splitter.X into full-height left and right parts, ignoring the
        /// splitter's width. It adds both parts and returns true only if each is wider than 10. A
        /// 0..150 room cut at 30 gives widths 30 and 120 (true); a cut at 5 gives 5 and 145 (false,
        /// and result is left untouched).
        /// </summary>
        bool splitRoomV(mRoom2 room, Rect splitter, List<Rect> result)
        {
            //build two rooms from split
            Rect rri = room.rect;
            float lLeft = splitter.X - rri.X;
            float lRight = rri.Width - lLeft;

            Rect nri = new Rect(rri.X, rri.Y, lLeft, rri.Height);
            Rect nhi = new Rect(rri.X + lLeft, rri.Y, lRight, rri.Height);

            if (nri.Width > 10 && nhi.Width>10)
            {
                result.Add(nri);
                result.Add(nhi);
                return true;
            }
            else
                return false;

        }

        void drawRect(Rect rect)
        {
            gfxRooms.drawRect(rect, 1f);
        }
        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.3f, true);
            gfxRooms.renderTo(renderer);
        }
    }
}
