/*
 * Loads a binary file of tagged vector blocks into quad corner positions and texture coordinates,
 * then rescales the positions into a unit cube centred on the origin. The file holds a header
 * string, then repeated groups of a tag, a count and that many vectors, until the tag EOF. Only
 * quads and uvs blocks are kept, and drawTo draws them as textured quads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;
using OpenTK.Graphics.OpenGL4;

using OTK3.basic;

using OTK3.math;
using OTK3.io;

namespace OTK3.mesh
{
	internal class QDSMesh
	{
		private Vector3 min;
		private Vector3 max;
		List<Vector3> quads = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();

		public QDSMesh(string path)
		{
			quads.Clear();
			uvs.Clear();
			min = new Vector3(1, 1, 1) * float.MaxValue;
			max = new Vector3(1, 1, 1) * float.MinValue;
			MemStream2 mem = MemStream2.loadNew(path);

			

			Console.WriteLine(mem.readString());
			string flag = mem.readString();

			int q = -1;
			while (flag != "EOF")
			{
				q = mem.readInt();
				Console.WriteLine(flag + " " + q);
				for (int i = 0; i < q; i++)
				{
					// Vectors in any other block are still read, which keeps the stream in step,
					// but they are thrown away.
					Vector4 v = mem.readVec();
					if (flag == "quads")
					{
						min.X = Math.Min(min.X, v.X);
						min.Y = Math.Min(min.Y, v.Y);
						min.Z = Math.Min(min.Z, v.Z);
						max.X = Math.Max(max.X, v.X);
						max.Y = Math.Max(max.Y, v.Y);
						max.Z = Math.Max(max.Z, v.Z);

						quads.Add(v.Xyz);
					}
					if (flag == "uvs")
						uvs.Add(v.Xy);
				}
				flag = mem.readString();
			}

			// scale is the extent, so (v-min)/scale runs 0..1 and the final value -0.5..0.5.
			// A flat axis gives scale 0 and divides by zero.
			Vector3 scale = (max - min);
			for(int i = 0; i < quads.Count; i++)
			{
				Vector3 qq = quads[i] - min;
				qq.X /= scale.X;
				qq.Y /= scale.Y;
				qq.Z /= scale.Z;
				quads[i] = qq - new Vector3(.5f, .5f, .5f);
			}
			Console.WriteLine(flag);
		}

		/// <summary>
		/// Needs one uv per corner and four corners per quad. Positions in -0.5..0.5 are multiplied
		/// by radii * 2 and so span -radii..radii: radii (1, 2, 1) gives a shape 2 wide and 4 tall
		/// before sys.transform.
		/// </summary>
		public void drawTo(HWLayer target, System3D sys, Vector3 radii)
		{
			if (quads.Count != uvs.Count)
			{
				Console.WriteLine("qds error " + quads.Count + " " + uvs.Count);
				return;
			}
			for (int i = 0; i < quads.Count; i += 4) {
				Vector3 a = sys.transform(quads[i] * radii * 2);
				Vector3 b = sys.transform(quads[i + 1] * radii * 2);
				Vector3 c = sys.transform(quads[i + 2] * radii * 2);
				Vector3 d = sys.transform(quads[i + 3] * radii * 2);

				target.drawTexQuad(a, b, c, d, uvs[i], uvs[i + 1], uvs[i + 2], uvs[i + 3]);

			}
		}
	}


}
