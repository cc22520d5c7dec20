/*
 * Stores a polygon as an ordered list of homogeneous vertices, where the two-float Add sets z to 0
 * and w to 1. Remove and move find their target vertex by position rather than by index.
 */
using OpenTK;
using System.Collections.Generic;

namespace OTK3.sdf {
    class Poly2D {
        public List<Vector4> verts = new List<Vector4>();
        public void Add(float x, float y) {
            verts.Add(new Vector4(x, y, 0, 1));
        }
        public void Add(Vector4 v) {
            verts.Add(v);
        }

        /// <summary>
        /// Compares only xyz against a 0.01 distance and keeps the last hit, so among
        /// near-duplicates the highest index is chosen; returns -1 when no vertex is close enough.
        /// </summary>
        int find(Vector4 v) {
            int f = -1;
            for (int i = 0; i < verts.Count; i++) {
                if (Vector3.Distance(verts[i].Xyz, v.Xyz) < 0.01f) f = i;
            }
            return f;
        }
        public void Remove(Vector4 v) {
            var i = find(v);
            if (i != -1)
                verts.RemoveAt(i);
        }
        public void move(Vector4 v, Vector4 way) {
            var i = find(v);
            if (i != -1)
                verts[i] += way;
        }
    }
}
