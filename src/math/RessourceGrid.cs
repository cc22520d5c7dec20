/*
 * Streams procedurally placed items on an X–Z grid around a moving centre. RessourceGrid3 keys
 * cells as "x|z" and derives each cell's seed from a hash of its coordinates. It spawns a T item
 * when that seed's noise is below density and the handler accepts it, and it drops items that were
 * not refreshed. Killed keys wait in a regeneration table that blocks respawning until their timer
 * expires. Noise supplies the uint hashes, the floats in [0,1] and the bilinear value noise, while
 * RessourceGrid only lists cell centres in a 3D box.
 */
using OTK3.basic;
using OTK3.mesh;
using OTK3.sdf;

using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;
using OpenTK.Input;

namespace OTK3.math
{
    class GridItem3
    {
        /// <summary>
        /// getItem sets this when a rebuild visits an existing item's cell; collect removes items
        /// that still have it false and then clears it for the next pass.
        /// </summary>
        public bool refreshed = false;
        public uint seed;
        public float cellSize;
        public int X, Y, Z;
        public System3D sys;
        System3D osys;
        public string key;
        public GridItem3()
        {

        }
        internal void init(string key,uint seed, float cellSize, float scatter, int gx, int gy, int gz)
        {
            this.key = key;
            this.seed = seed;
            this.cellSize = cellSize;
            X = gx;
            Y = gy;
            Z = gz;
            // Offsets the item within its cell from seeded noise: for gx=2, a first noise of 0.75,
            // scatter 1 and cellSize 4, x = (2 + 0.25 + 0.5) * 4 = 11, and scatter 0 gives the
            // cell centre. The Y term is multiplied by 0, so Y is always 0.
            sys = new System3D((gx + (Noise.fNoise2D(seed, 0) - 0.5f) * scatter + 0.5f) * cellSize,
                (gy + (Noise.fNoise2D(seed, 1) - 0.5f) * scatter + 0.5f) * cellSize * 0, 
                (gz + (Noise.fNoise2D(seed, 2) - 0.5f) * scatter + 0.5f) * cellSize);
            // Holds the spawn placement, which reset copies back into sys.
            osys = sys.clone();
        }
        public void reset()
        {
            sys.copyFrom(osys);
        }
    }
    /// <summary>
    /// T needs new() because getItem creates items itself and then calls GridItem3.init on them.
    /// </summary>
    class RessourceGrid3<T> where T : GridItem3,new()
    {
        public float cellSize = 1f;
        public float scatter = 1;
        public int viewRad = 3;
        public float regeneration = 10;
        public Dictionary<string, T> items = new Dictionary<string,T>();
        public Dictionary<string, float> regenerating = new Dictionary<string, float>();
        /// <summary>
        /// Scratch list of keys to remove, because items cannot be modified while it is being
        /// enumerated.
        /// </summary>
        private List<string> kills = new List<string>();
        /// <summary>
        /// Centre cell key of the last rebuild; collect compares it with the current key to skip
        /// unneeded rebuilds.
        /// </summary>
        private string lastKey = "";
        /// <summary>
        /// Forces the next collect to rebuild even if the centre cell is unchanged; it starts true,
        /// so the first call always builds.
        /// </summary>
        private bool dirty = true;

        public uint initialSeed;
        public int cx = 0, cy = 0, cz = 0;

        public string name = "";
        public bool rebuild = true;
        public int statGenerated;
        public int statKilled = 0;
        /// <summary>
        /// Called for each newly generated item, and the item is stored only when it returns true.
        /// collider is true for the 3x3 cells around the centre.
        /// </summary>
        public delegate bool MakeItem(RessourceGrid3<T> source,T item, bool collider, System3D cam = null);
        public MakeItem handler;
        public float density = 1;
        /// <summary>
        /// The constructor does not set these layers, so they must be assigned before collect or
        /// addCollider uses them.
        /// </summary>
        public HWLayer gfx, gfxCollider;

        Random rnd = new Random();

