/*
 * Represents a polygon in the XY plane extruded from bottom to bottom + height and turns it into
 * other forms: a MemStream2 record, text listings, triangle lists, OBJ text, face polygons and a
 * signed distance. Throughout, 2D X stays X, the extrusion runs along world Y and 2D Y becomes
 * world -Z. triangulate and exportTris call checkOrder and checkDoubles, so they can reorder and
 * drop vertices in place.
 */
using OTK3._main;

using OTK3.io;

using OTK3.math;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using OpenTK;
using Vector2 = OpenTK.Vector2;
using Vector3 = OpenTK.Vector3;


namespace OTK3._apps.action_2023;

internal class PolyBlock {
    public string name = "";
    public string type = "";
    public float bottom;
    public float height = 1.0f;

    public List<Vector2> verts = new();

    /// <summary>
    /// Field order must match parse; each vertex is written as a Vector4 with z 0 and w 1, of which
    /// parse keeps X and Y.
    /// </summary>
    public void serialize(MemStream2 stream) {
        stream.writeString(name);
        stream.writeString(type);
        stream.writeFloat(bottom);
        stream.writeFloat(height);
        stream.writeInt(verts.Count);
        foreach (var v in verts) {
            stream.writeVec(new Vector4(v.X, v.Y, 0, 1));
        }
    }

    public static PolyBlock parse(MemStream2 stream) {
        var b = new PolyBlock();
        b.name = stream.readString();
        b.type = stream.readString();
        b.bottom = stream.readFloat();
        b.height = stream.readFloat();
        var n = stream.readInt();
        for (int i = 0; i < n; i++) {
            b.verts.Add(stream.readVec().Xy);
        }

        return b;
    }

    public string exportTxt() {
        // Rounds to whole numbers padded to three digits, with a space in place of a plus sign:
        // 12.6 prints ' 013' and -4 prints '-004'.
        var format = " 000;-000";
        var txt = "//POLYBLOCK\n";
        txt += "name " + name + "\n";
        txt += "type " + type + "\n";
        txt += "bottom " + bottom.ToString(format) + "\n";
        txt += "height " + height.ToString(format) + "\n";
        txt += "numVerts " + verts.Count + "\n";
        int n = 0;
        int m = 4;
        foreach (var v in verts) {
            if (n >= m) {
                txt += "\n";
                n = 0;
            }
            else if (n > 0) {
                txt += "   ";
            }

            txt += v.X.ToString(format) + " " + v.Y.ToString(format);
            n++;
        }

        return txt + "\n";
    }

    public string exportTris() {
        // Each output line holds one triangle of three vertices.
        var tris = triangulate(true);
        var format = " 000;-000";

        var txt = "//OBJECT\n";
        txt += "name " + name + "\n";
        txt += "type " + type + "\n";
        txt += "numTris " + (tris.Count / 3) + "\n";
        int n = 0;
        int m = 3;
        foreach (var v in tris) {
            if (n >= m) {
                txt += "\n";
                n = 0;
            }
            else if (n > 0) {
                txt += "   ";
            }

            txt += v.X.ToString(format) + " " + v.Y.ToString(format) + " " + v.Z.ToString(format);
            n++;
        }

        return txt + "\n";
    }

    /// <summary>
    /// id counts OBJ vertices already written; face indices are 1-based and offset by its value on
    /// entry, and it rises by 2 per vertex, one bottom and one top.
    /// </summary>
    public string exportObj(ref int id) {
        Console.WriteLine(id);
        var lastId = id;
        var res = name != "" || type != "" ? ("o " + name + "[" + type + "]\n") : "o polyblock\n";

        var format = " 0.000;-0.000";
        // The invariant culture keeps '.' as the decimal separator on every machine.
        IFormatProvider pr = CultureInfo.InvariantCulture;
        var res2 = "";
        var res3 = "";
        var res4 = "f ";
        var res5 = "f ";
        var res6 = "";
        int vertCount = this.verts.Count;
        for (int j = 0; j < vertCount; j++) {
            var v = verts[j];
            float v1 = bottom;
            float v2 = bottom + (height);
            res2 = res2 + "v " + v.X.ToString(format, pr) + " " + v1.ToString(format, pr) + " " +
                   (-v.Y).ToString(format, pr) + "\n";
            res3 = res3 + "v " + v.X.ToString(format, pr) + " " + v2.ToString(format, pr) + " " +
                   (-v.Y).ToString(format, pr) + "\n";

            int mm = j;
            // Each vertex j has its bottom at index j and its top at j+vertCount, 1-based and offset
            // by lastId. For example, with 4 vertices the side face j=3 is 4 1 5 8.
            int pp = (j + 1) % vertCount;
            int pp2 = (pp + vertCount);
            int mm2 = (mm + vertCount);

            res5 = res5 + (mm2 + 1 + lastId) + " ";
            // The bottom face walks the ring backwards from vertex 1, so it faces away from the
            // top; with 4 vertices j = 0..3 gives 1 4 3 2, each plus lastId.
            res4 = res4 + (((vertCount - mm) % vertCount) + 1 + lastId) + " ";

            res6 = res6 + "f " + (mm + 1 + lastId) + " " + (pp + 1 + lastId) + " " + (pp2 + 1 + lastId) + " " + (mm2 + 1+ lastId) +
                   "\n";

            id += 2;
        }


        res += res2 + res3 + "\n" + res4 + "\n" + res5 + "\n" + res6;
        Console.WriteLine(res);
        return res;
    }

