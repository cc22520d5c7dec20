/*
 * Models maze rooms as four walls and cuts them into smaller rooms. Each MazeRoom2 wall is a
 * MazeWall2 segment: a start point, a unit direction, a length, and a door given as a fraction of
 * that length, or -1 for no door. split adds a grid-snapped dividing wall with its own door,
 * shrinks this room in place and returns the far part as a new room. Doors on the cut walls are
 * re-expressed as fractions of whichever piece now holds them. innerBounds turns a room's door
 * points into a padded rectangle.
 */
using System;
using OpenTK;

namespace OTK3._apps
{
    /// <summary>
    /// Wall piece on the plan: dir 0 runs along X at Y = p, dir 1 along Y at X = p, from a to e.
    /// </summary>
    class MazeWall
    {
        public int dir;
        public float p, a, e;

        public MazeWall(int dir, float p, float a, float e)
        { this.dir = dir; this.p = p; this.a = a; this.e = e; }
    }

    /// <summary>
    /// Plan line from (x0,y0) to (x1,y1).
    /// </summary>
    class wLine
    {
        public Vector4 a, e;

        public wLine(float x0, float y0, float x1, float y1)
        { a = new Vector4(x0, y0, 0, 1); e = new Vector4(x1, y1, 0, 1); }
    }

    class MazeWall2
    {
        public Vector3 pos;
        public Vector3 dir;
        public float len;
        /// <summary>
        /// Door position as a fraction of len measured from pos. A value of -1 means no door, and
        /// split relies on that negative value so door-less walls stay door-less after a cut.
        /// </summary>
        public float door = -1;

        public MazeWall2(Vector3 pos, Vector3 dir, float len)
        { this.pos = pos; this.dir = dir; this.len = len; }

        public MazeWall2 clone()
        { return new MazeWall2(pos, dir, len){ door=door }; }

        public void copyFrom(MazeWall2 w)
        { pos = w.pos; dir = w.dir; len = w.len; door = w.door; }
    }

    class MazeRoom2
    {
        public float x, y, w, h;
        public MazeWall2 lt, rt, up, dn;
        public uint seed;

        /// <summary>
        /// Walls start from the corner (x, y). lt and rt run along +Y with length h, and up and dn
        /// run along +X with length w, so up sits at the smaller Y.
        /// </summary>
        public MazeRoom2(uint seed, float x, float y, float w, float h)
        {
            this.x = x; this.y = y; this.w = w; this.h = h;
            lt = new MazeWall2(new Vector3(x, y, 0), new Vector3(0, 1, 0), h);
            up = new MazeWall2(new Vector3(x, y, 0), new Vector3(1, 0, 0), w);
            rt = new MazeWall2(new Vector3(x + w, y, 0), new Vector3(0, 1, 0), h);
            dn = new MazeWall2(new Vector3(x, y + h, 0), new Vector3(1, 0, 0), w);
            this.seed = seed;
        }

        public MazeRoom2(uint seed, MazeWall2 lt, MazeWall2 up, MazeWall2 rt, MazeWall2 dn)
        {
            this.lt = lt; this.rt = rt; this.up = up; this.dn = dn;
            this.seed = seed;
        }
        public MazeRoom2 clone()
        { return new MazeRoom2(seed, lt.clone(), up.clone(), rt.clone(), dn.clone()); }

        public void copyFrom(MazeRoom2 room)
        { lt.copyFrom(room.lt); rt.copyFrom(room.rt); up.copyFrom(room.up); dn.copyFrom(room.dn); seed = room.seed; }

        /// <summary>
        /// Example: up door at X 40, dn door at X 100, no side doors, lt from Y 0 with length 64. X
        /// spans 40..100, and Y falls back to the centre 32, giving the arguments (32, 24, 76, 16).
        /// </summary>
        public _main.Rect innerBounds()
        {
            var wallInset = 8.0f;
            var wallThick = wallInset*2.0f;

            Vector3 center = new Vector3(up.pos.X + up.len * 0.5f,
                                        lt.pos.Y + lt.len * 0.5f, 0);

            var holesX = new System.Collections.Generic.List<Vector3>();
            var holesY = new System.Collections.Generic.List<Vector3>();
            if (up.door > -1)
                holesX.Add(up.pos + up.dir * up.door * up.len);
            if (dn.door > -1)
                holesX.Add(dn.pos + dn.dir * dn.door * dn.len);

            if (lt.door > -1)
                holesY.Add(lt.pos + lt.dir * lt.door * lt.len);
            if (rt.door > -1)
                holesY.Add(rt.pos + rt.dir * rt.door * rt.len);

            // -1 means no hole seen yet, so the first hole's coordinate replaces it.
            float msx = -1, mex = -1;
            foreach (var hole in holesX)
            { msx = Math.Min(msx == -1 ? hole.X : msx, hole.X); mex = Math.Max(mex == -1 ? hole.X : mex, hole.X); }

            float msy = -1, mey = -1;
            foreach (var hole in holesY)
            { msy = Math.Min(msy == -1 ? hole.Y : msy, hole.Y); mey = Math.Max(mey == -1 ? hole.Y : mey, hole.Y); }

            // An axis with no doors collapses to the room centre, leaving only the 2*wallInset
            // padding on that axis.
            if (msx == -1)
                msx = center.X;

            if (mex == -1)
                mex = center.X;

            if (msy == -1)
                msy = center.Y;

            if (mey == -1)
                mey = center.Y;

            return new _main.Rect(msx - wallInset, msy - wallInset, mex - msx + wallThick, mey - msy + wallThick);
        }

