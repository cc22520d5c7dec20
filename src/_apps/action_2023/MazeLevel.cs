/*
 * Builds a random maze floor plan by cutting rectangular rooms with wall strips, then works out
 * wall heights, neighbours and openings. reset drives it all: it seeds noise, starts from one
 * room, runs subdiv passes of trySplitLevel, optionally adds outer walls, calls adjustWall2 on
 * every wall and counts connecting walls per room. trySplitLevel picks a splitter per room and
 * hands it to trySplitRoom, which uses split both to halve the room and to cut every existing wall
 * the splitter meets. All randomness comes from the one noise stream, so the call order fixes the
 * maze for a given seed.
 */
using OTK3._main;

using OTK3.math;

using OTK3.sdf;

using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;


namespace OTK3._apps.action_2023;

internal class MazeLevel {
    public Noise noise = new(125);
    public List<MazeRoom> rooms = new();
    public List<MazeRoom> walls = new();
    public List<MazeRoom> pillars = new();
    private Vector3 wht = new Vector3(1, 1, 1) * 1f;
    private Vector3 red = new Vector3(1, 0.5f, 0.5f) * 0.7f;
    private Vector3 blu = new Vector3(0.5f, 0.5f, 1) * 0.5f;
    private Vector3 gry = new Vector3(1, 1, 1) * 0.4f;
    private Vector3 yel = new Vector3(1, 1, 0) * 0.7f;
    public bool dirty = false;
    public uint seed;

    public float doorW = 3;
    float minR = 1;
    public float subdiv;
    /// <summary>
    /// Floor step per split: the first half rises by roomDiff above its parent, the second by twice
    /// that.
    /// </summary>
    public float roomDiff = 0.5f;
    public float maxRoomH = 15;
    public float minRoomH = 5;

    public float optionalDoors = 0.1f;
    public float Width;
    public float Height;
    /// <summary>
    /// A converted wall keeps stairs only when its draw is not above this value, so at 0 only a
    /// draw of exactly 0 keeps them.
    /// </summary>
    public float additionalStairs = 0;
    public bool outerWalls = true;

    public MazeLevel(uint seed, int subdiv, float Width, float Height) {
        // Overrides the 0.4 initializer, so gry walls come out near-white.
        gry = wht * 0.95f;
        this.seed = seed;
        this.subdiv = subdiv;
        this.Width = Width;
        this.Height = Height;
    }

    public void reset() {
        float minDist = 1.0f;
        // With doorW 3 this gives minR 5, the least distance a splitter keeps from a room edge.
        minR = minDist * 2 + doorW;
        var outer = Width;
        var outH = Height;
        Console.WriteLine("build maze " + Width + "x" + Height);
        noise = new Noise(seed);
        rooms.Clear();
        walls.Clear();
        pillars.Clear();


        // The start room is 2*Width by 2*Height centred on the origin, e.g. 100x60 for Width 50
        // and Height 30.
        rooms.Add(new MazeRoom(-outer, -outH, outer * 2, outH * 2, wht, "room", ""));
        for (int i = 0; i < subdiv; i++) {
            trySplitLevel();
        }

        // Added after splitting, so no split ever cuts them; each is a 1-unit strip lying just
        // outside the start room.
        if (outerWalls) {
            walls.Add(new MazeRoom(-outer, outH, outer * 2, 1, wht, "outer", "H"));

            walls.Add(new MazeRoom(-outer, -outH - 1, outer * 2, 1, wht, "outer", "H"));

            walls.Add(new MazeRoom(-outer - 1, -outH, 1, outH * 2, wht, "outer", "V"));

            walls.Add(new MazeRoom(outer, -outH, 1, outH * 2, wht, "outer", "V"));
        }

        Console.WriteLine(rooms.Count);
        Console.WriteLine(walls.Count);
        var minFloor = float.MaxValue;
        var maxFloor = float.MinValue;
        foreach (var r in rooms) {
            minFloor = Math.Min(minFloor, r.floorLevel);
            maxFloor = Math.Max(maxFloor, r.floorLevel);
        }

        // Shifts floors so the lowest room sits at -0.25; e.g. floors 0.5..2.0 become -0.25..1.25.
        if (outerWalls == false) {
            foreach (var r in rooms) {
                r.floorLevel = r.floorLevel - minFloor - 0.25f;
            }
        }


        foreach (var w in walls) {
            adjustWall2(w);
        }

        // Counts the wallH/wallV walls reached by the room inflated by 0.1, so walls that only
        // share an edge count. This runs before the block conversion below and numOpenWalls runs
        // after it, so only numOpenWalls includes converted walls.
        foreach (var r in rooms) {
            var inflRect = r.rect.inflated(0.1f, 0.1f);
            r.numPortals = 0;
            foreach (var ww in walls) {
                var clipRect = ww.rect.clipBy(inflRect);
                if (clipRect.Width > 0 || clipRect.Height > 0) {
                    if (ww.type == "wallV" || ww.type == "wallH") {
                        r.numPortals++;
                    }
                }
            }
        }


        // With chance optionalDoors a blockH/blockV wall turns back into wallH/wallV and is dimmed
        // by 10%; walls not converted keep stairs true.
        foreach (var w in walls) {
            w.stairs = true;

            if (noise.NextFloat() > 1f - optionalDoors) {
                if (w.type == "blockH") {
                    w.type = "wallH";
                    w.stairs = noise.NextFloat() > additionalStairs ? false : true;
                    w.color *= 0.9f;
                }
                else if (w.type == "blockV") {
                    w.type = "wallV";
                    w.stairs = noise.NextFloat() > additionalStairs ? false : true;
                    w.color *= 0.9f;
                }
            }
        }

        foreach (var r in rooms) {
            var inflRect = r.rect.inflated(0.1f, 0.1f);
            r.numOpenWalls = 0;
            foreach (var ww in walls) {
                var clipRect = ww.rect.clipBy(inflRect);
                if (clipRect.Width > 0 || clipRect.Height > 0) {
                    if (ww.type == "wallV" || ww.type == "wallH") {
                        r.numOpenWalls++;
                    }
                }
            }
        }

        dirty = true;
    }


