/*
 * Turns a MazeLevel into sdf primitives collected in tempSolids. buildLevel2 resets the union and
 * both random sources, then passes every maze wall and room to genArea, which chooses a builder by
 * room type. Walls go through genWall1, which cuts an opening and adds side blocks, footings,
 * optional pillars, a filler above and stairs between the floor levels of the two adjoining rooms.
 * Blocks, pillars and fixed pieces become single boxes with a randomly chosen material, and rooms
 * may get a ceiling and a raised base. Every piece ends in genBox, which places a box in a local
 * frame and stores the material as its key.
 */
using OpenTK;
using OpenTK.Audio.OpenAL;
using OTK3.basic;
using OTK3.math;
using OTK3.sdf;
using System;
using System.Linq;

namespace OTK3._apps.action_2023
{
    class LevelBuilder
    {
        /// <summary>
        /// Two separate generators: noise drives layout decisions and matRnd only material picks,
        /// so material choices don't shift the layout draws.
        /// </summary>
        Noise noise = new Noise(123);
        Noise matRnd = new Noise(123);
        public sdfUnion tempSolids = new sdfUnion();
        public float closedRoofs = 0.9f; //generate ceilings with percentage probability
        public float minDoorWidth = 1.2f;
        public float doorHeight = 2.5f;
        /// <summary>
        /// Walls shorter than maxPillarSpan may get pillars when rndA exceeds 1 - pillarChance; 0.5
        /// means above 0.5.
        /// </summary>
        public float maxPillarSpan = 10;
        public float pillarChance = 0.5f;
        /// <summary>
        /// Copied from the maze on each build; selects "floor" instead of "block" for raised bases
        /// and wall footings.
        /// </summary>
        bool outerWalls = true;

        public LevelBuilder()
        {


        }

        public void buildLevel2(MazeLevel maze, sdfUnion sdfSolids, int numEnemies, int minCrates)
        {
            outerWalls = maze.outerWalls;

            // A new union per build drops the boxes of any earlier build, and both generators are
            // recreated on every call.
            tempSolids = new sdfUnion();

            noise = new Noise(123);
            matRnd = new Noise(123);

            //close edges
            foreach (var wall in maze.walls)
            {
                genArea(wall);
            }

            foreach (var room in maze.rooms)
            {
                genArea(room);
            }

        }

        string byChance(params string[] variations)
        {
            // Scales a random float by the option count and floors it; 0.7 with three options
            // gives index 2.
            var ix = (int)Math.Floor(matRnd.NextFloat() * variations.Length);
            return variations[ix];
        }