        /// <summary>
        /// Shared by every room with a fixed seed, so the same order of split calls repeats the
        /// same layout.
        /// </summary>
        static private math.Noise noise = new math.Noise(123);
        public MazeRoom2 split(bool vertical, float grid)
        {
            // Random cut position as a fraction of the wall being cut, scaled by 0.8 and offset by
            // 0.1.
            var rndwall = noise.NextFloat() * 0.8f + 0.1f;
            var minSide = 32; //stop splitting if it is gonna be less than this.

            MazeRoom2 ro = null;
            var cl = clone();

            if (vertical)
            {
                // Snaps the cut down to a grid line. Example: up.len 256, grid 32, 0.55 gives
                // 140.8/32 = 4.4, which floors to 4, giving 128/256 = 0.5.
                rndwall = (float)Math.Floor(rndwall * up.len / grid) * grid / up.len;

                var mw = new MazeWall2(Vector3.Lerp(lt.pos, rt.pos, rndwall), new Vector3(0, 1, 0), lt.len);
                mw.door = noise.NextFloat() * 0.8f + 0.1f;
                // Centres the door in a grid cell. Example: lt.len 128, grid 32, 0.3 gives 38.4/32
                // = 1.2, which floors to 1, giving (32+16)/128 = 0.375.
                mw.door = (float)(Math.Floor(mw.door * lt.len / grid) * grid + grid * 0.5f) / lt.len;

                // A door at fraction d becomes d/r on the near piece and (d-r)/(1-r) on the far
                // piece. Example: d 0.75, r 0.5 gives 1.5 (out of range, so -1) and 0.5. A -1 door
                // maps to negatives on both pieces, which become -1.
                var upnd = up.door * (1.0f / rndwall); //wall1 - N - door = 1 - (1-wall1)/(1-N)
                var upnd2 = 1.0f - (1.0f - up.door) / (1.0f - rndwall);

                var dnnd = dn.door * (1.0f / rndwall); //wall1 - N - door =1 - (1-wall1)/(1-N)
                var dnnd2 = 1.0f - (1.0f - dn.door) / (1.0f - rndwall);

                // Built before up and dn are shortened, because its lengths use the full up.len
                // and dn.len.
                ro = new MazeRoom2(123, mw.clone(), new MazeWall2(mw.pos, up.dir, up.len * (1 - rndwall)), rt.clone(), new MazeWall2(mw.pos + mw.dir * mw.len, dn.dir, dn.len * (1 - rndwall)));
                ro.up.door = (upnd2 > 0 && upnd2 < 1) ? upnd2 : -1;
                ro.dn.door = (dnnd2 > 0 && dnnd2 < 1) ? dnnd2 : -1;
                up.len *= rndwall;
                up.door = (upnd > 0 && upnd < 1) ? upnd : -1;
                dn.len *= rndwall;
                dn.door = (dnnd > 0 && dnnd < 1) ? dnnd : -1;
                // This room keeps the near part with the divider as its right wall. ro received a
                // clone, so the two rooms share no wall object.
                rt = mw;
            }
            else
            {
                // Same as the vertical case, but along Y: lt and rt are cut, and mw runs along X.
                rndwall = (float)Math.Floor(rndwall * lt.len / grid) * grid / lt.len;

                var mw = new MazeWall2(Vector3.Lerp(up.pos, dn.pos, rndwall), new Vector3(1, 0, 0), up.len);
                mw.door = noise.NextFloat() * 0.8f + 0.1f;
                mw.door = (float)(Math.Floor(mw.door * up.len / grid) * grid + grid * 0.5f) / up.len;

                var ltnd = lt.door * (1.0f / rndwall); //wall1 - N - door = 1 - (1-wall1)/(1-N)
                var ltnd2 = 1.0f - (1.0f - lt.door) / (1.0f - rndwall);

                var rtnd = rt.door * (1.0f / rndwall); //wall1 - N - door =1 - (1-wall1)/(1-N)
                var rtnd2 = 1.0f - (1.0f - rt.door) / (1.0f - rndwall);

                ro = new MazeRoom2(123, new MazeWall2(mw.pos, lt.dir, lt.len * (1 - rndwall)), mw.clone(), new MazeWall2(mw.pos + mw.dir * mw.len, rt.dir, rt.len * (1 - rndwall)), dn.clone());
                ro.lt.door = (ltnd2 > 0 && ltnd2 < 1) ? ltnd2 : -1;
                ro.rt.door = (rtnd2 > 0 && rtnd2 < 1) ? rtnd2 : -1;
                lt.len *= rndwall;
                lt.door = (ltnd > 0 && ltnd < 1) ? ltnd : -1;
                rt.len *= rndwall;
                rt.door = (rtnd > 0 && rtnd < 1) ? rtnd : -1;
                dn = mw;
            }

            //abort split if walls get too small
            if (up.len < minSide || lt.len < minSide)
            {
                // If the snap gives 0, lengths become 0 and the split is rejected here. copyFrom
                // writes the saved values into the current wall objects, including the one that
                // now is mw, which restores the original geometry.
                ro = null;
                copyFrom(cl);
            }

            if (ro != null)
            {
                if (ro.up.len < minSide || ro.lt.len < minSide)
                {
                    ro = null;
                    copyFrom(cl);
                }
            }

            // null means the room is unchanged. Otherwise this room is the first part and the
            // returned room is the second.
            return ro;
        }
    }

}