    /// <summary>
    /// With no rooms the list access throws.
    /// </summary>
    public MazeRoom getAnyRoom() {
        var randomIndex = (int)Math.Floor(noise.NextFloat() * rooms.Count);
        return rooms[randomIndex];
    }


    /// <summary>
    /// Links a wall to its neighbour rooms and takes its vertical extent from theirs; a room counts
    /// as touching when its clipBy result against the wall inflated by 0.1 is non-empty in either
    /// direction.
    /// </summary>
    public void adjustWall2(MazeRoom wall) {
        var inflRect2 = wall.rect.inflated(0.1f, 0.1f);

        foreach (var r in rooms) {
            var clipRect = r.rect.clipBy(inflRect2);
            if (clipRect.Width > 0 || clipRect.Height > 0) {
                wall.height = Math.Max(wall.height, r.height);


                if (wall.type != "outer") {
                    if (wall.dir == "H") {
                        // r1 is the room ending where the wall begins (lower Y for H walls, lower
                        // X for V walls) and r2 the room starting where it ends; with several
                        // matches the last room in the list wins.
                        if (Math.Abs(r.rect.Y + r.rect.Height - wall.rect.Y) < 0.01f) {
                            wall.r1 = r;
                        }

                        if (Math.Abs(r.rect.Y - (wall.rect.Y + wall.rect.Height)) < 0.01f) {
                            wall.r2 = r;
                        }
                    }

                    if (wall.dir == "V") {
                        if (Math.Abs(r.rect.X + r.rect.Width - wall.rect.X) < 0.01f) {
                            wall.r1 = r;
                        }

                        if (Math.Abs(r.rect.X - (wall.rect.X + wall.rect.Width)) < 0.01f) {
                            wall.r2 = r;
                        }
                    }
                }
            }
        }

        // Replaces the height set above; a missing neighbour counts as floor 0 and top 0. E.g. r1
        // floor 0.5 height 5 and r2 floor 1.0 height 8 give floor 0.5 and height 9 - 0.5 = 8.5.
        if (wall.type != "pillar" && wall.type != "outer") {
            var fl1 = 0f;
            var fl2 = 0f;
            var hei1 = 0f;
            var hei2 = 0f;
            wall.floorLevel = 0;
            if (wall.r1 != null) {
                fl1 = wall.r1.floorLevel;
                hei1 = fl1 + wall.r1.height;
            }

            if (wall.r2 != null) {
                fl2 = wall.r2.floorLevel;
                hei2 = fl2 + wall.r2.height;
            }


            wall.floorLevel = Math.Min(fl1, fl2);
            wall.height = Math.Max(hei1, hei2) - wall.floorLevel;
        }
        else {
            // Pillars and outer walls stand 5 above the tallest touching room; pillars have dir O,
            // so they never get r1 or r2.
            wall.height += 5;
        }
    }

