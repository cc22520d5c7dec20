/*
 * Places a parsed OBJ mesh in the scene and deforms it. Each vertex is first scaled, then sheared
 * and pushed outward by the eight deformation fields, then moved by pSys, which is built from the
 * position and rotation. getSDF and drawToBuffer both walk the mesh polygons and send every vertex
 * through transform, so the deformation affects the distance-field soup and the drawn geometry
 * alike. Colours come from the mesh's material library. They can be replaced by scene materials,
 * matched by the material's index in matlist. pSys must be set, by the six-argument constructor or
 * by update, before transform or drawing.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Linq;
using OTK3.basic;
using OTK3.sdf;
using OTK3.io;

namespace OTK3.mesh
{
    class ForgeAsset
    {
        public string name = "", collection, type;
        public Vector3 rotation = new Vector3(0, 0, 0), scale = new Vector3(1, 1, 1);
        public string group = "";
        public Vector4 position;
        public System3D pSys;
        public ObjMesh objMesh = new ObjMesh();
        public bool locked = false, hidden = false;
        /// <summary>
        /// These deformation values start at zero, which leaves vertices unchanged apart from
        /// scale. transform turns them into shear and offset terms, and reset zeroes them again.
        /// </summary>
        public float topX, botX, topZ, botZ, frontX, backX, frontY, backY;

        Dictionary<string, Vector4> sceneMaterials;
        /// <summary>
        /// replacementList runs parallel to objMesh.materials.matlist: entry i names the scene
        /// material that replaces the i-th material the OBJ used.
        /// </summary>
        List<string> replacementList;


        public ForgeAsset() { }

        public ForgeAsset(ObjMesh mesh, Vector4 position, Vector3 rotation, Vector3 scale, Dictionary<string, Vector4> sceneMaterials, List<string> replacementList)
        {
            this.objMesh = mesh;
            this.sceneMaterials = sceneMaterials;
            this.replacementList = replacementList;
            this.pSys = new System3D(position, rotation);
            this.scale = scale;
            
        }
        
        /// <summary>
        /// pSys is rebuilt from scratch, so the rotation given is absolute, not added to the
        /// previous one.
        /// </summary>
        public void update(Vector4 position, Vector3 rotation)
        {
            this.position = position;
            this.rotation = rotation;
            this.pSys = new System3D(position, rotation);
        }

        /// <summary>
        /// Starts from the mesh's own Kd colour, which is white for unknown names. If the material
        /// sits at index i in matlist and replacementList has an entry i, that entry is looked up
        /// in sceneMaterials. A name absent there leaves c as the default zero vector, because
        /// TryGetValue overwrites its out argument.
        /// </summary>
        private Vector4 getCol(string matname)
        {
            Vector4 c = objMesh.materials.getCol(matname);

            int i = objMesh.materials.matlist.IndexOf(matname);
            if (i > -1 && i < replacementList.Count)
            {
                string replName = replacementList[i];
                sceneMaterials.TryGetValue(replName, out c);
            }

            return c;
        }

        /// <summary>
        /// Only the deformation fields and scale return to neutral; position, rotation and pSys are
        /// left as they are.
        /// </summary>
        public void reset()
        {
            topX = botX = 0;
            topZ = botZ = 0;
            frontX = backX = 0;
            frontY = backY = 0; ;
            scale = new Vector3(1,1,1);
        }

        /// <summary>
        /// Order is scale, shear, offset, then pSys. Example: frontX = 0.2 and the rest zero gives
        /// FBdelX = 0.2 and Xavg = 0.1. The vertex (1, 0, 2) at scale 1 has X &gt; 0, so X becomes
        /// 1 + 0.2·2 = 1.4, then 1.4 + 0.1 = 1.5.
        /// </summary>
        public Vector4 transform(Vector4 v0)
        {
            // FBdelX and FBdelY shear X and Y in proportion to Z. Xavg, Yavg and Zavg push each
            // side of the mesh outward by a constant.
            float FBdelX = frontX - backX, FBdelY = backY - frontY, LRdelZ = botZ - topZ, LRdelX = botX - topX;
            float Xavg = (topX + botX + frontX + backX) * 0.5f, Yavg = (frontY + backY) * 0.5f, Zavg = (topZ + botZ) * 0.5f;

            Vector4 v1 = v0, v2;
            v1.Xyz *= this.scale;

            v2 = v1;
            // The sign of X picks the direction, so the two halves move apart or together
            // symmetrically. Vertices with X exactly 0 are not moved.
            if (FBdelX != 0)
            {
                if (v1.X < 0) v2.X += (-FBdelX) * v1.Z;
                if (v1.X > 0) v2.X += (FBdelX) * v1.Z;
            }
            v1 = v2;
            if (FBdelY != 0)
            {
                if (v1.Y < 0) v2.Y -= FBdelY * v1.Z;
                if (v1.Y > 0) v2.Y += FBdelY * v1.Z;
            }
            v1 = v2;
            
            v1 = v2;
            // The offsets test the sign of the input v0 rather than the sheared value, so a vertex
            // the shear carried across zero still moves with its original side.
            if (Xavg != 0)
            {
                if (v0.X < 0) v2.X -= Xavg;
                if (v0.X > 0) v2.X += Xavg;
            }
            v1 = v2;
            if (Yavg != 0)
            {
                if (v0.Y < 0) v2.Y -= Yavg;
                if (v0.Y > 0) v2.Y += Yavg;
            }
            v1 = v2;
            if (Zavg != 0)
            {
                if (v0.Z < 0) v2.Z -= Zavg;
                if (v0.Z > 0) v2.Z += Zavg;
            }
            v1 = v2;

            // pSys is applied last, so all deformation happens in the asset's local space.
            return pSys.transform(v1);
        }

        /// <summary>
        /// Each polygon of n vertices is fanned from its first vertex into n − 2 triangles.
        /// Polygons with fewer than three vertices add nothing.
        /// </summary>
        public sdfTriangleSoup getSDF()
        {
            sdfTriangleSoup sdf = new sdfTriangleSoup();

            foreach (List<uVert> poly in objMesh.baseMesh.polygons)
            {
                int count = poly.Count;
                for (int a = 2; a < count; a++)
                {
                    uVert u0 = poly[0], u1 = poly[(a - 1)], u2 = poly[a];
                    Vector4 v0 = this.transform(u0.v), v1 = this.transform(u1.v), v2 = this.transform(u2.v);


                    sdf.addTri(v0, v1, v2);
                }
            }

            return sdf;
        }

        /// <summary>
        /// In Faces mode polygons become fanned triangles; in any other mode each polygon edge
        /// becomes a line. For every primitive, colours and normals are written before the geometry
        /// call. Normals go through pSys.deltaTransform instead of transform, so the scale and
        /// deformation steps are not applied to them.
        /// </summary>
        public void drawToBuffer(HWLayer gfx, bool drawMats = true)
        {
            System3D matrix = this.pSys;

            foreach (List<uVert> poly in objMesh.baseMesh.polygons)
            {
                int count = poly.Count;
                if (gfx.fillMode == FillMode.Faces)
                {
                    
                    for (int a = 2; a < count; a++)
                    {
                        uVert u0 = poly[0], u1 = poly[(a - 1)], u2 = poly[a];

                        // Four colour entries are written for a three-vertex triangle, the last
                        // repeating u2's colour. With drawMats false every entry is gfx.col.
                        if (drawMats) gfx.writeData("vcolor", new Vector4[] { this.getCol(u0.mat), this.getCol(u1.mat), this.getCol(u2.mat), this.getCol(u2.mat) });
                        else gfx.writeData("vcolor", new Vector4[] { gfx.col, gfx.col, gfx.col, gfx.col });

                        gfx.writeData("vnormal", new Vector3[] { matrix.deltaTransform(u0.n), matrix.deltaTransform(u1.n), matrix.deltaTransform(u2.n) });

                        Vector4 v0 = this.transform(u0.v), v1 = this.transform(u1.v), v2 = this.transform(u2.v);

                        gfx.writeTriangle(v0, v1, v2);
                    }
                }
                else
                {
                    // The index (a + 1) % count wraps the last vertex back to the first, closing
                    // the outline. A one-vertex polygon yields a line from the vertex to itself.
                    for (int a = 0; a < count; a++)
                    {
                        uVert u0 = poly[a], u1 = poly[(a + 1) % count];

                        if (drawMats) gfx.writeData("vcolor", new Vector4[] { this.getCol(u0.mat), this.getCol(u1.mat), this.getCol(u1.mat) });
                        else gfx.writeData("vcolor", new Vector4[] { gfx.col, gfx.col, gfx.col });

                        gfx.writeData("vnormal", new Vector3[] { matrix.deltaTransform(u0.n), matrix.deltaTransform(u1.n) });

                        Vector4 v0 = this.transform(u0.v), v1 = this.transform(u1.v);

                        gfx.writeLine(v0, v1);
                    }
                }
            }
        }

    }
}