        public sdfUnion solids = new sdfUnion();
        public sdfUnion triggers = new sdfUnion();

        public Vector4 rise;

        public Vector4 wind;

        public RessourceGrid3(uint seed,float cellSize, int viewRad, float regeneration, float density,string name="",MakeItem handler=null)
        {
            this.name = name;
            initialSeed = seed;
            this.cellSize = cellSize;
            this.viewRad = viewRad;
            this.regeneration = regeneration;
            this.density = density;
            this.handler = handler;
        }

        public void addCollider( System3D sys,float width,float height,float depth,string name,Vector4 col,bool solid=true)
        {
            // The sizes are full extents and sdfBox receives half of each, so a 2 x 4 x 6 box
            // becomes (1, 2, 3).
            float r2 = width * 0.5f;
            float r1 = height * 0.5f;
            float r0 = depth * 0.5f;
            sdfBox c = new sdfBox(sys, new Vector3(r2, r1, r0));
            c.key = name;
            if (solid)
            {
                solids.Add(c);
            }
            else
            {
                triggers.Add(c);
            }

            gfxCollider.drawBox(sys, width, height, depth, col,0,0,0,-1f);
        }

        public void killKey(string key)
        {
            if (!regenerating.ContainsKey(key))
            {
                // The timer is regeneration times a random factor in [0.8, 1.2), so regeneration
                // 10 gives 8 to 12 units of elapsed time. A key that already has a timer keeps it
                // unchanged.
                regenerating.Add(key,(float)(rnd.NextDouble() * 0.4f + 0.8f) *regeneration);
                Console.WriteLine("------------------- killing "+key);
                // Forces the next collect to rebuild even if the centre has not moved.
                dirty = true;
            }
        }
        public void updateKeyRegeneration(double elapsed)
        {
            if (regeneration <= 0) return;
            // Iterates over a copy of the keys, because removing from the dictionary during
            // enumeration would throw.
            foreach (var k in new List<string>(regenerating.Keys))
            {
                // A timer counts down only while no item exists under that key.
                if (!items.ContainsKey(k))
                {
                    regenerating[k] -= (float)elapsed;
                    // Removing the key does not set dirty, so the cell is considered again only on
                    // a later rebuild.
                    if (regenerating[k] < 0)
                    {
                        regenerating.Remove(k);
                        Console.WriteLine("--------------- regenerated: " + k);
                    }
                }
            } 
        }