    public PolyBlock Clone() {
        var c = new PolyBlock();
        foreach (var v in verts) c.verts.Add(v);
        c.name = name;
        c.type = type;
        c.bottom = bottom;
        c.height = height;

        return c;
    }

    /// <summary>
    /// Judges winding from the first corner; a negative Z reverses the list, and setStartIndex
    /// brings the original first vertex back to the front: [a,b,c,d] becomes [d,c,b,a], then
    /// [a,d,c,b].
    /// </summary>
    public void checkOrder() {
        if (verts.Count < 3) return;
        var start = new Vector3(verts[0]);
        var v1 = new Vector3(verts[1]) - start;
        var v2 = new Vector3(verts[2]) - start;
        if (Vector3.Cross(v1, v2).Z < 0) {
            verts.Reverse();
            setStartIndex(verts.Count - 1);
        }
    }

    /// <summary>
    /// Compares each vertex with the next, wrapping from last to first, and removes the first of
    /// any pair closer than 0.01.
    /// </summary>
    public void checkDoubles() {
        for (int i = 0; i < verts.Count; i++) {
            var l = verts.Count;
            var v0 = verts[i];
            var v1 = verts[(i + 1) % l];
            if (Vector2.Distance(v0, v1) < 0.01f) {
                verts.Remove(v0);
            }
        }
    }

    /// <summary>
    /// Rotates the list left so verts[id] comes first; e.g. id 2 turns [a,b,c,d] into [c,d,a,b],
    /// and 0 leaves it as is.
    /// </summary>
    public void setStartIndex(int id) {
        var c = verts.GetRange(0, id);
        verts.RemoveRange(0, id);
        verts.AddRange(c);
    }

    public Rect getBB() {
        var minV = new Vector2(float.MaxValue, float.MaxValue);
        var maxV = new Vector2(float.MinValue, float.MinValue);

        foreach (var v in verts) {
            minV.X = Math.Min(minV.X, v.X);
            maxV.X = Math.Max(maxV.X, v.X);
            minV.Y = Math.Min(minV.Y, v.Y);
            maxV.Y = Math.Max(maxV.Y, v.Y);
        }

        return new Rect(minV.X, minV.Y, maxV.X - minV.X, maxV.Y - minV.Y);
    }

    /// <summary>
    /// Turns the polygon 90 degrees, (x, y) to (-y, x), about the bounding-box centre snapped to
    /// grid, e.g. centre (2.4, 3.6) with grid 1 becomes (2, 4). Rotation keeps the winding, so no
    /// checkOrder follows.
    /// </summary>
    public void rotate(float grid) {
        if (verts.Count == 0) return;
        Console.WriteLine("rotate");
        var bb = getBB();
        var o = new Vector2(bb.X + bb.Width * 0.5f, bb.Y + bb.Height * 0.5f);
        o.X = (float)Math.Round(o.X / grid) * grid;
        o.Y = (float)Math.Round(o.Y / grid) * grid;
        for (int i = 0; i < verts.Count; i++) {
            var v = verts[i] - o;
            verts[i] = new Vector2(-v.Y, v.X) + o;
        }
    }

    /// <summary>
    /// Flips X about the unsnapped bounding-box centre; this reverses winding, hence the checkOrder
    /// call.
    /// </summary>
    public void mirror(float grid) {
        if (verts.Count == 0) return;
        Console.WriteLine("mirror");
        var bb = getBB();

        var o = new Vector2(bb.X + bb.Width * 0.5f, bb.Y + bb.Height * 0.5f);
        for (int i = 0; i < verts.Count; i++) {
            var v = verts[i] - o;
            verts[i] = new Vector2(-v.X, v.Y) + o;
        }

        checkOrder();
    }

    public List<Vector4> basePoly() {
        var res = new List<Vector4>();
        foreach (var v in verts) {
            res.Add(new Vector4(v.X, bottom, -v.Y, 1));
        }

        return res;
    }

