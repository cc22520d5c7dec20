/*
 * Splits a 960 by 600 floor into rooms through repeated axis-aligned cuts on a 60-unit grid, links
 * the two sides of each cut with doors, and draws the result on the ground plane from a fixed
 * camera. Each P press runs trySplit, which builds a new room list: large rooms are halved, rooms
 * whose cut would be badly proportioned are kept whole, and each parent door goes to the child on
 * its side. redraw then rebuilds the room outlines, randomly inset floor patches, door markers and
 * corridors. drawWay and drawGridLine lay out L-shaped corridors, one 20-unit cell wide, from each
 * door to its room centre. C resets to the single starting room.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3.basic;
using OTK3.move;
using OTK3._main;


namespace OTK3._apps
{
    /// <summary>
    /// A door as a point on a room wall in the y = 0 plane; trySplit gives dir 0 to doors on walls
    /// running along X and dir 1 to doors on walls running along Z.
    /// </summary>
    class mDoor
    {
        public Vector4 pos;
        public int dir;

        /// <summary>
        /// The two coordinates become the vector's X and Z, with Y fixed at 0.
        /// </summary>
        public mDoor(float ax, float az, int dir)
        {
            this.pos = new Vector4(ax, 0, az, 1);
            this.dir = dir;
        }
    }

    /// <summary>
    /// Axis-aligned room in the y = 0 plane with corners a, b, c, d going around from (ax, az).
    /// Width and height elsewhere are b.X - a.X and d.Z - a.Z, so they are positive only when ax
    /// &lt; ex and az &lt; ez.
    /// </summary>
    class mRoom
    {
        public Vector4 a;
        public Vector4 b;
        public Vector4 c;
        public Vector4 d;

        /// <summary>
        /// Doors on this room's walls; a door on a cut is added to both children as separate mDoor
        /// objects.
        /// </summary>
        public List<mDoor> doors = new List<mDoor>();

        public mRoom(float ax, float az, float ex, float ez)
        {
            a = new Vector4(ax, 0, az, 1);
            b = new Vector4(ex, 0, az, 1);
            c = new Vector4(ex, 0, ez, 1);
            d = new Vector4(ax, 0, ez, 1);
        }

        public void addDoor( float ax, float az, int dir)
        {
            doors.Add(new mDoor(ax, az, dir));
        }
    }


    class App56_MazeRooms : App
    {


        private View3D view3D           = new View3D(90, 0.1f, 2000);
        private System3D cam            = new System3D(0, 600, 0, 90, 0, 0);
        private Steer steer             = new Steer(InputType.SIXDOF);

        private HWLayer gfxLines        = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxWalls        = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxGrid         = new HWLayer(FillMode.Lines, BlendFunc.Normal);
        private HWLayer gfxFaces        = new HWLayer(FillMode.Faces, BlendFunc.Normal);

        /// <summary>
        /// Starting room; reset reuses this same instance each time, and trySplit only adds doors
        /// to new rooms, so its door list stays as created.
        /// </summary>
        mRoom room0 = new mRoom(-480, -300, 480, 300);

        List<mRoom> rooms = new List<mRoom>();
        Random rnd = new Random();

        /// <summary>
        /// grid2 is the fine cell size for the background grid, floor insets and corridors; grid is
        /// the coarse step for cut positions and door slots.
        /// </summary>
        float grid2 = 20f;
        float grid = 60;

        public App56_MazeRooms()
        {
            title = "mazegen [P/C]";

            // The background grid is drawn once here and never cleared, with lines every 20 units
            // starting from -480 and -300.
            gfxGrid.clear();
            gfxGrid.color(0.9f, 0.8f, 0.7f, 1);
            for (int i = 0; i < 480*2; i+=(int)grid2)
            {
                gfxGrid.drawLine(new Vector4(i - 480, 0, -300, 1), new Vector4(i - 480, 0, 300, 1));
            }
            for (int i = 0; i < 300*2; i+=(int)grid2)
            {
                gfxGrid.drawLine(new Vector4(-480, 0, i - 300, 1), new Vector4(480, 0, i - 300, 1));
            }


            reset(  );
        }

        private void reset()
        {
            rooms.Clear();
            rooms.Add(room0);

            redraw();
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            // The camera is only handed to the view; it stays at its constructed pose.
            view3D.resize(viewport, cam);

            if (input.keyFire == "C")
            {
                reset(  );
            }

            if (input.keyFire == "P")
            {
                trySplit();
                redraw();
            }
        }

        /// <summary>
        /// Returns a random multiple of grid near [a, e): a uniform value in that range is divided
        /// by grid, rounded to the nearest integer and scaled back. For a = -480, e = 480 and grid
        /// = 60, the quotient lies in [-8, 8) and rounds to -8..8, so the result is -480..480 and
        /// can equal either end.
        /// </summary>
        float rndGridPos(float a, float e, float grid)
        {
            float delta = e - a;
            float offset = ((float)rnd.NextDouble()*delta + a) / grid;
            float n = (float)Math.Round(offset) * grid;
            return n;
        }

        /// <summary>
        /// Builds the next generation of rooms; each room is either replaced by two children or
        /// copied unchanged into rooms2, which then replaces rooms.
        /// </summary>
        void trySplit()
        {
            List<mRoom> rooms2 = new List<mRoom>();

            foreach (var room in rooms)
            {
                var center = (room.a + room.c) * 0.5f;
                var width = room.b.X - room.a.X;
                var height = room.d.Z - room.a.Z;

                // Both candidate cut positions are drawn for every room, though the room's shape
                // decides which one is used.
                var splitVPos = rndGridPos(room.a.X, room.c.X, grid);
                var splitHPos = rndGridPos(room.a.Z, room.c.Z, grid);

                // r and w = 1/r bound each child's side ratio to between 1:5 and 5:1. t is the
                // area a room must exceed to be cut, and chance sets how many extra doors a cut
                // gets per 60-unit cell of its length.
                float m = width * height;
                float r = 5;
                float w = 1 / r;
                float t = 10000;
                float chance = .2f; // chance to add more doors

                if (m > t)
                {

                    // Rooms taller than wide are cut across Z; all others, squares included, are
                    // cut across X.
                    if (height > width)
                    {
                        float a = splitHPos - room.a.Z;
                        float e = (height) - a;

                        // Each child's depth divided by the room width must lie strictly between
                        // 0.2 and 5. A cut on the room edge gives a = 0, which fails ra > w, so an
                        // edge draw leaves the room whole.
                        float ra = a / width;
                        float re = e / width;

                        if (ra > w && ra < r && re > w && re < r)
                        {

                            var roomA = new mRoom(room.a.X, room.a.Z, room.b.X, splitHPos);
                            var roomB = new mRoom(room.a.X, splitHPos, room.c.X, room.c.Z);

                            // Door count along the cut is floor(length / 60 * 0.2) + 1, so a
                            // 600-long cut gets 2 + 1 = 3 doors and any cut under 300 gets one.
                            // The draws are independent, so two doors can land in the same slot.
                            float count = (float)Math.Floor((room.c.X - room.a.X) / grid * chance) + 1;
                            for (int i = 0; i < count; i++)
                            {
                                // Each door sits in the middle of a 60-unit slot: rndGridPos over
                                // a.X..c.X - 60 keeps the slot inside the room, and adding 30
                                // moves to its centre. Both children get the door on the cut line.
                                var dx = rndGridPos(room.a.X, room.c.X - grid, grid)+grid/2;
                                roomA.addDoor(dx, splitHPos, 0);
                                roomB.addDoor(dx, splitHPos, 0);
                            }

                            // Each parent door passes to exactly one child, chosen by which side
                            // of the cut its Z lies on, so doors on the parent's walls stay with
                            // the child that keeps that wall.
                            foreach (var door in room.doors)
                            {
                                if (door.pos.Z < splitHPos)
                                {
                                    roomA.addDoor(door.pos.X, door.pos.Z, door.dir);
                                }
                                else
                                {
                                    roomB.addDoor(door.pos.X, door.pos.Z, door.dir);
                                }

                            }

                            rooms2.Add(roomA);
                            rooms2.Add(roomB);

                        } else {rooms2.Add(room);}

                    } else {

                        float xa = splitVPos - room.a.X;
                        float xe = (width) - xa;

                        // Here the ratio is room height over child width. A cut on an edge gives
                        // zero width, the float division yields infinity and ra < r fails.
                        // Example: room0 cut at x = 120 gives widths 600 and 360, ratios 1 and
                        // about 1.67, both accepted.
                        float ra = height / xa;
                        float re = height / xe;

                        if (ra > w && ra < r && re > w && re < r)
                        {

                            var roomA = new mRoom(room.a.X, room.a.Z, splitVPos, room.c.Z);
                            var roomB = new mRoom(splitVPos, room.a.Z, room.c.X, room.c.Z);

                            // Same door rule along Z: a 600-deep room gets three doors on the cut,
                            // which for room0 sit at slot centres -270..270.
                            float count = (float)Math.Floor((room.c.Z - room.a.Z) / grid * chance) + 1;
                            for (int i = 0; i < count; i++)
                            {
                                var dz = rndGridPos(room.a.Z, room.c.Z - grid, grid)+grid/2;
                                roomA.addDoor(splitVPos, dz, 1);
                                roomB.addDoor(splitVPos, dz, 1);
                            }

                            foreach (var door in room.doors)
                            {
                                if (door.pos.X < splitVPos)
                                {
                                    roomA.addDoor(door.pos.X, door.pos.Z, door.dir);
                                }
                                else
                                {
                                    roomB.addDoor(door.pos.X, door.pos.Z, door.dir);
                                }

                            }

                            rooms2.Add(roomA);
                            rooms2.Add(roomB);

                        } else {rooms2.Add(room);}
                    }
                }

                else {rooms2.Add(room);}
            }
           rooms = rooms2;
        }

        /// <summary>
        /// Rebuilds every room layer from rooms. The floor insets are drawn with new random sizes
        /// on each call, so redrawing the same rooms gives a different result.
        /// </summary>
        void redraw()
        {
            gfxLines.clear();
            gfxFaces.clear();
            gfxWalls.clear();

            foreach (var room in rooms)
            {
                var center = (room.a + room.c) * 0.5f;
                var wideA = room.b - room.a;
                var widthB = room.c - room.d;
                var heightC = room.d - room.a;
                var heightD = center - room.a;

                gfxLines.color(0, 0, 0, 1);
                gfxWalls.color(0.5f, 0.5f, 0.5f, 1);
                // Room outline inset by 2 units so the outlines of neighbouring rooms stay apart;
                // gfxWalls is a line layer, so drawXZQuad draws four edges.
                drawXZQuad(gfxWalls, room.a.X + 2, room.a.Z + 2, room.c.X - 2, room.c.Z - 2);

                gfxLines.color(1, 0, 0, 1);

                // Random inset of 1 to 3 fine cells (20, 40 or 60 units) for the floor patch.
                float count = (float)Math.Floor(rnd.NextDouble() * 3) + 1;

                float dw = grid2 * count;
                float dh = grid2 * count;

                // If the inset would leave less than one fine cell, it drops to 6 units; for
                // example, a 120-wide room with inset 60 leaves 0, so dw becomes 6.
                if (Math.Abs(room.c.X-room.a.X)-(dw*2)<grid2)
                {
                    dw = grid2*0.3f;
                }
                if (Math.Abs(room.c.Z-room.a.Z)-(dh*2)<grid2)
                {
                    dh = grid2*0.3f;
                }

                // p0..p3 are a, b, c, d moved inward by the insets.
                var p0 = new Vector4(room.a.X + dw, 0, room.a.Z + dh, 1);
                var p1 = new Vector4(room.b.X - dw, 0, room.b.Z + dh, 1);
                var p2 = new Vector4(room.c.X - dw, 0, room.c.Z - dh, 1);
                var p3 = new Vector4(room.d.X + dw, 0, room.d.Z - dh, 1);

                gfxFaces.drawQuad(p0, p1, p2, p3, true);

                foreach (var door in room.doors)
                {

                    gfxLines.color(1, 0, 0, 1);
                    gfxLines.drawLine(center, door.pos);


                    gfxFaces.color(1, 1, 1, 1);
                    gfxWalls.color(1, 1, 1, 1);
                    // The door marker is a thin rectangle along its wall: 36 by 2 units for dir 0
                    // and 2 by 36 for dir 1.
                    float ex = (door.dir == 0) ? (grid * 0.3f) : 1;
                    float ey = (door.dir == 0) ? (1) : (grid * 0.3f);

                    drawXZQuad(gfxWalls,door.pos.X - ex, door.pos.Z - ey, door.pos.X + ex, door.pos.Z + ey);

                    // startpos
                    var s = room.c - room.a;
                    var startpos = (room.a + room.c) * 0.5f;

                    // Corridor from the door to the room centre; the door's direction decides
                    // which leg comes first.
                    drawWay( door.pos, startpos, door.dir, 0, 0);
                }
            }
        }

        /// <summary>
        /// Snaps both points to the centres of 20-unit cells with floor(v / 20) * 20 + 10, so -150
        /// stays -150 and 0 becomes 10, then joins them with two straight legs. For dir 0 the path
        /// leaves the door along Z, perpendicular to its wall, and then turns along X; for dir 1 it
        /// leaves along X and then turns along Z.
        /// </summary>
        public void drawWay( Vector4 start, Vector4 end, int dir, float ox, float oz )
        {
            var hs = grid2/2;

            var ix = (float)Math.Floor(start.X / grid2) * grid2 + hs;
            var iz = (float)Math.Floor(start.Z / grid2) * grid2 + hs;
            var ex = (float)Math.Floor(end.X / grid2) * grid2 + hs;
            var ez = (float)Math.Floor(end.Z / grid2) * grid2 + hs;

            if (dir == 0)
            {
                drawGridLine(ix, iz, ix, ez);
                drawGridLine(ix, ez, ex, ez);
            }
            if (dir == 1)
            {
                drawGridLine(ix, iz, ex, iz);
                drawGridLine(ex, iz, ex, ez);
            }
        }

        /// <summary>
        /// Draws one leg as a filled rectangle that spans both cell centres and reaches half a cell
        /// past each, giving a corridor one cell wide; equal endpoints give a single 20 by 20
        /// square. Min and Max make the order of the endpoints irrelevant.
        /// </summary>
        private void drawGridLine( float ax, float az, float ex, float ez )
        {
            float hs = grid2/2;
            float ix = Math.Min(ax,ex);
            float ax2 = Math.Max(ax,ex);
            float iz = Math.Min(az,ez);
            float az2 = Math.Max(az,ez);

            float x0 = ix-hs;
            float x1 = ax2+hs;
            float z0 = iz-hs;
            float z1 = az2+hs;

            var p0 = new Vector4(x0, 0, z0, 1);
            var p1 = new Vector4(x1, 0, z0, 1);
            var p2 = new Vector4(x1, 0, z1, 1);
            var p3 = new Vector4(x0, 0, z1, 1);
            gfxFaces.drawQuad(p0, p1, p2, p3, true);
        }

        /// <summary>
        /// Draws an XZ rectangle in the form the layer supports: four outline edges on a line
        /// layer, one quad on a face layer, and nothing for any other fill mode.
        /// </summary>
        public void drawXZQuad(HWLayer target, float ax, float az, float ex, float ez)
        {

            if (target.fillMode == FillMode.Lines)
            {
                target.drawLine(new Vector4(ax, 0, az, 1), new Vector4(ex, 0, az, 1));
                target.drawLine(new Vector4(ex, 0, az, 1), new Vector4(ex, 0, ez, 1));
                target.drawLine(new Vector4(ex, 0, ez, 1), new Vector4(ax, 0, ez, 1));
                target.drawLine(new Vector4(ax, 0, ez, 1), new Vector4(ax, 0, az, 1));
            }

            else if (target.fillMode == FillMode.Faces)
            {
                target.drawQuad(new Vector4(ax, 0, az, 1), new Vector4(ex, 0, az, 1), new Vector4(ex, 0, ez, 1), new Vector4(ax, 0, ez, 1), true);
            }
        }
        public override void render(HWRenderer renderer)
        {
            renderer.clearScreen(0.8f, 0.7f, 0.6f, true);
            renderer.setViewport(view3D);
            renderer.drawLayer(gfxGrid);
            // Depth testing is switched off for the faces right before they are drawn, on every
            // frame; all of this geometry lies in the y = 0 plane.
            gfxFaces.depthTest = false;
            renderer.drawLayer(gfxFaces);
            renderer.drawLayer(gfxWalls);
            renderer.drawLayer(gfxLines);
        }
    }
}