        /// <summary>
        /// Returns the distance to the closest item that is not regenerating. A negative minD means
        /// no limit; otherwise only items closer than minD count. If no item qualifies, nearest is
        /// null, key is set to an empty string and minD comes back unchanged. The distance uses all
        /// three coordinates.
        /// </summary>
        public float findNearest(Vector4 pos,float minD,out T nearest,out string key)
        {
            nearest = default(T);
            string foundKey="";
            foreach (var it in items)
            {
                var item = it.Value;
                float dist = (item.sys.Pos.Xyz - pos.Xyz).Length;
                if (!regenerating.ContainsKey(it.Key))
                    if (minD<0 || dist < minD)
                    {
                        minD = dist;
                        nearest = item;
                        foundKey = it.Key;
                    }
            }
            key = foundKey;
            return minD;
        }
        public bool tryGetItem(string key,out T item)
        {
            item = null;
            return items.TryGetValue(key,out item);
        }
        public bool collect(Vector4 pos0, Vector4 center, MakeItem handler)
        {
            statGenerated = statKilled=0;
            // Only X and Z choose the centre cell; with cellSize 4, center.X = -1 gives cx = -1
            // because Floor rounds down.
            cx =(int)Math.Floor(center.X / cellSize +0);
            cy = 0;
            cz = (int)Math.Floor(center.Z / cellSize +0);
            string centerKey = cx + "|" + cz;
            if(dirty)
            Console.WriteLine(name + " " + dirty);
            // Returns false and changes nothing when the centre is still in the last cell and
            // dirty is clear.
            if (centerKey == lastKey && !dirty)
            {
                return false;
            }

            rebuild = true;
            // friss alles
            gfx.clear();
            gfxCollider.clear();
            solids.Clear();
            triggers.Clear();

            lastKey = centerKey;
            kills.Clear();
            // Kills are gathered before any cell is revisited, so items whose refreshed flag is
            // still false from the previous pass are removed. The flag of each item is then reset.
            foreach (var o in items)
            {
                if (!o.Value.refreshed)
                {
                    statKilled++;
                    kills.Add(o.Key);
                }
                o.Value.refreshed = false;
            }
            foreach (var k in kills)
                items.Remove(k);

            // Visits the (2*viewRad+1)^2 cells in a square spiral out from the centre, with legs
            // of length 1,1,2,2,... ending in one of length 2*viewRad+1, which sum exactly to N.
            // For viewRad 1 the order is
            // (0,0),(1,0),(1,-1),(0,-1),(-1,-1),(-1,0),(-1,1),(0,1),(1,1).
            int bN = (viewRad * 2 + 1);
            int N = bN*bN;
            int gx = viewRad, gz = viewRad, stepSize = 1, stepPhase = 0;
            for (int i = 0; i < N; )
            {

                for (int a = 0; a < stepSize; a++, i++)
                {
                    int x = gx - viewRad + (int)Math.Floor(center.X / cellSize +0);
                    int y = 0;
                    int z = gz - viewRad + (int)Math.Floor(center.Z / cellSize +0);
                    // The spiral's first nine steps are the centre and its eight neighbours, so
                    // only those cells request colliders.
                    bool collider = i < 9;
                    getItem(x, y, z,collider);
                    switch (stepPhase)
                    {
                        case 0:
                            gx += 1;
                            break;
                        case 1:
                            gz -= 1;
                            break;
                        case 2:
                            gx -= 1;
                            break;
                        case 3:
                            gz += 1;       
                            break;
                    }
                }

                stepPhase = (stepPhase+1)%4;
                // The leg length grows each time the phase returns to 0 or 2, that is, after every
                // second turn.
                if ((stepPhase%2)==0) stepSize++;
            }
            dirty = false;
            return true;
        }

        private void getItem(int gx, int gy, int gz,bool collider)
        {
            string key = gx + "|" + gz;
            // A regenerating cell spawns nothing, and each visit leaves at least 0.3*regeneration
            // on its timer (3 for regeneration 10).
            if (regenerating.ContainsKey(key))
            {
                regenerating[key] = Math.Max(regenerating[key],regeneration*0.3f);
                return;
            }
            // The seed depends only on initialSeed and the scaled coordinates, so for unchanged
            // scatter and cellSize a cell gets the same placement on every rebuild. The uint casts
            // of negative coordinates wrap in the default unchecked context.
            uint seed = initialSeed + Noise.uNoise3D((uint)gx * 123, (uint)gy * 456, (uint)gz * 789);

            // fNoise2D yields a value in [0,1], so density acts as the threshold a cell's noise
            // must fall below to hold an item.
            if (Noise.fNoise2D(seed, 0) < density)
            {
                T instance;
                if (items.TryGetValue(key, out instance))
                {
                    instance.refreshed = true;
                    return;
                }

                // The count is taken before the handler decides, so rejected items are included.
                statGenerated++;
                
                instance = new T();
                instance.init(key, seed, cellSize, scatter, gx, gy, gz);
                // When there is no handler, nothing is ever stored.
                if (handler != null)
                    if(handler(this, instance, collider))
                       items.Add(key, instance);
                
            }
        }
    }


    /// <summary>
    /// Static helpers hash coordinates into noise. An instance instead produces a sequence by
    /// replacing seed with its own hash on each draw.
    /// </summary>
    class Noise
    {
        public uint seed;
        public Noise(uint seed = 0)
        {
            this.seed = seed;
        }
        public void reset(uint seed)
        {
            this.seed = seed;

        }
        public double NextDouble()
        {
            seed = uNoise1D(seed);
            return toDouble(seed);
        }
        public float NextFloat()
        {
            seed = uNoise1D(seed);
            return toFloat(seed);
        }
        public Vector3 nextVector3(bool negative = false)
        {
            // With negative set, each component is mapped from [0,1] to [-1,1].
            return negative ? new Vector3(NextFloat() * 2 - 1, NextFloat() * 2 - 1, NextFloat() * 2 - 1) : new Vector3(NextFloat(), NextFloat(), NextFloat());
        }