    public void trySplitLevel() {
        List<MazeRoom> newRooms = new();
        foreach (var r in rooms) {
            var marginPercent = 0.01f;
            var len = marginPercent * 0.1f;
            // proportion ends as 0 for rooms wider than tall and 1 for square or taller rooms of
            // non-zero width: W/H 2 gives -0.5, 0.25, then 0; W/H 0.5 gives 0.75, then 1. Against
            // the draw below, 0 picks a vertical splitter unless the draw is 0 or less and 1 picks
            // horizontal unless it exceeds 1, so the longer dimension is the one divided.
            var proportion = r.rect.Width / r.rect.Height;
            if (proportion > 1) proportion = -1 / proportion;
            proportion = proportion * 0.5f + 0.5f;
            if (proportion < 0.5f) proportion = 0;
            if (proportion > 0.5f) proportion = 1;

            MazeRoom splitter = new MazeRoom(r.rect, gry, "wall", "");
            float possible = -1;
            if (proportion < noise.NextFloat()) {
                var d = splitter.rect.Width;
                var slw = noise.NextFloat() * (d * marginPercent) + 1 + d * len;
                slw += noise.NextFloat() * 2;
                // possible is the length left after the splitter and minR on each side; the offset
                // is floor(noise*possible + minR). With d 100, minR 5 and slw 2, possible is 88
                // and the offset falls in 5..92. Rooms where possible is 0 or less stay whole.
                possible = splitter.rect.Width - minR * 2 - slw;
                splitter.rect.X += (float)Math.Floor(noise.NextFloat() * possible + minR);
                splitter.rect.Width = slw;


                splitter.type = "wallV";
                splitter.dir = "V";
                splitter.color = blu;
            }
            else {
                float d = splitter.rect.Height;
                var slw =
                    noise.NextFloat() * (d * marginPercent) + 1 +
                    d * len;
                slw += noise.NextFloat() * 2;
                possible = splitter.rect.Height - minR * 2 - slw;
                splitter.rect.Y += (float)Math.Floor(noise.NextFloat() * possible + minR);
                splitter.rect.Height = slw;

                splitter.type = "wallH";
                splitter.dir = "H";
                splitter.color = red;
            }


            if (possible > 0) {
                trySplitRoom(r, splitter, newRooms);
            }
            else {
                newRooms.Add(r);
            }
        }

        // walls, unlike rooms, is replaced by each successful trySplitRoom during the pass, so
        // later splits in the same pass see earlier cuts.
        rooms = newRooms;
    }

    /// <summary>
    /// Commits a split only if every wall the splitter meets can be cut; otherwise the room passes
    /// on unchanged and walls stays as it was.
    /// </summary>
    private void trySplitRoom(MazeRoom room, MazeRoom splitterIn, List<MazeRoom> newRooms) {
        MazeRoom nr1 = null;
        MazeRoom nr2 = null;
        MazeRoom mid = null;
        var splitter = new MazeRoom(room.rect.clipBy(splitterIn.rect), splitterIn.color, splitterIn.type, splitterIn.dir);
        var destr = split(room, splitter, out nr1, out nr2, out mid);
        if (nr1.rect.degenerated2(minR, minR) || nr2.rect.degenerated2(minR, minR)) mid = null;
        // Halves thinner than 1:10 either way are refused.
        if ((nr1.rect.Width / nr1.rect.Height) < 0.1f || (nr1.rect.Height / nr1.rect.Width) < 0.1f) mid = null;
        if ((nr2.rect.Width / nr2.rect.Height) < 0.1f || (nr2.rect.Height / nr2.rect.Width) < 0.1f) mid = null;

        if (mid == null) {
            newRooms.Add(room);
            return;
        }


        var hf = maxRoomH - minRoomH;
        // noise^5 biases the new height toward minRoomH: a draw of 0.5 gives 0.03125*10 + 5, about
        // 5.31. The other half has MazeRoom's default height 5, since split copies no height.
        if (noise.NextFloat() > 0.5f) {
            nr1.height = (float)(Math.Pow(noise.NextFloat(), 5) * hf + minRoomH);
        }
        else {
            nr2.height = (float)(Math.Pow(noise.NextFloat(), 5) * hf + minRoomH);
        }

        bool ok = true;
        MazeRoom wwA = null;
        MazeRoom wwB = null;
        MazeRoom wwMid = null;
        var newWalls = new List<MazeRoom>();
        // Walls sharing an edge with the room are cut too: a V wall beside it overlaps a
        // horizontal splitter with zero width but positive height, so split breaks it where the
        // new wall meets it.
        foreach (var w in walls) {
            destr = split(w, splitter, out wwA, out wwB, out wwMid);

            if (wwA == null || wwB == null) wwMid = null;
            else if (wwA.rect.degenerated(0.001f) || wwB.rect.degenerated(0.001f)) wwMid = null;

            // A wall that overlaps the splitter but can't be cut cleanly abandons the whole split.
            if (wwMid == null) {
                if (destr.Width != 0 || destr.Height != 0) ok = false;
                else newWalls.Add(w);
            }


            else {
                var searchD = splitterIn.dir == "H" ? splitterIn.rect.Height : splitterIn.rect.Width;
                var cut1 = wwA.rect.degenerated2(searchD, minR);
                var cut2 = wwB.rect.degenerated2(searchD, minR);
                if (cut1) wwA.type = "fixed";
                if (cut2) wwB.type = "fixed";
                if (cut1 && cut2) ok = false;
                else {
                    // The junction piece becomes a pillar; when both parts are usable, one random
                    // part of a former wallH/wallV becomes a grey block.
                    wwMid.type = "pillar";
                    wwMid.dir = "O";
                    wwMid.color = yel;
                    if (!cut1 && !cut2) {
                        var newKind = "";
                        if (w.type == "wallH") newKind = "blockH";
                        else if (w.type == "wallV") newKind = "blockV";
                        if (newKind != "") {
                            if (noise.NextFloat() > 0.5f) {
                                wwA.type = newKind;
                                wwA.color = gry;
                            }
                            else {
                                wwB.type = newKind;
                                wwB.color = gry;
                            }
                        }
                    }


                    // Floors are set only when some wall is cut, so both halves of the wall-less
                    // start room stay at 0. E.g. a parent at 1.0 with roomDiff 0.5 yields 1.5 and
                    // 2.0.
                    nr1.floorLevel = room.floorLevel + roomDiff * 1f;
                    nr2.floorLevel = room.floorLevel + roomDiff * 2f;

                    newWalls.Add(wwA);
                    newWalls.Add(wwB);
                    newWalls.Add(wwMid);
                }
            }
        }

        if (ok == false) {
            newRooms.Add(room);
            return;
        }

        splitter.floorLevel = Math.Min(nr1.floorLevel, nr2.floorLevel);
        splitter.r1 = nr1;
        splitter.r2 = nr2;
        newWalls.Add(splitter);
        walls = newWalls;

        if (nr1 == null || nr2 == null) {
            Console.WriteLine("resulting room is null");
        }

        newRooms.Add(nr1);
        newRooms.Add(nr2);
    }


