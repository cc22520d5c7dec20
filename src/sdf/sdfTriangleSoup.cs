/*
 * Holds a triangle mesh as a distance field. distance takes the minimum over all triangles, or,
 * after optimizeSubdiv, only over the subdivided pieces a spatial hash finds in the 2×2×2 cells
 * nearest the point. optimizeSubdiv recursively splits triangles into four at edge midpoints until
 * their bounding box fits gridSize, then files each piece under its box center; unoptimize drops
 * the hash so queries return to the full list. Ray hits and counts always use the original
 * triangles.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.mesh;

namespace OTK3.sdf
{
    internal class AABB
    {
        public Vector3 min; // extremes
        public Vector3 max;
        public Vector3 center;

        /// <summary>
        /// empty lets the first vertex set min and max instead of growing them from the zero
        /// vector.
        /// </summary>
        private bool empty = true;

        public void Clear()
        {
            min *= 0;
            max *= 0;
            center *= 0;
            empty = true;
        }

        public void addVertex(Vector3 v)
        {
            if (empty)
            {
                min = v;
                max = v;
                empty = false;
            }
            else
            {
                min.X = Math.Min(min.X, v.X);
                min.Y = Math.Min(min.Y, v.Y);
                min.Z = Math.Min(min.Z, v.Z);

                max.X = Math.Max(max.X, v.X);
                max.Y = Math.Max(max.Y, v.Y);
                max.Z = Math.Max(max.Z, v.Z);
            }

            center = (min + max) * 0.5f;
        }

        public float getMaxAxis()
        {
            Vector3 d = max - min;
            return Math.Max(Math.Max(d.X, d.Y), d.Z);
        }

        public float getMaxRad()
        {
            return (max - min).Length * 0.5f;
        }

        public sdfBox getSdfBox(System3D sys)
        {
            // Builds a box at the world position of center with half-extents (max − min) / 2,
            // keeping the orientation of sys.
            System3D a = sys.clone();
            a.Pos = sys.transform(new Vector4(center, 1));
            Vector3 whd = (max - min) * 0.5f;
            return new sdfBox(a, whd);
        }
    }

    internal class Hash3D<T>
    {
        Dictionary<string, List<T>> cells = new Dictionary<string, List<T>>();
        /// <summary>
        /// finder maps each item to the cell list holding it, so insert moves an item that is
        /// inserted again instead of listing it twice.
        /// </summary>
        Dictionary<T, List<T>> finder = new Dictionary<T, List<T>>();
        public float gridSize = 1.0f;
        Vector3 ex, ey, ez;

        public Hash3D(float gridSize)
        {
            this.gridSize = gridSize;
            float w = gridSize*0.5f;
            ex = new Vector3(w, 0, 0);
            ey = new Vector3(0, w, 0);
            ez = new Vector3(0, 0, w);
        }

        public void insert(Vector3 pos, T item)
        {
            string key = hashKey(pos);
            List<T> listH;
            if (finder.TryGetValue(item, out listH))
            {
                listH.Remove(item);
            }

            if (!cells.TryGetValue(key, out listH))
            {
                cells.Add(key, listH = new List<T>());
            }

            listH.Add(item);
            finder[item] = listH;
        }

        public void collect(Vector4 pos, List<T> list)
        {
            // Offsets of ±gridSize/2 put the two samples on each axis one cell apart, so the eight
            // keys form the 2×2×2 block of distinct cells around pos and no item is collected
            // twice.
            collectCell(pos.Xyz - ex - ey - ez, list);
            collectCell(pos.Xyz + ex - ey - ez, list);
            collectCell(pos.Xyz - ex + ey - ez, list);
            collectCell(pos.Xyz + ex + ey - ez, list);

            collectCell(pos.Xyz - ex - ey + ez, list);
            collectCell(pos.Xyz + ex - ey + ez, list);
            collectCell(pos.Xyz - ex + ey + ez, list);
            collectCell(pos.Xyz + ex + ey + ez, list);
        }

        private void collectCell(Vector3 pos, List<T> list)
        {
            string key = hashKey(pos);
            if (cells.TryGetValue(key, out List<T> items))
            {
                list.AddRange(items);
            }
        }

        private string hashKey(Vector3 pos)
        {
            // Cell indices joined with "|", e.g. gridSize 1 and (1.5, −0.2, 0) give "1|-1|0".
            return (Math.Floor(pos.X / gridSize)) + "|" + (Math.Floor(pos.Y / gridSize)) + "|" +
                   (Math.Floor(pos.Z / gridSize));
        }
    }

    internal class sdfTriangleSoup : SDF
    {
        public List<sdfTriangle> tris = new List<sdfTriangle>();
        public List<sdfTriangle> newTris;
        
        public sdfTriangleSoup()
        {
            
        }

        public sdfTriangleSoup(TriMesh mesh)
        {
            addMesh(mesh);
        }

        public void addTri(Vector4 a, Vector4 b, Vector4 c)
        {
            tris.Add(new sdfTriangle(a, b, c));
        }

        public void addQuad(Vector4 a, Vector4 b, Vector4 c, Vector4 d)
        {
            addTri(a, b, c);
            // The second triangle shares edge c–a with the first, so a, b, c, d must go around the
            // quad in order.
            addTri(c, d, a);
        }

        public void addMesh(TriMesh mesh)
        {
            foreach (Tri t in mesh.triangleList)
            {
                tris.Add(new sdfTriangle(mesh.pointList[t.v0], mesh.pointList[t.v1], mesh.pointList[t.v2]));
            }
        }
        
        int num;
        
        public void optimizeSubdiv(float gridSize)
        {
            // Rebuilds the hash and newTris from scratch; tris itself is left untouched, and num
            // counts the pieces printed against the original count.
            grid = new Hash3D<sdfTriangle>(gridSize);
            newTris = new List<sdfTriangle>();
            num = 0;
            for (int i = 0; i < tris.Count; i++)
            {
                sdfTriangle t = tris[i];
                addTriangle(t);
            }
            Console.WriteLine(num + "/" + tris.Count);
        }

        public void unoptimize()
        {
            grid = null;
        }

        Hash3D<sdfTriangle> grid;
        
        void addTriangle(sdfTriangle tri)
        {
            Vector4 a = tri.a;
            Vector4 b = tri.b;
            Vector4 c = tri.c;
            AABB aabb = new AABB();
            aabb.addVertex(a.Xyz);
            aabb.addVertex(b.Xyz);
            aabb.addVertex(c.Xyz);
            // E.g. a triangle spanning 4 with gridSize 1 splits into 4 pieces spanning 2, then 16
            // spanning 1, which are kept since the test is strictly greater.
            if (aabb.getMaxAxis() > grid.gridSize) // split..
            {
                Vector4 ab = (a + b) * 0.5f;
                Vector4 bc = (b + c) * 0.5f;
                Vector4 ca = (c + a) * 0.5f;
                addTriangle(new sdfTriangle(a, ab, ca));
                addTriangle(new sdfTriangle(ab, b, bc));
                addTriangle(new sdfTriangle(ca, bc, c));
                // The fourth triangle is the middle one formed by the three midpoints.
                addTriangle(new sdfTriangle(ab, bc, ca));
            }
            else
            {
                newTris.Add(tri);
                grid.insert(aabb.center, tri);
                num++;
            }
        }

        public int countRayHits(Vector4 pos, Vector3 rDir)
        {
            Ray3D ray = new Ray3D(pos, rDir);
            int a = 0;
            foreach (sdfTriangle t in tris)
            {
                // Counts each triangle hit at t ≥ 0 along rDir.
                if (t.rayHit(ray) >= 0)
                {
                    a++;
                }
            }

            return a;
        }
        
        public float rayHit(Ray3D ray)
        {
            float nearest = -1;
            foreach (sdfTriangle t in tris)
            {
                float a = t.rayHit(ray);
                if (a >= 0)
                {
                    // The first non-negative hit seeds nearest and later hits keep the minimum; −1
                    // stays when none hit.
                    if (nearest < 0)
                    {
                        nearest = a;
                    }
                    else
                    {
                        nearest = Math.Min(nearest, a);
                    }
                }
            }

            return nearest;
        }
        
        public override float distance(Vector4 pos, float r = 0.0f)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            List<sdfTriangle> look = tris;
            if (grid != null)
            {
                look = new List<sdfTriangle>();
                grid.collect(pos, look);
                if (look.Count == 0)
                {
                    // When no piece lies in the nearby cells, half a cell is returned instead of a
                    // real distance.
                    return grid.gridSize * 0.5f;
                }
            }

            if (look.Count == 0)
            {
                // Reached with an empty tris list and no hash: float.MaxValue.
                return float.MaxValue;
            }

            float d = look[0].distance(pos, r);
            for (int i = 1; i < look.Count; i++)
            {
                d = Math.Min(d, look[i].distance(pos, r));
            }

            return d;
        }
    }
}