    /// <summary>
    /// The floor takes vertices in reverse and the ceiling in order, so the caps wind oppositely;
    /// then each edge adds a quad: bottom i, bottom i+1, top i+1, top i.
    /// </summary>
    public List<List<Vector4>> polygons() {
        var polys = new List<List<Vector4>>();
        var floor = new List<Vector4>();
        var ceiling = new List<Vector4>();
        polys.Add(floor);
        polys.Add(ceiling);
        for (int i = 0; i < verts.Count; i++) {
            var v0 = verts[verts.Count - i - 1];


            var v1 = verts[i];
            var v2 = verts[(i + 1) % verts.Count];


            var v1b = new Vector4(v1.X, bottom, -v1.Y, 1);
            var v2b = new Vector4(v2.X, bottom, -v2.Y, 1);
            var v2u = new Vector4(v2.X, bottom + height, -v2.Y, 1);
            var v1u = new Vector4(v1.X, bottom + height, -v1.Y, 1);

            floor.Add(new Vector4(v0.X, bottom, -v0.Y, 1));
            ceiling.Add(new Vector4(v1.X, bottom + height, -v1.Y, 1));

            polys.Add(new List<Vector4>() { v1b, v2b, v2u, v1u });
        }

        return polys;
    }

    /// <summary>
    /// Fan-triangulates from verts[0] with triangles 0, i-1, i. Extruded output adds a bottom cap
    /// wound the other way and two triangles per side, so a square gives 2 + 2 + 8 = 12 triangles;
    /// otherwise only a cap at height 0 is made.
    /// </summary>
    public List<Vector3> triangulate(bool extruded) {
        var res = new List<Vector3>();
        checkOrder();
        checkDoubles();
        var t = verts.Count;
        var bott = extruded ? bottom : 0;
        var v0 = new Vector3(verts[0].X, bott, -verts[0].Y);
        var v3 = new Vector3(0, extruded ? height : 0, 0);

        for (int i = 2; i < t; i++) {
            var v1 = new Vector3(verts[i - 1].X, bott, -verts[i - 1].Y);
            var v2 = new Vector3(verts[i].X, bott, -verts[i].Y);
            if (extruded) {
                res.Add(v0);
                res.Add(v2);
                res.Add(v1);
            }

            res.Add(v0 + v3);
            res.Add(v1 + v3);
            res.Add(v2 + v3);
        }

        if (extruded) {
            for (int i = 0; i < t; i++) {
                var p0 = new Vector3(verts[i].X, bott, -verts[i].Y);
                var p1 = new Vector3(verts[(i + 1) % t].X, bott, -verts[(i + 1) % t].Y);

                res.Add(p0);
                res.Add(p1);
                res.Add(p1 + v3);

                res.Add(p1 + v3);
                res.Add(p0 + v3);
                res.Add(p0);
            }
        }

        return res;
    }

    /// <summary>
    /// Signed distance to the outline, negative inside. d keeps the least squared distance to any
    /// edge segment, t clamping to the nearest point on it; s flips for each edge whose Y range
    /// straddles p on the side c3 picks, so an odd count of crossings marks p inside.
    /// </summary>
    public float distance2d(Vector2 p) {
        if (verts.Count == 0) return float.MaxValue;
        float d = Vector2.Dot(p - verts[0], p - verts[0]);
        float s = 1.0f;
        for (int i = 0, j = verts.Count - 1; i < verts.Count; j = i, i++) {
            // Vector2s
            Vector2 e = verts[j] - verts[i];
            Vector2 w = p - verts[i];

            // distance
            float t = clamp(Vector2.Dot(w, e) / Vector2.Dot(e, e), 0.0f, 1.0f);
            float b = w.X - e.X * t;
            float a = w.Y - e.Y * t;
            Vector2 diff = new Vector2(b, a);
            d = Math.Min(d, Vector2.Dot(diff, diff));

            // winding number
            bool c1 = p.Y >= (verts[i].Y);
            bool c2 = p.Y < (verts[j].Y);
            bool c3 = e.X * w.Y > e.Y * w.X;

            if ((c1 && c2 && c3) || (!c1 && !c2 && !c3)) s *= -1.0f;
        }

        return s * (float)Math.Sqrt(d);
    }

    /// <summary>
    /// Combines the 2D distance with the distance to the slab from bottom to bottom + height. E.g.
    /// bottom 0, height 2, a point 1 inside the outline (d = -1) at Y 3 gives w = (-1, 1), q = (0,
    /// 1) and a result of 0 + 1 = 1.
    /// </summary>
    public float distance3d(Vector3 p) {
        var d = distance2d(new Vector2(p.X, -p.Z));
        var w = new Vector2(d, Math.Abs(p.Y - height * 0.5f - (bottom)) - height * 0.5f);
        var q = new Vector2(Math.Max(w.X, 0.0f), Math.Max(w.Y, 0.0f));
        return Math.Min(Math.Max(w.X, w.Y), 0.0f) + q.Length;
    }

    private float clamp(float v, float a, float b) {
        return Math.Max(a, Math.Min(b, v));
    }
}
