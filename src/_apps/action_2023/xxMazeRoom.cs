/*
 * Builds a maze floor plan by cutting axis-aligned rectangles on the XZ plane into smaller rooms
 * and recording the openings (ways) that link neighbouring rooms. A caller passes a list to
 * trySplit or trySplitx, which appends either the room unchanged or its two halves. The halves
 * take over those parent ways that lie on their edges and gain new ways across the wall between
 * them. Within this code, ways enter a room's list only through tryAddWay, which keeps a way only
 * if it lies on one of the room's walls and is spaced from like ways. Random positions come from
 * the shared static noise source through getRndPos, which signals "no room" with float.MinValue.
 */
using OpenTK;
using OTK3._apps.action_2023;
using OTK3.math;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace OTK3._apps.action_2023
{

    /// <summary>
    /// An opening in a wall, centred at pos and spanning width along that wall; dir "h" marks a
    /// wall of constant X (running along Z) and "v" a wall of constant Z, matching the tests in
    /// tryAddWay.
    /// </summary>
    class xxMazeWay
    {
        public Vector3 pos;
        public string dir;
        /// <summary>
        /// The two rooms the opening joins; trySplitx repoints these to a half when the parent room
        /// is replaced.
        /// </summary>
        public xxMazeRoom a;
        public xxMazeRoom b;
        public float width = 1.0f;

        public xxMazeWay(string dir, Vector3 pos, float width, xxMazeRoom a, xxMazeRoom b)
        {
            this.pos = pos;
            this.width = width;
            this.dir = dir;
            this.a = a;
            this.b = b;
        }
    }

    /// <summary>
    /// An axis-aligned rectangle with corners a (min X, min Z), b, c (max X, max Z) and d in order
    /// around the edge; the constructor sets every corner's Y to 0.
    /// </summary>
    class xxMazeRoom
    {
        public float level;
        public Vector3 a;
        public Vector3 b;
        public Vector3 c;
        public Vector3 d;
        public float height = 6.0f;
        
        public static float wallThickness = 1f;
        /// <summary>
        /// Evaluated once at static initialisation, after wallThickness, so it is 2.5 and does not
        /// follow later changes to wallThickness.
        /// </summary>
        public static float border = wallThickness + 1.5f;
        public static float border2 = 2.2f;
        public List<xxMazeWay> ways = new List<xxMazeWay>();
        /// <summary>
        /// One noise source shared by every room, so the outcome of each split depends on how many
        /// values earlier splits drew.
        /// </summary>
        public static Noise noise = new Noise(678);


        /// <summary>
        /// (ax, ay) is the minimum corner and (ex, ey) the maximum; the y arguments go into Z, and
        /// getWidth and getHeight are only positive when ex &gt; ax and ey &gt; ay.
        /// </summary>
        public xxMazeRoom(float ax, float ay, float ex, float ey)
        {
            a = new Vector3(ax,0, ay);
            b = new Vector3(ex, 0, ay);
            c = new Vector3(ex, 0, ey);
            d = new Vector3(ax, 0, ey);
        }

        /// <summary>
        /// For a room spanning X 0..20 and Z 0..30, an "h" way at X 20, Z 12 is accepted; a later
        /// "h" way at X 20, Z 13.5 is refused because it lies only 1.5 from the first. The Z range
        /// is half-open, so a way at Z 30 belongs to the neighbour above, not to this room.
        /// </summary>
        public bool tryAddWay(xxMazeWay way)
        {
            bool add = false;
            add |= way.dir == "h" && (way.pos.X == a.X || way.pos.X == c.X) && way.pos.Z >= a.Z && way.pos.Z < c.Z;
            add |= way.dir == "v" && (way.pos.Z == a.Z || way.pos.Z == c.Z) && way.pos.X >= a.X && way.pos.X < c.X;
            if (add)
            {
                // Spacing is compared only with ways of the same dir on the same wall line; ways
                // on other walls never block each other.
                foreach (xxMazeWay test in ways)
                {
                    if (test.dir == "v" && way.dir == "v" && test.pos.Z == way.pos.Z)
                    {
                        if (Math.Abs(test.pos.X - way.pos.X) < 2.0f) add = false;
                    }
                    if (test.dir == "h" && way.dir == "h" && test.pos.X == way.pos.X)
                    {
                        if (Math.Abs(test.pos.Z - way.pos.Z) < 2.0f) add = false;
                    }
                }
            }
            if (add) 
            {
                ways.Add(way);
            }

            return add;
        }

        /// <summary>
        /// The parameters a and d hide the corner fields. The result keeps a margin of d plus
        /// wallThickness at each end and snaps to a 0.5 grid. For a 0, e 30, d 10: width is 8, the
        /// range is 11..19, and a noise value of 0.3 gives 13.4, which rounds to 13.5.
        /// </summary>
        float getRndPos(float a, float e, float d)
        {
            float width = e - a - d * 2 - wallThickness * 2;
            if (width < 0) return float.MinValue;

            return ((float)Math.Round(((noise.NextFloat() * width + a + d + wallThickness) / 0.5f)) * 0.5f);
        }

        public float getWidth()
        {
            return c.X - a.X;
        }
        public float getHeight()
        {
            return c.Z - a.Z;
        }

        /// <summary>
        /// Splits across the longer side, or at a random Z when the room is square, with the other
        /// axis at the midpoint. Existing ways are cut at the new wall, and a new way joins the two
        /// halves. When getRndPos finds no room for the wall, this room is added to newRooms
        /// unchanged and false is returned.
        /// </summary>
        public bool trySplit(List<xxMazeRoom> newRooms)
        {

            float width = getWidth();
            float height = getHeight();

            bool horz = width > height;
            bool success = true;
            float splitX = horz ? getRndPos(a.X, c.X, 10 ) : (a.X + c.X) * 0.5f;
            float splitZ = horz ? (a.Z + c.Z) * 0.5f : getRndPos(a.Z, c.Z, 10);
            if (splitX == float.MinValue || splitZ == float.MinValue) { newRooms.Add(this); return false; }
            // The opening spans the full new wall less both wall thicknesses and one more unit;
            // for a wall 20 long, 20 - 2 - 1 gives 17.
            float newWaywidth = (horz ? height : width) - (wallThickness*2.0f)-1.0f;

            xxMazeRoom ma = horz ? new xxMazeRoom(a.X, a.Z, splitX, c.Z) : new xxMazeRoom(a.X, a.Z, c.X, splitZ);
            xxMazeRoom mb = horz ? new xxMazeRoom(splitX, a.Z, c.X, c.Z) : new xxMazeRoom(a.X, splitZ, c.X, c.Z);

            foreach (xxMazeWay way in ways)
            {
                // A way on a wall parallel to the new one is not cut; the half holding that wall
                // takes it.
                if ((way.dir == "h") == horz) { ma.tryAddWay(way); mb.tryAddWay(way); }

                if (horz)
                {
                    if (way.dir == "v")
                    {
                        Console.WriteLine("v");
                        // The span [ax, ex] is cut so that wallThickness + 0.5 stays clear on each
                        // side of splitX, and no part reaches past the way's own ends. For a way
                        // at 15 with width 10 and a split at 18, part A is 6.5 wide at 13.25 and
                        // part B is 0.5 wide at 19.75.
                        float ax = way.pos.X - way.width * 0.5f;
                        float ex = ax + way.width;


                        float left = Math.Min(splitX - wallThickness-0.5f, ex);
                        float right = Math.Max(splitX + wallThickness+0.5f, ax);

                        float wayWidthA = left - ax;
                        Vector3 wayPosA = way.pos; wayPosA.X = (ax + left) * 0.5f;

                        float wayWidthB = ex - right;
                        Vector3 wayPosB = way.pos; wayPosB.X = (right + ex) * 0.5f;

                        Console.WriteLine(ax.ToString() +"/"+ d.ToString() +"/"+ ex.ToString() );
                        Console.WriteLine(wayWidthA.ToString() + "/" + wayWidthB.ToString());
                        Console.WriteLine(wayPosA.X.ToString() + "/" + wayPosB.X.ToString());


                        xxMazeWay wayA = null;
                        xxMazeWay wayB = null;
                        // A piece whose width is zero or less is dropped. Each remaining piece is
                        // offered to both halves, and the half whose X range holds its centre
                        // keeps it.
                        if (wayWidthA > 0)
                        {
                            wayA = new xxMazeWay("v", wayPosA, wayWidthA, way.a, way.b);
                            ma.tryAddWay(wayA);
                            mb.tryAddWay(wayA);
                        }
                        if (wayWidthB > 0)
                        {
                            wayB = new xxMazeWay("v", wayPosB, wayWidthB, way.a, way.b);
                            ma.tryAddWay(wayB);
                            mb.tryAddWay(wayB);
                        }
                    }
                }
                else if (way.dir == "h")
                {
                    Console.WriteLine("h");
                    // Mirrors the "v" case along Z. For a way spanning 10..20 and a split at 30,
                    // top is 20 and bottom is 31.5, so A is the whole way (width 10 at 15) and B,
                    // at -11.5, is dropped.
                    float ay = way.pos.Z - way.width * 0.5f;
                    float ey = ay + way.width;

                    float top = Math.Min(splitZ - wallThickness-0.5f, ey);
                    float bottom = Math.Max(splitZ + wallThickness+0.5f, ay);

                    float wayWidthA = top - ay;
                    Vector3 wayPosA = way.pos; wayPosA.Z = (ay + top) * 0.5f;

                    float wayWidthB = ey - bottom;
                    Vector3 wayPosB = way.pos; wayPosB.Z = (bottom + ey) * 0.5f;

                    Console.WriteLine(ay.ToString() + "/" + d.ToString() + "/" + ey.ToString());
                    Console.WriteLine(wayWidthA.ToString() + "/" + wayWidthB.ToString());
                    Console.WriteLine(wayPosA.Z.ToString() + "/" + wayPosB.Z.ToString());

                    xxMazeWay wayA = null;
                    xxMazeWay wayB = null;
                    if (wayWidthA > 0)
                    {
                        wayA = new xxMazeWay("h", wayPosA, wayWidthA, way.a, way.b);
                        ma.tryAddWay(wayA);
                        mb.tryAddWay(wayA);
                    }
                    if (wayWidthB > 0)
                    {
                        wayB = new xxMazeWay("h", wayPosB, wayWidthB, way.a, way.b);
                        ma.tryAddWay(wayB);
                        mb.tryAddWay(wayB);
                    }
                }
            }

            // The new opening sits on the split line at the midpoint of the other axis, so it lies
            // on an edge of both halves and inside both of their ranges.
            xxMazeWay newWay = horz ? new xxMazeWay("h" , new Vector3(splitX, 0, splitZ), newWaywidth, ma,mb) : new xxMazeWay("v", new Vector3(splitX, 0, splitZ), newWaywidth, ma, mb);
            ma.tryAddWay(newWay);
            mb.tryAddWay(newWay);

            newRooms.Add(ma);
            newRooms.Add(mb);

            // Always true at this point, since the only failure returns earlier.
            return success;
        }


            /// <summary>
            /// Splits the room like trySplit, but keeps a border margin and requires both halves to
            /// be at least 10 on each side. It gives each half a random height, adds up to two
            /// 1-wide openings on the new wall, and hands whole parent ways to the halves instead
            /// of cutting them.
            /// </summary>
            public bool trySplitx(List<xxMazeRoom> newRooms)
            {

                float width = getWidth();
                float height = getHeight();

                bool horz = width > height;
                float splitX = float.MinValue;
                float splitZ = float.MinValue;
                bool success = false;
                success = true;
                // A float.MinValue sentinel is not tested here; it makes one half's extent
                // negative, so the 10-unit check below rejects the split.
                splitX = horz ? getRndPos(a.X, c.X, border) : (a.X + c.X) * 0.5f;
                splitZ = horz ? (a.Z + c.Z) * 0.5f : getRndPos(a.Z, c.Z, border);

                xxMazeRoom ma = null;
                xxMazeRoom mb = null;
                if (success)
                {
                    float minWidth = 10;
                    ma = horz ? new xxMazeRoom(a.X, a.Z, splitX, c.Z) : new xxMazeRoom(a.X, a.Z, c.X, splitZ);
                    mb = horz ? new xxMazeRoom(splitX, a.Z, c.X, c.Z) : new xxMazeRoom(a.X, splitZ, c.X, c.Z);
                    // Splitting a 30 by 20 room at X 8 gives a half only 8 wide, so the split
                    // fails and the room is appended unchanged.
                    if (ma.getWidth() < minWidth || ma.getHeight() < minWidth) success = false;
                    if (mb.getWidth() < minWidth || mb.getHeight() < minWidth) success = false;
                }
                if (success && ma != null && mb != null)
                {
                    float newLevel = level;
                    ma.level = newLevel;
                    mb.level = newLevel;


                    // Each half gets its own height of 3 plus 12 times a noise sample, while level
                    // is copied from the parent.
                    ma.height = noise.NextFloat() * 12 + 3.0f;
                    mb.height = noise.NextFloat() * 12 + 3.0f;

                    int stairs = noise.NextFloat() < 0.3f ? 2 : 1;
                    float units = horz ? height : width;
                    units *= 0.02f;
                    stairs = (int)units + 1;

                    stairs = 2;
                    float pos = horz ? splitZ : splitX;
                    // Places at most two openings. The loop ends early when getRndPos finds no
                    // space and returns the sentinel.
                    while (pos != float.MinValue && stairs > 0)
                    {

                        // The first opening uses the midpoint of the split wall; later ones use
                        // the random positions chosen below. Any opening within 2 of one already
                        // on that wall is refused by both halves and so is lost.
                        xxMazeWay way = horz ? new xxMazeWay("h", new Vector3(splitX, 0, pos), 1.0f, ma, mb) : new xxMazeWay("v", new Vector3(pos, 0, splitZ), 1.0f, ma, mb);
                        way.width = 1.0f;
                        ma.tryAddWay(way);
                        mb.tryAddWay(way);

                        // The margin along the split wall is border2 plus wallThickness. For a
                        // wall from Z 0 to 20, getRndPos picks within 3.2..16.8.
                        pos = !horz ? getRndPos(a.X, c.X, horz ? border : border2) : getRndPos(a.Z, c.Z, horz ? border2 : border);

                        stairs--;
                    }

                    // Each parent way goes whole to the half that accepts its centre, and that
                    // half replaces the parent in the way's room references. A way that no half
                    // accepts is dropped and keeps its old references.
                    foreach (xxMazeWay way in ways)
                    {
                        if (ma.tryAddWay(way))
                        {
                            if (way.a == this) way.a = ma;
                            if (way.b == this) way.b = ma;
                        }
                        if (mb.tryAddWay(way))
                        {
                            if (way.a == this) way.a = mb;
                            if (way.b == this) way.b = mb;
                        }
                    }

                    newRooms.Add(ma);
                    newRooms.Add(mb);
                }
                if (!success) newRooms.Add(this);

                return success;
            }
        }
    }