    /// <summary>
    /// Cuts r1 into the part before the splitter (nr1), after it (nr2) and under it (mid), along Y
    /// for wallH and X for wallV; parts copy colour, type and dir but not height or floor. E.g. Y 0
    /// height 20 with a wallH at Y 8 height 2 gives 0..8, 8..10 and 10..20. If the overlap is empty
    /// or doesn't suit the splitter, all three stay null.
    /// </summary>
    private Rect split(MazeRoom r1, MazeRoom splitter, out MazeRoom nr1, out MazeRoom nr2, out MazeRoom mid) {
        nr1 = null;
        nr2 = null;
        mid = null;
        var destr = r1.rect.clipBy(splitter.rect);
        if (destr.Width == 0 && destr.Height == 0) {
            // ReSharper disable once RedundantJumpStatement
            return destr;
        }
        else if (splitter.type == "wallH" && destr.Height > 0) {
            var wallHeight = splitter.rect.Height;
            var hLeft = splitter.rect.Y - r1.rect.Y;
            var hRight = r1.rect.Height - hLeft - wallHeight;

            var yRight = splitter.rect.Y + wallHeight;
            nr1 = new MazeRoom(r1.rect.X, r1.rect.Y, r1.rect.Width, hLeft, r1.color, r1.type, r1.dir);
            nr2 = new MazeRoom(r1.rect.X, yRight, r1.rect.Width, hRight, r1.color, r1.type, r1.dir);
            mid = new MazeRoom(r1.rect.X, r1.rect.Y + hLeft, r1.rect.Width, wallHeight, r1.color, r1.type, r1.dir);
        }
        else if (splitter.type == "wallV" && destr.Width > 0) {
            var wallWidth = splitter.rect.Width;
            var wLeft = splitter.rect.X - r1.rect.X;
            var wRight = r1.rect.Width - wLeft - wallWidth;

            var xRight = splitter.rect.X + wallWidth;

            nr1 = new MazeRoom(r1.rect.X, r1.rect.Y, wLeft, r1.rect.Height, r1.color, r1.type, r1.dir);
            nr2 = new MazeRoom(xRight, r1.rect.Y, wRight, r1.rect.Height, r1.color, r1.type, r1.dir);
            mid = new MazeRoom(r1.rect.X + wLeft, r1.rect.Y, wallWidth, r1.rect.Height, r1.color, r1.type, r1.dir);
        }

        return destr;
    }
}