        public static uint uNoise1D(uint px)
        {
            return hash(px);
        }
        public static uint uNoise2D(uint px, uint py)
        {
            // Coordinates are combined by nesting hashes rather than by adding them directly.
            return hash(px + hash(py));
        }
        public static uint uNoise3D(uint px, uint py, uint pz)
        {
            return hash(px + hash(py + hash(pz)));
        }
        public static float fNoise1D(uint px)
        {
            return toFloat(uNoise1D(px));
        }
        public static float fNoise2D(uint px, uint py)
        {
            return toFloat(uNoise2D(px, py));
        }
        public static float fNoise3D(uint px, uint py, uint pz)
        {
            return toFloat(uNoise3D(px, py, pz));
        }

        public static double noise1D(uint px)
        {
            return toDouble(hash(px));
        }
        public static double noise2D(uint px, uint py)
        {
            return toDouble(hash(px + hash(py)));
        }
        public static double noise3D(uint px, uint py, uint pz)
        {
            return toDouble(hash(px + hash(py + hash(pz))));
        }

        public static double toDouble(uint r)
        {
            double mx = uint.MaxValue;
            // Dividing by uint.MaxValue maps 0 to 0 and uint.MaxValue to 1.
            return r / mx;
        }
        public static float toFloat(uint r)
        {
            float mx = uint.MaxValue;
            return r / mx;
        }

        /// <returns>a hash of a sufficient quality that one neighbouring hash won't allow too easy predictions of the others</returns>
        public static uint hash(uint a)
        {
            // Mixes bits with shift-subtract and shift-xor steps; the uint arithmetic wraps in the
            // default unchecked context.
            a -= (a << 6);
            a ^= (a >> 17);
            a -= (a << 9);
            a ^= (a << 4);
            a -= (a << 3);
            a ^= (a << 10);
            a ^= (a >> 15);
            return a;
        }
        /// <summary>
        /// Bilinear value noise, where scale is the lattice spacing: the four corner values of the
        /// lattice cell are hashed and blended by the fractional position. At px=2.5, py=0 and
        /// scale 1, rx is 0.5 and ry is 0, so the result is the mean of the values at (2,0) and
        /// (3,0).
        /// </summary>
        public static float lookup2D(float px,float py,float scale)
        {
            float xx = px / scale;
            float yy = py / scale;
            
            uint fx = (uint)Math.Floor(xx);
            uint fy = (uint)Math.Floor(yy);

            float px0 = fNoise2D(fx, fy);
            float px1 = fNoise2D(fx + 1, fy);
            float py0 = fNoise2D(fx, fy + 1);
            float py1 = fNoise2D(fx + 1, fy + 1);

            float rx = (float)(xx - Math.Floor(xx));
            float ry = (float)(yy - Math.Floor(yy));
            
            float pxy = px0 * (1 - rx) + px1 * rx;
            float pxy2 = py0 * (1 - rx) + py1 * rx;
            return pxy * (1 - ry) + pxy2 * ry;
        }
    }

    /// <summary>
    /// Lists cell centres and keys in a box around a position. Its regeneration timers use the
    /// exact value 4 to mark a key that collect saw since the last update.
    /// </summary>
    class RessourceGrid
    {
        public double regeneration = 10;
        public Dictionary<string, double> regenerating = new Dictionary<string, double>();
        public double cellSize = 1;
        public int viewRad = 3;
        public List<System3D> thingies = new List<System3D>();
        public List<string> keys = new List<string>();

        Random rnd = new Random();

