/*
 * Loads a Wavefront OBJ file line by line into BaseMesh polygons. Vertices are scaled by the given
 * factor and mirrored on X, normals get the same mirroring, and the bounding box grows with each
 * vertex. A face line is resolved against the vertices, UVs and normals read before it, and each
 * corner is tagged with the current usemtl name. An mtllib line loads a material file, resolved
 * against the OBJ file's own directory, into materials. clear empties the lists, mesh and box but
 * keeps the materials.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using OTK3.io;
using OTK3.sdf;

namespace OTK3.mesh
{
    class ObjMesh
    {
        public string filename;

        /// <summary>
        /// These lists hold entries in file order, so a 1-based face index k maps to element k − 1.
        /// </summary>
        List<Vector4> verts = new List<Vector4>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        public List<Vector4> colors = new List<Vector4>();

        public AABB boundingBox = new AABB();

        public BaseMesh baseMesh = new BaseMesh();

        public MtlLib materials = new MtlLib();

        /// <summary>
        /// The material name stamped on each face corner; parse resets it to "default".
        /// </summary>
        String usemtl;

        public void clear()
        {
            baseMesh.clear();
            verts.Clear(); normals.Clear(); uvs.Clear(); colors.Clear();
            boundingBox = new AABB();
        }


        public void parse(string filename, Vector3 scale)
        {
            this.filename = filename;

            string[] lines, dirs = filename.Split('/');
            // Dropping the last path segment leaves the directory that contains the OBJ file.
            dirs = dirs.Take(dirs.Length - 1).ToArray();
            string dir = string.Join("/", dirs);



            try { lines = File.ReadAllLines(filename); }
            catch { Console.WriteLine("part missing: " + filename); return; }

            usemtl = "default";
            Dictionary<string, string> usedMaterials = new Dictionary<string, string>();

            foreach (string s0 in lines)
            {
                string[] arr = Regex.Replace(s0, "[ ]+", " ").Split(' ');
                switch (arr[0])
                {
                    case "v":

                        Vector4 v0 = TextParser.getVector4(arr, scale); 
                        // Negating X mirrors the mesh and flips its handedness. Normals get the
                        // same flip below so shading stays consistent.
                        v0.X *= -1;
                        verts.Add(v0);

                        boundingBox.addVertex(v0.Xyz);
                        break;
                    case "vt":

                        uvs.Add(TextParser.getVector2(arr));
                        break;
                    case "vn":

                        Vector3 n0 = TextParser.getVector3(arr).Normalized();
                        n0.X *= -1;
                        normals.Add(n0);
                        break;
                    case "mtllib":

                        // Only the first token is taken, so a file name containing a space is cut
                        // at that space.
                        string filebit = arr[1];

                        materials.parse(dir + "/" + filebit);

                        break;
                    case "usemtl":

                        string s = arr[1];
                        usemtl = s;

                        // matlist keeps first-use order, which is what ForgeAsset uses to index
                        // its replacement list.
                        if (!materials.matlist.Contains(s)) materials.matlist.Add(s);
                        
                        break;
                    case "f":
                        this.addPoly(arr);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each token after "f" is split on '/' and its indexes are converted from 1-based to
        /// 0-based: "3/1/2" gives vertex 2, UV 0, normal 1. When a token has no UV or normal part,
        /// the index falls back to 0, so the first one read so far is used if it exists. Corners
        /// whose vertex index is below 1 are skipped.
        /// </summary>
        private void addPoly(string[] arr)
        {
            int count = arr.Length - 1;
            List<uVert> poly = new List<uVert>();
            for (int a = 0; a < count; a++)
            {
                string[] s1 = arr[(a + 1)].Split('/');
                int detail = s1.Length;

                int iv, iu, iv2;

                iv = TextParser.getInt(s1[0]) - 1;
                iu = detail > 1 ? TextParser.getInt(s1[1]) - 1 : 0;
                iv2 = detail > 2 ? TextParser.getInt(s1[2]) - 1 : 0;

                if (iv > -1)
                {
                    uVert u0 = default(uVert);
                    u0.v = verts[iv];
                    if (iu > -1 && iu < uvs.Count)
                        u0.uv = uvs[iu];
                    if (iv2 > -1 && iv2 < normals.Count)
                        u0.n = normals[iv2];

                    u0.mat = this.usemtl;

                    poly.Add(u0);

                }
            }

            // The polygon is added even if every corner was skipped.
            baseMesh.polygons.Add(poly);

        }

    }
}