        private void genArea(MazeRoom room)
        {
            float wm = 0.2f;
            var floor = room.floorLevel;
            // sys is the rect corner at floor height; sys2 is the opposite X corner turned -90
            // degrees about Y, with width and depth swapped in size2, so vertical walls use the
            // same local X axis as horizontal ones. corrected moves the corner out by wm = 0.2 for
            // pillars, whose size grows by 2*wm on X and Z and by wm on Y.
            var sys = new System3D(room.rect.X, floor, room.rect.Y, 0, 0, 0);
            var sys2 = new System3D(room.rect.X + room.rect.Width, floor, room.rect.Y, 0, -90, 0);
            var corrected = new System3D(room.rect.X-wm, floor, room.rect.Y-wm, 0, 0, 0);
            var size = new Vector3(room.rect.Width, room.height, room.rect.Height);
            var size2 = new Vector3(room.rect.Height, room.height, room.rect.Width);

            if (room.type == "wallH" || room.type == "wallV")
            {
                //upon stairs, select side to be genned
                float side1 = 0, side2 = 0;
                // side1 and side2 are the floor levels of the adjoining rooms, or 0 where a side
                // has none; genWall1 derives steps and stairs from them, and a wall counts as
                // free-standing only when closedRoofs is 0.
                if (room.r1 != null)
                {
                    side1 = room.r1.floorLevel;
                }

                if (room.r2 != null)
                {
                    side2 = room.r2.floorLevel;
                }


                if (room.type == "wallH")
                    genWall1(room.dir, sys, size, side1, side2, room.stairs, closedRoofs == 0);

                if (room.type == "wallV")
                    genWall1(room.dir, sys2, size2, side1, side2, room.stairs, closedRoofs == 0);
            }

            if (room.type == "blockH")
            {
                genBlock1(byChance("painting1", "painting2"), room.dir, sys, size);
            }

            if (room.type == "blockV")
            {
                genBlock1(byChance("painting1", "painting2"), room.dir, sys2, size2);
            }

            if (room.type == "pillar")
            {
                var ph = room.height;
                genBlock1(byChance("qpillar1", "qpillar2", "block"), room.dir, corrected, new Vector3(room.rect.Width + wm * 2, ph + wm, room.rect.Height + wm * 2));
            }

            if (room.type == "fixed")
            {
                genBlock1(byChance("relief1", "wall"), room.dir, sys, size);
            }

            if (room.type == "outer")
            {
                genBlock1("block", room.dir, sys, size);
            }

            if (room.type == "room")
            {
                //decide whether to create a ceiling, depending on level.closedRoofs factor
                float maxDim = closedRoofs * 10;
                bool ceil = noise.NextFloat() < closedRoofs;
                if (room.rect.Width > maxDim && room.rect.Height > maxDim && room.height < closedRoofs * 14)
                {
                    ceil = false;
                }

                if (closedRoofs == 1)
                    ceil = true;

                if (ceil)
                {
                    // A slab 1 unit thick whose top lies at floor + height.
                    var ceilSys = new System3D(room.rect.X, floor + room.height - 1, room.rect.Y);

                    genBox(ceilSys, "ceiling", new Vector3(0, 0, 0), new Vector3(room.rect.Width, 1, room.rect.Height));
                    room.ceiling = true;
                }

                // Raised rooms get a solid base from Y = 0 up to their floor level.
                if (floor > 0)
                {
                    var baseSys = new System3D(room.rect.X, 0, room.rect.Y);

                    var material = outerWalls ? "floor" : "block";
                    genBox(baseSys, material, new Vector3(0, 0, 0), new Vector3(room.rect.Width, floor, room.rect.Height));
                }
            }
        }