        public RessourceGrid(double cellSize, int viewRad,double regeneration)
        {
            this.cellSize = cellSize;
            this.viewRad = viewRad;
            this.regeneration = regeneration;
        }

        public void killKey(string key)
        {
            if (!regenerating.ContainsKey(key))
            {
                // A new kill starts with a timer of 3, counted down by elapsed/regeneration, so
                // with regeneration 10 it lasts 30 units of elapsed time if the cell is never
                // collected.
                regenerating.Add(key,3);
            }
        }
        public void updateKeyRegeneration(double elapsed)
        {
            if (regeneration < 0) return;
            foreach(var k in new List<string>(regenerating.Keys))
            {
                // A key seen by collect gets a fresh timer in [0.1, 1.1). Regeneration therefore
                // finishes only after the cell stays out of range for 0.1 to 1.1 times
                // regeneration units of elapsed time.
                if (regenerating[k] == 4)
                {
                    regenerating[k] = rnd.NextDouble()+0.1;
                }
                else regenerating[k]-= elapsed/regeneration;
                if (regenerating[k] < 0)
                {
                    regenerating.Remove(k);
                    Console.WriteLine("regenerated: " + k);
                }
            }
        }
        public void collect(Vector4 pos, int rx, int ry, int rz)
        {
            thingies.Clear();
            keys.Clear();

            // The ranges are half-open, so rx=2 covers offsets -2 to 1: four cells, one more on
            // the negative side.
            for (int x = -rx; x < rx; x++)
                for (int y = -ry; y < ry; y++)
                    for (int z = -rz; z < rz; z++)
                    {
                        // The base cell is pos/cellSize rounded to the nearest integer. With pos.X
                        // 2.4, cellSize 1 and rx 2 it is 2, so gx runs from 0 to 3 and px from 0.5
                        // to 3.5.
                        int gx = (x + (int)Math.Floor(pos.X / cellSize + 0.5));
                        int gy = (y + (int)Math.Floor(pos.Y / cellSize + 0.5));
                        int gz = (z + (int)Math.Floor(pos.Z / cellSize + 0.5));
                        double px = (x + Math.Floor(pos.X / cellSize + 0.5) + 0.5) * (cellSize);
                        double py = (y + Math.Floor(pos.Y / cellSize + 0.5) + 0.5) * (cellSize );
                        double pz = (z + Math.Floor(pos.Z / cellSize + 0.5) + 0.5) * (cellSize );
                        // Keys here carry all three coordinates, unlike RessourceGrid3's "x|z"
                        // keys.
                        string key = gx + "|" + gy + "|" + gz;
                        if (regenerating.ContainsKey(key))
                        {
                            // Marks the key as seen; updateKeyRegeneration then replaces the 4
                            // with a fresh timer.
                            regenerating[key] = 4;
                            continue;
                        }
                        thingies.Add(new System3D((float)px, (float)py, (float)pz));
                        keys.Add(key);
                    }
        }
    }
    /// <summary>
    /// Places items exactly as GridItem3 does, with Y always 0, and adds a collider field that init
    /// leaves unset.
    /// </summary>
    class GridItem
    {
        public bool refreshed = false;
        public uint seed;
        public float cellSize;
        public int X, Y, Z;
        public System3D sys;
        System3D osys;
        public string key;
        public SDF collider;
        public GridItem()
        {
            

        }
        public void init(string key,uint seed, float cellSize, float scatter, int gx, int gy, int gz)
        {
            this.key = key;
            this.seed = seed;
            this.cellSize = cellSize;
            X = gx;
            Y = gy;
            Z = gz;
            sys = new System3D((gx + (Noise.fNoise2D(seed, 0) - 0.5f) * scatter + 0.5f) * cellSize,
                (gy + (Noise.fNoise2D(seed, 1) - 0.5f) * scatter + 0.5f) * cellSize * 0, 
                (gz + (Noise.fNoise2D(seed, 2) - 0.5f) * scatter + 0.5f) * cellSize);
            osys = sys.clone();
        }
        public void reset()
        {
            sys.copyFrom(osys);
        }
    }
}
