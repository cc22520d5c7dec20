/*
 * Builds and edits an indexed triangle mesh. Positions live in pointList, and triangles are Tri
 * index triples into it; optional per-point normals and per-corner UVs sit alongside. Geometry
 * enters through addPoint, which applies the optional transform and merges near-duplicate
 * positions, and through builders for quads, boxes, cones, domes, ellipsoid patches and extruded
 * polygons. Several static factories build a box around an SDF shape, subdivide it with splitSteps
 * and move its points toward the shape's position with project; shrinkTo, relax and relax2 then
 * adjust positions against an SDF or a target edge length. Removing points renumbers the triangle
 * indices so they stay valid.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using OTK3.basic;

using OTK3.sdf;

namespace OTK3.mesh {
    /// <summary>
    /// Triangles share points by index, so any change to the order of pointList must also rewrite
    /// every Tri index, as removePointFromTriangles does.
    /// </summary>
    class TriMesh {

        public static System3D identity = new System3D(0,0,0);

        /// <summary>
        /// Corners of the cube spanning -1 to 1. v0 to v3 lie on the z = -1 face and v4 to v7 on z
        /// = +1; each set runs (-,+), (+,+), (+,-), (-,-) in X and Y. Builders scale them
        /// component-wise by radii, so v5 * radii is (radii.X, radii.Y, radii.Z).
        /// </summary>
        static Vector3 v0 = new Vector3(-1, 1,-1);
        static Vector3 v1 = new Vector3( 1, 1,-1);
        static Vector3 v2 = new Vector3( 1,-1,-1);
        static Vector3 v3 = new Vector3(-1,-1,-1);

        static Vector3 v4 = new Vector3(-1, 1, 1);
        static Vector3 v5 = new Vector3( 1, 1, 1);
        static Vector3 v6 = new Vector3( 1,-1, 1);
        static Vector3 v7 = new Vector3(-1,-1, 1);

        /// <summary>
        /// Unit vectors along -Y and +Y. They serve as cap and apex directions, and adding cDn to a
        /// top corner drops it onto y = 0 in addPlane.
        /// </summary>
        static Vector3 cDn = new Vector3( 0,-1, 0);
        static Vector3 cUp = new Vector3( 0, 1, 0);

        /// <summary>
        /// Positions, normally with W = 1; Tri entries refer to them by list index.
        /// </summary>
        public List<Vector4> pointList = new List<Vector4>();
        /// <summary>
        /// Per-point normals indexed like pointList, filled only by shrinkTo and project.
        /// </summary>
        public List<Vector3> normalList = new List<Vector3>();
        /// <summary>
        /// Texture coordinates per triangle corner. Each addQuad appends six, three per triangle,
        /// while addTriangle appends none, so this list lines up with triangleList only when every
        /// triangle came from addQuad.
        /// </summary>
        public List<Vector2> uvList = new List<Vector2>();
        public List<Tri> triangleList = new List<Tri>();
        /// <summary>
        /// Per-point velocity for relax and relax2. It carries over between calls, is scaled by 0.9
        /// after each step, and is rebuilt as zeros whenever its count differs from pointList.
        /// </summary>
        public List<Vector3> forceList = new List<Vector3>();

        /// <summary>
        /// Set by the add, edit, remove, split and clear methods; nothing in this class resets it
        /// to false.
        /// </summary>
        public bool dirty = true;
        /// <summary>
        /// When set, addPoint maps every new point through it before deduplication. addSdfPrimitive
        /// assigns it and leaves it assigned.
        /// </summary>
        public System3D transform;

        public TriMesh() {
        }

        /// <summary>
        /// With concat false, the first point seeds min and max; with concat true, the incoming
        /// values are widened. Either way the result is then made symmetric about the origin.
        /// </summary>
        public void getBounds(ref Vector3 min, ref Vector3 max, bool concat) {
            for(int i=0; i<pointList.Count; i++) {
                Vector4 p = pointList[i];
                if(i == 0 && !concat) {
                    min = p.Xyz;
                    max = p.Xyz;
                } else {
                    min.X = Math.Min(min.X, p.X);
                    min.Y = Math.Min(min.Y, p.Y);
                    min.Z = Math.Min(min.Z, p.Z);

                    max.X = Math.Max(max.X, p.X);
                    max.Y = Math.Max(max.Y, p.Y);
                    max.Z = Math.Max(max.Z, p.Z);
                }

            }
            // Each axis becomes the larger extent mirrored to both sides. Points with X in [-1, 3]
            // give min.X = min(-1, -3) = -3 and max.X = 3. An empty list leaves the caller's
            // values and only applies this step.
            min.X = Math.Min(min.X, -max.X);
            min.Y = Math.Min(min.Y, -max.Y);
            min.Z = Math.Min(min.Z, -max.Z);
            max = min*-1;
        }

        /// <summary>
        /// Promotes to W = 1 so the point can be transformed as a position.
        /// </summary>
        public int addPoint(Vector3 p, bool unique = false) {
            return addPoint(new Vector4(p, 1), unique);
        }
        
        /// <summary>
        /// Returns the index of the stored point, which may be an existing one. Note the flag's
        /// sense: unique = true skips the duplicate search and always appends.
        /// </summary>
        public int addPoint(Vector4 p, bool unique = false) {
            if(transform != null) {
                p = transform.transform(p);
            }
            // A match within 0.001 reuses that index. This merging welds shared corners and edge
            // midpoints across faces, and it makes each call scan the whole list.
            int i = unique ? -1 : findPoint(p);
            if(i == -1) {
                pointList.Add(p);
                i = pointList.Count - 1;
            }
            dirty = true;
            return i;
        }

        public void addNormal(Vector3 n) {
            normalList.Add(n);
        }

        public void addUv(Vector2 uv) {
            uvList.Add(uv);
        }

        /// <summary>
        /// Compares only XYZ and ignores W. Returns -1 when nothing matches.
        /// </summary>
        public int findPoint(Vector4 v) {
            int id = -1;
            for(int i=0; i<pointList.Count; i++) {
                Vector4 p = pointList[i];
                // The loop does not stop at a hit, so with several points inside the tolerance the
                // highest index wins.
                if((v.Xyz - p.Xyz).Length < 0.001) {
                    id = i;
                }
            }
            return id;
        }

        /// <summary>
        /// Picks the point that lies most nearly along the ray from ray.pos. If ray.dir has unit
        /// length, d is 1 minus the cosine of the angle to the point. The 0.0005 limit keeps points
        /// within about 1.8 degrees, and points behind the ray give d near 2 and are skipped.
        /// </summary>
        public int findPoint(Ray3D ray) {
            float minDist = -1;
            int id = -1;
            for(int i = 0; i < pointList.Count; i++) {
                Vector4 dir = (pointList[i] - ray.pos).Normalized();
                float d = 1 - Vector3.Dot(dir.Xyz, ray.dir);
                if(d < 0.0005) {
                    // The smallest d wins; id == -1 lets the first accepted point in even though
                    // minDist starts at -1.
                    if(d < minDist || id == -1) {
                        id = i;
                        minDist = d;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Bounds-checked read; on failure v is the zero vector and false is returned.
        /// </summary>
        bool tryGetPoint(int id, out Vector4 v) {
            v = new Vector4();
            if(id < 0 || id >= pointList.Count) {
                return false;
            }
            v = pointList[id];
            return true;
        }

        /// <summary>
        /// Out-of-range ids are ignored silently. The new position bypasses transform and
        /// deduplication.
        /// </summary>
        public void editPoint(int id, Vector4 nPos) {
            if(id > -1 && id < pointList.Count) {
                pointList[id] = nPos;
                dirty = true;
            }
        }

        /// <summary>
        /// Drops every triangle that uses the point, then shifts the higher indices down by one.
        /// This keeps the remaining triangles pointing at the same positions once
        /// pointList.RemoveAt closes the gap.
        /// </summary>
        void removePointFromTriangles(int id) {
            // Matches are collected first because removing from triangleList inside the index loop
            // would skip the element after each removal.
            List<Tri> rem = new List<Tri>();
            for(int i = 0; i < triangleList.Count; i++) {
                Tri t = triangleList[i];
                if(t.v0 == id || t.v1 == id || t.v2 == id) {
                    rem.Add(t);
                }
            }
            for(int i = 0; i < rem.Count; i++) {
                removeTriangle(rem[i]);
            }
            // No remaining triangle still names id, so >= here acts as >. With id 4, index 7
            // becomes 6, which is where RemoveAt moves that point.
            for(int i = 0; i < triangleList.Count; i++) {
                Tri t = triangleList[i];
                if(t.v0 >= id) t.v0--;
                if(t.v1 >= id) t.v1--;
                if(t.v2 >= id) t.v2--;
            }
        }


        /// <summary>
        /// The order matters: triangles must be renumbered against the same id that RemoveAt then
        /// deletes.
        /// </summary>
        public void removePoint(int id) {
            removePointFromTriangles(id);
            pointList.RemoveAt(id);
            dirty = true;
        }

        /// <summary>
        /// Removes points one at a time and rewrites the caller's list as it goes, so later ids
        /// still name the intended points.
        /// </summary>
        public void removePoints(List<int> pointIds) {            
            for(int i = 0; i < pointIds.Count; i++) {
                int id = pointIds[i];
                removePointFromTriangles(id);
                // After each removal, ids at or above the removed one drop by one. For [2, 5],
                // removing 2 turns the list into [1, 4], and index 4 is then the point that was 5.
                for(int j = 0; j < pointIds.Count; j++) {
                    if(pointIds[j] >= id) {
                        pointIds[j]--;
                    }
                }
                pointList.RemoveAt(id);
            }
            dirty = true;
        }

        /// <summary>
        /// Builds a closed prism from a polygon. It fan-triangulates the polygon from verts[0] for
        /// the front cap, copies that cap shifted by depth for the back, and adds one side quad per
        /// polygon edge. Polygons with fewer than three vertices add nothing.
        /// </summary>
        public void addExtrudedPoly(Polygon poly, float depth) {
            if(poly.verts.Count < 3) return;
            // The extrusion runs along +X by depth, whatever the polygon's orientation.
            Vector4 offset = new Vector4(depth, 0, 0, 0);

            Vector4 normalTransform = new Vector4(poly.getNormal() * 0.1f, 0);

            Vector4 origin = poly.verts[0];
            // The fan uses triangles (0, i-1, i). With four vertices, i = 2 gives (0,1,2) and i =
            // 3 gives (0,2,3).
            for(int i=2; i<poly.verts.Count; i++) {
                Vector4 a0 = origin;
                Vector4 a1 = poly.verts[i-1];
                Vector4 a2 = poly.verts[i];

                addTriangle(a0, a1, a2);
                // The second and third corners are swapped, so the back cap winds the opposite way
                // to the front.
                addTriangle(a0 + offset, a2 + offset, a1 + offset);
                // Side quads cover edge 0-1 on the first step, edge (i-1)-i on every step, and the
                // closing edge last-0 on the final step. Every polygon edge is covered exactly
                // once.
                if(i == 2) addQuad(a0, a1, a1 + offset, a0 + offset);
                addQuad(a1, a2, a2 + offset, a1 + offset);
                if(i == poly.verts.Count - 1) addQuad(a2, a0, a0 + offset, a2 + offset);
            }
        }

        /// <summary>
        /// Stores the indices as given, with no range check and no UVs.
        /// </summary>
        public void addTriangle(int id0, int id1, int id2) {
            triangleList.Add(new Tri(id0, id1, id2));
            dirty = true;
        }

        /// <summary>
        /// Each corner goes through addPoint, so it is transformed and merged with any existing
        /// point within 0.001.
        /// </summary>
        public void addTriangle(Vector4 v0, Vector4 v1, Vector4 v2) {
            int id0 = addPoint(v0);
            int id1 = addPoint(v1);
            int id2 = addPoint(v2);
            addTriangle(id0, id1, id2);
        }

        /// <summary>
        /// List.Remove drops the first element equal to triangle.
        /// </summary>
        public void removeTriangle(Tri triangle) {
            triangleList.Remove(triangle);
            dirty = true;
        }

        /// <summary>
        /// Moves each point toward the SDF surface along the gradient measured at its current
        /// position. It optionally stores -gradient as that point's normal.
        /// </summary>
        public void shrinkTo(SDF sdf, float amount, bool normals = true) {
            for(int i=0; i<pointList.Count; i++) {
                Vector4 p = pointList[i];
                Vector3 grad = sdf.getGradient(p);
                // Builds a segment from 20 gradient lengths behind the point to 20 ahead, so
                // castRay can find a crossing on either side.
                Vector4 a = new Vector4(p.Xyz - grad*20, 1);
                Vector4 b = new Vector4(p.Xyz + grad*20, 1);
                float along = sdf.castRay(a, b);
                // along is used as a fraction of segment a-b. amount blends from the old position
                // (0) to the hit point (1); with 0.25 the point moves a quarter of the way.
                pointList[i] = (p * (1-amount)) + (a + (b - a) * along) * amount;
                if(normals) {
                    // Normals are written by point index. A short list grows one entry at a time,
                    // which keeps it aligned because i reaches Count exactly when an entry is
                    // missing.
                    if(i >= normalList.Count) {
                        normalList.Add(-grad);
                    } else {
                        normalList[i] = -grad;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes apart random pairs of points that sit closer than edgeLength, then advances all
        /// points by their accumulated forces.
        /// </summary>
        public void relax(float edgeLength, float amount) {
            if(forceList.Count != pointList.Count) {
                forceList.Clear();
                for(int i=0; i<pointList.Count; i++) {
                    forceList.Add(new Vector3());
                }
            }

            // Each call samples only ten random pairs; a pair drawing the same index twice is
            // skipped.
            for(int i = 0; i < 10; i++) {
                int id0 = rnd.Next(pointList.Count);
                int id1 = rnd.Next(pointList.Count);
                if(id0 == id1) continue;
                Vector4 dif4 = pointList[id1] - pointList[id0];
                Vector3 dif = dif4.Xyz;;

                float len = dif.Length;
                if(len != 0) dif *= 1 / len;
                len -= edgeLength;

                // Only pairs closer than edgeLength act. With edgeLength 1 and distance 0.4, len
                // is -0.6, so id0 gets 0.006 away from id1 and id1 the opposite.
                if(len < 0) {
                    forceList[id0] += dif * len * 0.01f;
                    forceList[id1] -= dif * len * 0.01f;
                }
            }
            
            // Integrates the forces and forces W back to 1. The damping lets the motion carry into
            // later calls and then fade.
            for(int i = 0; i < pointList.Count; i++) {
                pointList[i] = new Vector4(pointList[i].Xyz + forceList[i], 1f);
                forceList[i] *= 0.9f;
            }
        }
        
        /// <summary>
        /// Treats every triangle edge as a spring toward edgeLength. Long edges pull their ends
        /// together and short ones push them apart, and the forces are applied with the same
        /// damping as relax.
        /// </summary>
        public void relax2(SDF sdf, float edgeLength, float amount) {
            if(forceList.Count != pointList.Count) {
                forceList.Clear();
                for(int i = 0; i < pointList.Count; i++) {
                    forceList.Add(new Vector3());
                }
            }

            // With amount 1 the factor is 0.5. An edge shared by two triangles is visited twice,
            // once per triangle.
            amount *= 0.5f;

            for(int j = 0; j < triangleList.Count; j++) {
                Tri t = triangleList[j];
                Vector4 p0 = pointList[t.v0];
                Vector4 p1 = pointList[t.v1];
                Vector4 p2 = pointList[t.v2];
                
                Vector3 d0 = p1.Xyz - p0.Xyz;
                Vector3 d1 = p2.Xyz - p1.Xyz;
                Vector3 d2 = p0.Xyz - p2.Xyz;
                float l0 = d0.Length;
                float l1 = d1.Length;
                float l2 = d2.Length;

                float ll0 = l0 - edgeLength;
                float ll1 = l1 - edgeLength;
                float ll2 = l2 - edgeLength;

                if(l0 != 0) {
                    d0 *= 1f/l0;
                }
                if(l1 != 0) {
                    d1 *= 1f/l1;
                }
                if(l2 != 0) {
                    d2 *= 1f/l2;
                }
                
                // d0 points from v0 to v1. For an edge of length 3, edgeLength 2 and halved amount
                // 0.5, ll0 is 1, so v0 gains 0.5 * d0 toward v1 and v1 gains the opposite.
                forceList[t.v0] += ll0 * d0 * amount;
                forceList[t.v1] += -ll0 * d0 * amount;

                forceList[t.v1] += ll1 * d1 * amount;
                forceList[t.v2] += -ll1 * d1 * amount;

                forceList[t.v2] += ll2 * d2 * amount;
                forceList[t.v0] += -ll2 * d2 * amount;
            }

            // Applies the forces and then scales them by 0.9, so a constant pull builds up
            // momentum over calls.
            for(int i = 0; i < pointList.Count; i++) {
                Vector4 point = pointList[i];
                pointList[i] = new Vector4(point.Xyz + forceList[i], 1f);
                forceList[i] *= 0.9f;
            }
        }

        /// <summary>
        /// Each pass replaces every triangle with two by splitting its v2-v0 edge at the midpoint.
        /// The triangle count doubles per pass, so the 12 triangles of a box become 192 after four
        /// passes.
        /// </summary>
        public void splitSteps(int n) {
            for(int i=0; i<n; i++) {                
                List<int> newVerts = new List<int>();
                List<Tri> remove = new List<Tri>();
                // Only pointList changes while the loop runs. New triangles are queued in newVerts
                // and added afterwards, because adding to triangleList inside the foreach would
                // throw.
                foreach(Tri t in triangleList) {
                    Vector4 v0 = pointList[t.v0];
                    Vector4 v1 = pointList[t.v1];
                    Vector4 v2 = pointList[t.v2];

                    remove.Add(t);
                    splitTri(v2, v0, t.v0, t.v1, t.v2, newVerts);
                }
                foreach(Tri t in remove) {
                    removeTriangle(t);
                }
                // newVerts holds index triples, three entries per new triangle.
                for(int j=0; j<newVerts.Count; j+=3) {
                    addTriangle(newVerts[j + 0], newVerts[j + 1], newVerts[j + 2]);
                }
            }
        }

        /// <summary>
        /// Splits only triangles whose longest edge is at least maxD and returns how many were
        /// split. Like splitSteps, it queues the new triangles until the enumeration ends.
        /// </summary>
        public int split(float maxD) {
            List<int> newVerts = new List<int>();
            List<Tri> remove = new List<Tri>();
            int numSplits = 0;
            foreach(Tri t in triangleList) {
                Vector4 v0 = pointList[t.v0];
                Vector4 v1 = pointList[t.v1];
                Vector4 v2 = pointList[t.v2];
                
                // These lengths are taken on Vector4, so they include any W difference.
                float d0 = (v0 - v1).Length;
                float d1 = (v1 - v2).Length;
                float d2 = (v2 - v0).Length;

                float maxdd = Math.Max(d0, Math.Max(d1, d2));

                // Whichever edge is longest, the cut is always made on edge v2-v0.
                if(maxdd >= maxD) {
                    remove.Add(t);
                    splitTri(v2, v0, t.v0, t.v1, t.v2, newVerts);
                    numSplits++;
                }
            }
            foreach(Tri t in remove) {
                removeTriangle(t);
            }
            for(int j = 0; j < newVerts.Count; j += 3) {
                addTriangle(newVerts[j + 0], newVerts[j + 1], newVerts[j + 2]);
            }

            return numSplits;
        }

        /// <summary>
        /// a and b are the positions of the edge being cut. Because the midpoint goes through
        /// addPoint, the neighbour that splits the same edge reuses the point. For triangle (0,1,2)
        /// with midpoint c on edge 2-0, the outputs (1,c,0) and (2,c,1) are rotations of (0,1,c)
        /// and (1,2,c), so the winding is kept.
        /// </summary>
        void splitTri(Vector4 a, Vector4 b, int id0, int id1, int id2, List<int> newTris) {
            Vector4 v = (a + b) * 0.5f;
            int cid = addPoint(v);

            newTris.Add(id1);
            newTris.Add(cid);
            newTris.Add(id0);
            newTris.Add(id2);
            newTris.Add(cid);
            newTris.Add(id1);
        }
        
        void subTri(bool split, Vector4 v0, Vector4 v1, int id0, int id1, int cid, List<int> newTris) {
            if(split) {
                Vector4 v = (v0 + v1) * 0.5f;
                int idm = addPoint(v);

                newTris.Add(id0);
                newTris.Add(idm);
                newTris.Add(cid);
                newTris.Add(idm);
                newTris.Add(id1);
                newTris.Add(cid);
            } else {
                newTris.Add(id0);
                newTris.Add(id1);
                newTris.Add(cid);
            }            
        }

        /// <summary>
        /// Adds two triangles covering id0..id3 in that cyclic order, along with six UVs that map
        /// id0 to (0,0), id1 to (1,0), id2 to (1,1) and id3 to (0,1).
        /// </summary>
        public void addQuad(int id0, int id1, int id2, int id3, int dir = 1) {
            Vector2 a = new Vector2(0, 0);
            Vector2 b = new Vector2(1, 0);
            Vector2 c = new Vector2(1, 1);
            Vector2 d = new Vector2(0, 1);
            // dir >= 0 uses diagonal id0-id2 and a negative dir uses id1-id3. Both keep the corner
            // order and therefore the facing.
            if(dir >= 0) {
                triangleList.Add(new Tri(id0, id1, id2));
                triangleList.Add(new Tri(id2, id3, id0));

                // UVs are appended in the same corner order as the two triangles just added.
                uvList.Add(a);
                uvList.Add(b);
                uvList.Add(c);
                uvList.Add(c);
                uvList.Add(d);
                uvList.Add(a);
            } else {
                triangleList.Add(new Tri(id3, id0, id1));
                triangleList.Add(new Tri(id1, id2, id3));

                uvList.Add(d);
                uvList.Add(a);
                uvList.Add(b);
                uvList.Add(b);
                uvList.Add(c);
                uvList.Add(d);
            }
            dirty = true;
        }

        /// <summary>
        /// Same layout as the overload above, with caller-supplied UVs in place of the fixed unit
        /// square.
        /// </summary>
        public void addQuad(int id0, int id1, int id2, int id3, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3, int dir = 1) {
            if(dir >= 0) {
                triangleList.Add(new Tri(id0, id1, id2));
                triangleList.Add(new Tri(id2, id3, id0));

                uvList.Add(uv0);
                uvList.Add(uv1);
                uvList.Add(uv2);
                uvList.Add(uv2);
                uvList.Add(uv3);
                uvList.Add(uv0);
            } else {
                triangleList.Add(new Tri(id3, id0, id1));
                triangleList.Add(new Tri(id1, id2, id3));

                uvList.Add(uv3);
                uvList.Add(uv0);
                uvList.Add(uv1);
                uvList.Add(uv1);
                uvList.Add(uv2);
                uvList.Add(uv3);
            }
            dirty = true;
        }

        /// <summary>
        /// The corners pass through addPoint, so they are transformed and welded to existing points
        /// before the quad is built.
        /// </summary>
        public void addQuad(Vector4 v0, Vector4 v1, Vector4 v2, Vector4 v3, int dir = 1) {
            int id0 = addPoint(v0);
            int id1 = addPoint(v1);
            int id2 = addPoint(v2);
            int id3 = addPoint(v3);
            addQuad(id0, id1, id2, id3, dir);
            dirty = true;
        }

        public void addQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, int dir = 1) {
            int id0 = addPoint(v0);
            int id1 = addPoint(v1);
            int id2 = addPoint(v2);
            int id3 = addPoint(v3);
            addQuad(id0, id1, id2, id3, dir);
            dirty = true;
        }

        public void addQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3, int dir = 1) {
            int id0 = addPoint(v0);
            int id1 = addPoint(v1);
            int id2 = addPoint(v2);
            int id3 = addPoint(v3);
            addQuad(id0, id1, id2, id3, uv0, uv1, uv2, uv3, dir);
            dirty = true;
        }

        /// <summary>
        /// forceList is left alone; relax and relax2 rebuild it once its count no longer matches
        /// pointList.
        /// </summary>
        public void clear() {
            pointList.Clear();
            triangleList.Clear();
            normalList.Clear();
            uvList.Clear();
            dirty = true;
        }

        /// <summary>
        /// Only points and triangles are replaced; this mesh keeps its own normals and UVs. Points
        /// are copied directly, bypassing transform and deduplication, so the source indices remain
        /// valid.
        /// </summary>
        public void copyFrom(TriMesh mesh) {
            pointList.Clear();
            triangleList.Clear();
            foreach(Vector4 pnt in mesh.pointList) {
                pointList.Add(pnt);
            }
            foreach(Tri tri in mesh.triangleList) {
                addTriangle(tri.v0, tri.v1, tri.v2);
            }
            dirty = true;
        }
        
        /// <summary>
        /// For each point, castRay gives a fraction along the path from the point to pivot. Points
        /// where that fraction is below s move to the hit; the rest are deleted together with their
        /// triangles. A null sdf leaves the mesh unchanged.
        /// </summary>
        public void project(SDF sdf, Vector4 pivot, float rad, float s) {
            if(sdf == null) return;
            List<int> remove = new List<int>();
            for(int i = 0; i < pointList.Count; i++) {
                Vector4 p = pointList[i];
                float at = sdf.castRay(p, pivot, rad);
                if(at < s) {
                    pointList[i] = p + (pivot - p) * at;
                } else {
                    remove.Add(i);
                }
            }
            
            // removePoints runs after the loop because deleting inside it would shift the indices
            // still being visited.
            removePoints(remove);

            // Normals are rebuilt from scratch, one per surviving point, so they stay aligned with
            // pointList.
            normalList.Clear();
            foreach(Vector4 p in pointList) {
                normalList.Add(-sdf.getGradient(p));
            } 
        }
        
        /// <summary>
        /// Box whose full sizes are twice the primitive's radii, placed by its sys.
        /// </summary>
        public static TriMesh sdfBox(sdfBox box) {
            return createBox(box.sys, box.radii.X * 2, box.radii.Y * 2, box.radii.Z * 2);
        }

        /// <summary>
        /// Builds a box of the given sizes in the SDF's frame, subdivides it steps times and
        /// projects its points toward the SDF's position.
        /// </summary>
        public static TriMesh sdfShrinkbox(SDF sdf, Vector3 sizes, int steps = 4) {
            TriMesh box = createBox(sdf.sys, sizes.X, sizes.Y, sizes.Z);
            float mx = Math.Max(Math.Max(sizes.X, sizes.Y), sizes.Z);
            box.splitSteps(steps);
            box.project(sdf, sdf.sys.Pos, 0, 1f);
            return box;
        }

        /// <summary>
        /// Same procedure as sdfShrinkbox, with the box sized from the ellipsoid radii.
        /// </summary>
        public static TriMesh sdfEllipsoid(sdfEllipsoid sphere, int steps = 4) {
            TriMesh pb = createBox(sphere.sys, sphere.radii.X * 2, sphere.radii.Y * 2, sphere.radii.Z * 2);
            float mx = Math.Max(Math.Max(sphere.radii.X, sphere.radii.Y), sphere.radii.Z);
            pb.splitSteps(steps);
            pb.project(sphere, sphere.sys.Pos, 0, 1);
            return pb;
        }

        /// <summary>
        /// Box enclosing the cone: the larger of the two radii sets X and Z, and twice the Y
        /// distance between a and b sets the height. It then gets four split passes and projection.
        /// </summary>
        public static TriMesh sdfRoundedCone(sdfRoundedCone cone) {
            float r = Math.Max(cone.r1, cone.r2);
            float h = Math.Abs(cone.a.Y - cone.b.Y);
            TriMesh pb = createBox(cone.sys, r * 2, h * 2, r * 2);
            pb.splitSteps(4);
            pb.project(cone, cone.sys.Pos, 0, 1);
            return pb;

        }

        /// <summary>
        /// Corners are mapped into world space by quad.sys.mat. The second quad repeats them in
        /// reverse order, so the surface has triangles facing both ways.
        /// </summary>
        public static TriMesh sdfQuad(sdfQuad quad) {
            TriMesh box = new TriMesh();
            int id0 = box.addPoint(quad.a * quad.sys.mat);
            int id1 = box.addPoint(quad.b * quad.sys.mat);
            int id2 = box.addPoint(quad.c * quad.sys.mat);
            int id3 = box.addPoint(quad.d * quad.sys.mat);
            box.addQuad(id0, id1, id2, id3);
            box.addQuad(id1, id0, id3, id2);
            return box;
        }

        /// <summary>
        /// Adds one primitive's shape in local units. Each point is mapped through sys, or through
        /// a new System3D(0, 0, 0) when sys is null.
        /// </summary>
        public void addSdfPrimitive(sdfPrimitive obj, System3D sys = null) {
            // transform stays set after this returns, so every later addPoint on this mesh is also
            // mapped by it.
            transform = sys;
            if(transform == null) {
                transform = new System3D(0, 0, 0);
            }
            switch(obj.type) {
                // NONE, UNION and any type not listed add no geometry.
                case sdfType.NONE:
                    break;
                case sdfType.UNION:
                    break;
                case sdfType.BOX:
                    addBox(obj.radii);
                    break;
                case sdfType.PYRAMID:
                    addPyramid(obj.radii);
                    break;
                // r1 scales the top ring: 1 keeps it equal to the bottom for a cylinder, and 0
                // collapses it to a point for a cone.
                case sdfType.CYLINDER:
                    addCone(obj.radii, 1, true);
                    break;
                case sdfType.CONE:
                    addCone(obj.radii, 0, true);
                    break;
                case sdfType.PLANE:
                    addPlane(obj.radii);
                    break;
                case sdfType.CAPSULE:
                    addCapsule(obj.radii);
                    break;
                case sdfType.ELLIPSOID:
                    addSpherical(obj.radii);
                    break;
            }
        }

        /// <summary>
        /// Segment count around cones and domes. addDome1 uses a quarter of it for rings from rim
        /// to pole.
        /// </summary>
        const int res = 16;

        /// <summary>
        /// Flat quad on y = 0 spanning plus and minus radii.X and radii.Z; the cDn offset cancels
        /// the corners' Y of +1.
        /// </summary>
        void addPlane(Vector3 radii) {
            int id0 = addPoint((v0 + cDn) * radii);
            int id1 = addPoint((v1 + cDn) * radii);
            int id2 = addPoint((v5 + cDn) * radii);
            int id3 = addPoint((v4 + cDn) * radii);
            addQuad(id0, id1, id2, id3);
        }

        /// <summary>
        /// Eight shared corners and six faces, each added as a quad in the same corner pattern as
        /// addBox(System3D, ...).
        /// </summary>
        void addBox(Vector3 radii) {
            int id0 = addPoint(v0 * radii);
            int id1 = addPoint(v1 * radii);
            int id2 = addPoint(v2 * radii);
            int id3 = addPoint(v3 * radii);
            int id4 = addPoint(v4 * radii);
            int id5 = addPoint(v5 * radii);
            int id6 = addPoint(v6 * radii);
            int id7 = addPoint(v7 * radii);
            addQuad(id0, id1, id2, id3);
            addQuad(id5, id4, id7, id6);
            addQuad(id4, id5, id1, id0);
            addQuad(id1, id5, id6, id2);
            addQuad(id3, id2, id6, id7);
            addQuad(id4, id0, id3, id7);
        }

        /// <summary>
        /// Unit-cube faces. The +X and -X faces are moved 0.1 inward, so their corners become
        /// separate points and are not welded to the other four faces.
        /// </summary>
        public void addInsetBox(Vector3 radii) {
            Vector3 ix = new Vector3(0.1f, 0, 0);
            Vector3 iy = new Vector3(0, 0.1f, 0);
            Vector3 iz = new Vector3(0, 0, 0.1f);

            addQuad(v0, v1, v2, v3);
            addQuad(v5, v4, v7, v6);
            addQuad(v4, v5, v1, v0);

            addQuad(v1 - ix, v5 - ix, v6 - ix, v2 - ix);
            addQuad(v3, v2, v6, v7);
            addQuad(v4 + ix, v0 + ix, v3 + ix, v7 + ix);
        }


        /// <summary>
        /// Apex at (0, radii.Y, 0) over the y = -radii.Y base. The base is a quad and each side a
        /// triangle to the apex.
        /// </summary>
        void addPyramid(Vector3 radii) {
            int idC = addPoint(cUp * radii);
            int id0 = addPoint(v2 * radii);
            int id1 = addPoint(v3 * radii);
            int id2 = addPoint(v6 * radii);
            int id3 = addPoint(v7 * radii); ;
            addQuad(id1, id0, id2, id3);
            addTriangle(idC, id0, id1);
            addTriangle(idC, id1, id3);
            addTriangle(idC, id3, id2);
            addTriangle(idC, id2, id0);
        }

        /// <summary>
        /// The radius is the smaller of X and Z. For radii (1,3,2), r is 1, the open cylinder spans
        /// y from -2 to 2, and hemispheres of radius 1 centred at y = plus and minus 2 reach y =
        /// plus and minus 3. Their rims land on the cylinder's ring points, so addPoint welds them.
        /// </summary>
        void addCapsule(Vector3 radii) {
            float r = Math.Min(radii.X, radii.Z);
            Vector3 cr = new Vector3(r, radii.Y - r, r);
            Vector3 ccr = new Vector3(r);
            addCone(cr, 1, false);
            addDome1(new Vector3(0, radii.Y - r, 0), 1, ccr);
            addDome1(new Vector3(0, -radii.Y + r, 0), -1, ccr);
        }

        /// <summary>
        /// Subdivides each cube face into a patch and pushes its points onto the ellipsoid. Shared
        /// patch edges weld through addPoint.
        /// </summary>
        void addSpherical(Vector3 radii) {
            Vector3 cp = new Vector3();
            addPatch(radii, v0 * radii, v1 * radii, v2 * radii, v3 * radii, cp);
            addPatch(radii, v5 * radii, v4 * radii, v7 * radii, v6 * radii, cp);
            addPatch(radii, v4 * radii, v5 * radii, v1 * radii, v0 * radii, cp);
            addPatch(radii, v1 * radii, v5 * radii, v6 * radii, v2 * radii, cp);
            addPatch(radii, v3 * radii, v2 * radii, v6 * radii, v7 * radii, cp);
            addPatch(radii, v4 * radii, v0 * radii, v3 * radii, v7 * radii, cp);
        }

        /// <summary>
        /// Hemisphere as a 17 by 5 grid. Rings go from the rim at iy = 0 to the pole at iy = 4,
        /// where all 17 points merge into one.
        /// </summary>
        void addDome1(Vector3 p0, float dir, Vector3 radii) {
            int nx = res;
            int ny = res/4;

            double r0x = nx * 0.5;
            double r0y = ny;

            List<int> ids = new List<int>();
            for(int iy = 0; iy <= ny; iy++) {
                // tiy * 0.5 runs from 0 to pi/2; its sine is the height and its cosine the ring
                // radius.
                double tiy = (iy / r0y) * Math.PI;
                float ty = (float)Math.Sin(tiy * 0.5f);
                float tx = (float)Math.Cos(tiy * 0.5f);
                for(int ix = 0; ix <= nx; ix++) {
                    // ix from 0 to 16 covers a full turn, so ix = 16 lands on ix = 0 and is welded
                    // to it.
                    double ptx = (ix / r0x) * Math.PI;
                    float px = (float)Math.Sin(ptx);
                    float pz = (float)Math.Cos(ptx);
                    // For dir = -1, negating both X and Y is a half-turn about Z rather than a
                    // mirror, so the lower dome keeps the upper dome's winding.
                    Vector3 p = new Vector3(px * tx * dir, ty * dir, pz * tx) * radii + p0;
                    int id = addPoint(p);
                    ids.Add(id);
                }
            }
            addGrid(ids, nx, ny);
        }

        /// <summary>
        /// ids is row-major with nx + 1 entries per row and must hold at least (nx+1)*(ny+1) of
        /// them.
        /// </summary>
        void addGrid(List<int> ids, int nx, int ny) {
            int rx = nx + 1;
            for(int ix = 0; ix < nx; ix++) {
                for(int iy = 0; iy < ny; iy++) {
                    // On alternate cells the corner order is rotated by one, which moves addQuad's
                    // diagonal from id0-id2 to id1-id3 in a checkerboard.
                    int alt = ((ix + iy)%2);
                    int id0 = ids[(ix + 0) + (iy + 0) * rx];
                    int id1 = ids[(ix + 1) + (iy + 0) * rx];
                    int id2 = ids[(ix + 1) + (iy + 1) * rx];
                    int id3 = ids[(ix + 0) + (iy + 1) * rx];
                    if(alt == 0) {
                        addQuad(id0, id1, id2, id3);
                    } else {
                        addQuad(id1, id2, id3, id0);
                    }
                }
            }
        }

        /// <summary>
        /// Divides by radii to reach unit-sphere space, normalises, and scales back, giving the
        /// ellipsoid point in the same direction from the centre. A zero vector is returned
        /// unchanged.
        /// </summary>
        Vector3 shrinkSphere(Vector3 p, Vector3 radii) {
            Vector3 mp = new Vector3(p.X / radii.X, p.Y / radii.Y, p.Z/radii.Z);
            float len = mp.Length;
            if(len > 0) mp /= len;
            return mp * radii;
        }
        
        /// <summary>
        /// Builds a 7 by 7 grid (nw = nh = 6) across the face a, b, c, d: 49 points and 36 quads,
        /// or 72 triangles per face.
        /// </summary>
        void addPatch(Vector3 radii, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 p0) {
            float sw = 6;
            float sh = 6;
            int nw = (int)Math.Ceiling(sw);;
            int nh = (int)Math.Ceiling(sh);

            List<int> ids = new List<int>();

            // Rows blend a toward d and b toward c; each row then blends its left end toward its
            // right end, so a is grid (0,0) and c is (6,6).
            for(int y = 0; y <= nh; y++) {
                float fy = (float)y/nh;
                Vector3 va = a * (1 - fy) + d * fy;
                Vector3 vb = b * (1 - fy) + c * fy;
                for(int x = 0; x <= nw; x++) {
                    float fx = (float)x/nw;
                    Vector3 v = va * (1 - fx) + vb * fx;
                    v = shrinkSphere(v, radii) + p0;
                    int id = addPoint(v);
                    ids.Add(id);
                }
            }

            addGrid(ids, nw, nh);

        }

        /// <summary>
        /// Ring of res segments with an optional centre cap on each end. rad0 is the bottom radius
        /// and rad1 the top radius scaled by r1. With r1 = 0, every top ring point equals the apex,
        /// so the sides become a fan to the tip.
        /// </summary>
        void addCone(Vector3 radii, float r1, bool closed) {
            int segments = res;
            float sy0 = 1;
            Vector3 rad0 = new Vector3(radii.X * sy0, radii.Y, radii.Z * sy0);
            Vector3 rad1 = new Vector3(radii.X * r1, radii.Y, radii.Z * r1);
            double r0x = segments * 0.5;

            int last0 = -1;
            int last1 = -1;

            int current0 = -1;
            int current1 = -1;

            // Cap centres at (0, radii.Y, 0) and (0, -radii.Y, 0).
            int idC0 = addPoint(cUp * rad1);
            int idC1 = addPoint(cDn * rad0);
            
            current0 = addPoint(new Vector3(0, 1, 1) * rad1);
            current1 = addPoint(new Vector3(0, -1, 1) * rad0);
            
            // Angle i * 2pi / 16 starts one step past the seed points at angle 0. i = 16 returns
            // to angle 0 and is welded to the seed.
            for(int i = 1; i <= segments; i++) {
                double tx = (i / r0x) * Math.PI;
                float fx = (float)Math.Sin(tx);
                float fz = (float)Math.Cos(tx);

                last0 = current0;
                last1 = current1;
                
                current0 = addPoint(new Vector3(fx, 1, fz) * rad1);
                current1 = addPoint(new Vector3(fx, -1, fz) * rad0);

                if(last0 == -1) continue;
                // The centre is passed twice, so addQuad's first triangle is the cap slice. The
                // bottom cap lists its ring in reverse so it faces the other way.
                if(closed && r1 > 0) addQuad(last0, current0, idC0, idC0);
                if(closed && sy0 > 0) addQuad(current1, last1, idC1, idC1);
                
                // Side quad between the previous and current angle on both rings.
                addQuad(last0, last1, current1, current0);
            }
        }
        
        /// <summary>
        /// Each source point is mapped by sys and then, when transform is set, by transform as well
        /// inside addPoint.
        /// </summary>
        public void addMesh(System3D sys, TriMesh mesh) {
            // Indices are offset by the original point count. This assumes every added point is
            // appended, so unique is true and addPoint never merges a point with an existing one.
            int n = pointList.Count;
            for(int i=0; i<mesh.pointList.Count; i++) {
                addPoint(sys.transform(mesh.pointList[i]), true);
            }
            for(int i = 0; i < mesh.triangleList.Count; i++) {
                Tri t = mesh.triangleList[i];
                addTriangle(n + t.v0, n + t.v1, n + t.v2);
            }
        }

        /// <summary>
        /// Rectangle of half-size w/2 by h/2 in sys's XY plane at z = 0. It is added as two
        /// triangles through addTriangle, so no UVs are appended.
        /// </summary>
        public void addQuad(System3D sys, float w, float h, int subdiv = 0) {
            w *= 0.5f;
            h *= 0.5f;
            Vector4 a = sys.transform(new Vector4(-w, h, 0, 1));
            Vector4 b = sys.transform(new Vector4(w, h, 0, 1));
            Vector4 c = sys.transform(new Vector4(w, -h, 0, 1));
            Vector4 d = sys.transform(new Vector4(-w, -h, 0, 1));
            
            int id0 = addPoint(a);
            int id1 = addPoint(b);
            int id2 = addPoint(c);
            int id3 = addPoint(d);

            addTriangle(id0, id1, id2);
            addTriangle(id2, id3, id0);
        }

        /// <summary>
        /// Converts half-extents to full sizes.
        /// </summary>
        public void addBox(System3D sys, Vector3 radii) {
            addBox(sys, radii.X*2, radii.Y*2, radii.Z*2);
        }

        /// <summary>
        /// Box of full size twice radii, refined by five split passes. Each pass splits only
        /// triangles with an edge of at least 0.5, so the final density depends on the box's size.
        /// </summary>
        public void addElipsoid(System3D sys, Vector3 radii) {
            addBox(sys, radii.X * 2, radii.Y * 2, radii.Z * 2);
            split(0.5f);
            split(0.5f);
            split(0.5f);
            split(0.5f);
            split(0.5f);
        }

        /// <summary>
        /// Same face layout as addBox(Vector3), with corners at plus and minus half of each size.
        /// </summary>
        public void addBox(System3D sys, float w, float h, float d, int subdiv = 0) {
            float sx = w * 0.5f;
            float sy = h * 0.5f;
            float sz = d * 0.5f;
            Vector3 right = sys.Right;
            Vector3 up = sys.Up;
            Vector3 dir = sys.Dir;
            // Each corner is mapped as a row vector by sys.mat before addPoint applies transform.
            Vector4 a = new Vector4(-sx, sy, -sz, 1) * sys.mat;
            Vector4 b = new Vector4(sx, sy, -sz, 1) * sys.mat;
            Vector4 c = new Vector4(sx, -sy, -sz, 1) * sys.mat;
            Vector4 d2 = new Vector4(-sx, -sy, -sz, 1) * sys.mat;
            Vector4 e = new Vector4(-sx, sy, sz, 1) * sys.mat;
            Vector4 f = new Vector4(sx, sy, sz, 1) * sys.mat;
            Vector4 g = new Vector4(sx, -sy, sz, 1) * sys.mat;
            Vector4 h2 = new Vector4(-sx, -sy, sz, 1) * sys.mat;

            int id0 = addPoint(a);
            int id1 = addPoint(b);
            int id2 = addPoint(c);
            int id3 = addPoint(d2);
            int id4 = addPoint(e);
            int id5 = addPoint(f);
            int id6 = addPoint(g);
            int id7 = addPoint(h2);            

            addQuad(id0, id1, id2, id3);       
            addQuad(id5, id4, id7, id6);       
            addQuad(id4, id5, id1, id0);       
            addQuad(id1, id5, id6, id2);       
            addQuad(id3, id2, id6, id7);       
            addQuad(id4, id0, id3, id7);
        }

        /// <summary>
        /// Fresh mesh with no transform, so only sys places the rectangle.
        /// </summary>
        public static TriMesh createQuad(System3D sys, float w, float h) {
            TriMesh mesh = new TriMesh();
            mesh.addQuad(sys, w, h);
            return mesh;
        }

        /// <summary>
        /// Fresh mesh with no transform holding one box.
        /// </summary>
        public static TriMesh createBox(System3D sys, float w, float h, float d) {
            TriMesh mesh = new TriMesh();
            mesh.addBox(sys, w, h, d);
            return mesh;
        }
        
        /// <summary>
        /// Moves coordinates outside the band from -midRad to midRad outward by radii on that axis.
        /// With midRad 0.5 and radii.X 2, X = 1 becomes 3, X = -1 becomes -3, and X = 0.2 stays
        /// put. The band test is &lt;= on the low side, so with midRad 0 a coordinate of exactly 0
        /// moves negative.
        /// </summary>
        public void stretch(float midRad, Vector3 radii) {
            for(int i=0; i<pointList.Count; i++) {
                Vector4 p = pointList[i];
                if(p.X <= -midRad) {
                    p.X -= radii.X;
                }
                if(p.X > midRad) {
                    p.X += radii.X;
                }
                if(p.Y <= -midRad) {
                    p.Y -= radii.Y;
                }
                if(p.Y > midRad) {
                    p.Y += radii.Y;
                }
                if(p.Z <= -midRad) {
                    p.Z -= radii.Z;
                }
                if(p.Z > midRad) {
                    p.Z += radii.Z;
                }
                pointList[i] = p;
            }
        }

        /// <summary>
        /// Like stretch on X and Z, except the push varies with height: it blends from lift0 at Y =
        /// start to lift1 at Y = end.
        /// </summary>
        public void taperY(float start, float end, float midRad, Vector3 lift0, Vector3 lift1) {
            for(int i=0; i<pointList.Count; i++) {
                Vector4 p = pointList[i];
                // f is 0 at start and 1 at end and is extrapolated beyond them. If end equals
                // start, f is infinite or NaN.
                float f = (p.Y - start) / (end - start);
                Vector3 lift = (1-f) * lift0 + f * lift1;
                if(p.X <= -midRad) {
                    p.X -= lift.X;
                }
                if(p.X > midRad) {
                    p.X += lift.X;
                }
                if(p.Z <= -midRad) {
                    p.Z -= lift.Z;
                }
                if(p.Z > midRad) {
                    p.Z += lift.Z;
                }
                pointList[i] = p;
            }
        }
        
        /// <summary>
        /// Same as taperY but measured along Z, and it pushes X and Y.
        /// </summary>
        public void taperZ(float start, float end, float midRad, Vector3 lift0, Vector3 lift1) {
            for(int i=0; i<pointList.Count; i++) {
                Vector4 p = pointList[i];
                float f = (p.Z - start) / (end - start);
                Vector3 lift = (1-f) * lift0 + f * lift1;
                if(p.X <= -midRad) {
                    p.X -= lift.X;
                }
                if(p.X > midRad) {
                    p.X += lift.X;
                }
                if(p.Y <= -midRad) {
                    p.Y -= lift.Y;
                }
                if(p.Y > midRad) {
                    p.Y += lift.Y;
                }
                pointList[i] = p;
            }
        }

        /// <summary>
        /// Per-mesh generator used by relax to pick random point pairs.
        /// </summary>
        Random rnd = new Random();
    }
}