        /// <summary>
        /// Works in frame sys: local X runs along the wall (size.X), Y up and Z through it
        /// (size.Z). dHeight = step2 - step1 drives door height, footing and stairs.
        /// </summary>
        void genWall1(string dir, System3D sys, Vector3 size, float step1, float step2, bool stairs, bool freeStanding)
        {

            float lowStep = Math.Min(step1, step2);

            float dHeight = (step2 - step1);
            float stepSize = 0.22f;
            float rndA = noise.NextFloat();

            float size0 = minDoorWidth; //hole

            // Capped by wall height minus thickness minus the step, then raised by |dHeight|
            // further down; for size (8, 4, 0.5) and dHeight 1 this gives min(2.5, 2.5) = 2.5,
            // then 3.5.
            float doorHeight0 = Math.Min(this.doorHeight, size.Y - size.Z - Math.Abs(dHeight));
            // rndA is drawn once for three decisions: above 0.5 the opening is 2.5 times wider;
            // above 0.3, or with no roofs, walls under 20 get at least a third of their length;
            // and the pillar case.
            if (rndA > 0.5f)
            {
                size0 = minDoorWidth * 2.5f;
                
            }

            if (rndA > 0.3f || closedRoofs == 0)
            {
                if (size.X < 20)
                {
                    size0 = Math.Max(size0, size.X / 3);
                }
            }

            // At least 3 units of wall remain beside the opening; a 4-wide wall allows an opening
            // of at most 1.
            size0 = Math.Min(size0, size.X - 3);

            doorHeight0 += Math.Abs(dHeight);
            var doorHeight1 = doorHeight0;

            // In the pillar case the side blocks drop from doorHeight0 to the step plus 0.5,
            // leaving room for pillars above them.
            float pillarHeight = Math.Abs(dHeight) + 0.5f;
            if (size.X < maxPillarSpan && rndA > 1-pillarChance)
            {
                doorHeight1 = pillarHeight;
            }

            bool aboveOffset = doorHeight1 < doorHeight0;

            // A level step under 0.5 makes the opening span the whole wall, so sizeVoid is 0 and
            // no side blocks are built.
            if (noise.NextFloat() < 0 || Math.Abs(dHeight) < 0.5f)
            {
                size0 = size.X;
            }
            aboveOffset = true; //disable full wall

            var sizeVoid = size.X - size0;

            // With aboveOffset set, the opening is centred; a wall of 8 and an opening of 3 give
            // sizeVoid 5 and offs0 = offs1 = 2.5.
            float offs0 = sizeVoid * (aboveOffset ? 0.5f : noise.NextFloat() * 0.4f + 0.3f);
            float offs1 = sizeVoid - offs0;

            //blocks for steps
            if (doorHeight1 > 0)
            {
                // Picked even when neither side block is built, so every such wall consumes one
                // material draw.
                var blockMaterial = byChance("block", "wall");
                
                // In the pillar case without stairs, a low block of pillarHeight also fills the
                // opening itself.
                if (!stairs && doorHeight1 == pillarHeight)
                    genBox(sys, "block", new Vector3(offs0, doorHeight1 * 0, 0), new Vector3(size0, doorHeight1 * 1, size.Z));
                if (offs0 > 0)
                    genBox(sys, blockMaterial, new Vector3(0, 0, 0), new Vector3(offs0, doorHeight1, size.Z)); //left
                if (offs1 > 0)
                    genBox(sys, blockMaterial, new Vector3(offs0 + size0, 0, 0), new Vector3(offs1, doorHeight1, size.Z)); //right
            }

            var footingMaterial = outerWalls ? "floor" : "block";

            //blocks for steps 2
            if (lowStep > 0)
            {
                // The footing spans the whole wall from local Y -lowStep up to 0.
                genBox(sys, footingMaterial, new Vector3(0, -lowStep, 0), new Vector3(size.X, lowStep, size.Z));
            }

            bool createsPillar = false;
            if(aboveOffset)
            {
                float pWidth = 1;
                float pDist = 0.9f;
                // Pillars need a wall thicker than 1 and lowered side blocks. Each is centred in
                // its side segment: offs = (offs0 - 0.9)/2, so offs0 2.5 gives 0.8 and a centre at
                // 1.25. The second pillar uses the same offset past the opening.
                if (size.Z > pWidth && doorHeight1 < doorHeight0)
                {

                    float offs = (offs0 - pDist) * 0.5f;
                    float offsZ = (size.Z - pDist) * 0.5f;
                    if (offs0 > pWidth)
                    {
                        genPillar(sys, "roundpillar", new Vector3(offs, doorHeight1, offsZ), new Vector3(pDist, doorHeight0 - doorHeight1, pDist));
                        genPillar(sys, "roundpillar", new Vector3(offs0 + size0 + offs, doorHeight1, offsZ), new Vector3(pDist, doorHeight0 - doorHeight1, pDist));
                        createsPillar = true;
                    }
                }
            }

            //fill the area above the opening
            bool createsFiller = true;

            if (closedRoofs == 0 && !createsPillar) //if ceiling is true, this must not be dependent on free area, as it will create holes at stairs!!!
                 createsFiller = false;
            if (freeStanding && doorHeight1 == pillarHeight && !createsPillar)
                createsFiller = false;

            // The filler spans the whole wall width from doorHeight0 up to the top, or is as tall
            // as the wall is thick when closedRoofs is 0; it is skipped once the opening reaches
            // within 0.2 of the top.
            if (createsFiller && doorHeight0 < size.Y - 0.2f)
            {
                var sizeF = size.Y - doorHeight0;
                if (closedRoofs == 0)  //no ceiling
                    sizeF = size.Z;
                genBox(sys, byChance("block", "wall", "painting1", "painting2"), new Vector3(0, doorHeight0, 0), new Vector3(size.X, sizeF, size.Z));
            }
            
            if (stairs)
            {
                // dHeight 1 gives |floor(4.54)| = 4 steps, a rise of 0.25 and a tread of size.Z/3;
                // the loop builds 3 boxes of height 0.35, 0.6 and 0.85 starting at -0.11. A
                // negative dHeight rounds away from zero, so -1 gives 5 steps. "V" walls and
                // downward steps each mirror z across the thickness.
                float numSteps = Math.Abs(((float)Math.Floor(dHeight / stepSize)));
                float hstep = dHeight / numSteps; //vertical step
                float dstep = numSteps > 1 ? size.Z / (numSteps - 1) : 0; //horizontal step
                for (int i = 0; i < numSteps - 1; i++)
                {
                    float myy = hstep * (i + 1);
                    float myz = dstep * i;
                    if (dir == "V")
                    {
                        myz = size.Z - myz - dstep;
                    }
                    if (dHeight < 0)
                    {
                        myy = -myy;
                        myz = size.Z - myz - dstep;
                    }
                    genBox(sys, "stairs", new Vector3(offs0, -0.11f, myz), new Vector3(size0, myy + 0.1f, dstep));

                }
            }
        }
        /// <summary>
        /// Builds a 0.3-high cylinder base at pos, the same cap ending at the top, and an ellipsoid
        /// shaft inset by 10% of the width per side that runs 0.3 past the bottom and the top.
        /// </summary>
        void genPillar(System3D sys, string material, Vector3 pos, Vector3 size)
        {
            var border = size.X * 0.1f;
            Vector3 baseSize = new Vector3(size.X, 0.3f, size.Z); ;
            Vector3 shaftPos = new Vector3(pos.X + border, pos.Y - 0.3f, pos.Z + border);
            Vector3 shaftSize = new Vector3(size.X - border * 2, size.Y + 0.6f, size.Z - border * 2);
            Vector3 capPos = new Vector3(pos.X, pos.Y + size.Y - 0.3f, pos.Z);
            genBox(sys, material, pos, baseSize, sdfType.CYLINDER);
            genBox(sys, material, capPos, baseSize, sdfType.CYLINDER);
            genBox(sys, material, shaftPos, shaftSize, sdfType.ELLIPSOID);


        }

        void genBlock1(string material, string dir, System3D sys, Vector3 size)
        {

            // One box filling size from the frame origin.
            genBox(sys, material, new Vector3(0, 0, 0), new Vector3(size.X, size.Y, size.Z));
        }

        /// <summary>
        /// pos is the box's minimum corner and size its full extent, in sysIn's frame. The centre
        /// pos + size/2 becomes a local frame multiplied by sysIn's matrix, and the primitive gets
        /// half extents size/2. For pos (2,0,0) and size (4,2,1), the centre is (4,1,0.5) and the
        /// radii are (2,1,0.5).
        /// </summary>
        sdfPrimitive genBox(System3D sysIn, string material, Vector3 pos, Vector3 size, sdfType type = sdfType.BOX)
        {
            var sys = sysIn.clone(); //transform against sysIn
            System3D mysys = new System3D(pos + size * 0.5f);
            mysys.mat = mysys.mat * sys.mat;

            var sdf = new sdfPrimitive(type, mysys, new Vector3(size * 0.5f), 0); //same stacked, but under sysIn pos
            sdf.key = material;
            tempSolids.Add(sdf);
            return sdf;
        }
    }
}
