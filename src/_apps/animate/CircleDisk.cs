/*
 * Describes one ring of a swept mesh: a centre, a handle pair lt and rt placed symmetrically about
 * it, and a y-radius factor. updateSys builds a frame from the centre and lt, and getPoint reads
 * points on the resulting ellipse in that frame.
 */
using OpenTK;
using OTK3.basic;
using OTK3.io;
using OTK3.math;
using OTK3.shader;
using System;
using System.Collections.Generic;
using Vec2Bool = System.Collections.Generic.Dictionary<string, OpenTK.Vector2>;

namespace OTK3._apps.animate
{
	class CircleDisk
	{
		public Vector3 pos, lt, rt, rad;
		public float ry = 1; //y radius multiplier
		public System3D sys = new System3D(0, 0, 0);
		public float radX=1;

		/// <summary>
		/// Handles start mirrored: pos (0,0,0) with rad (1,0,0) gives lt (1,0,0) and rt (-1,0,0).
		/// </summary>
		public CircleDisk(Vector3 pos, Vector3 rad)
		{
			this.pos = pos;
			this.rad = rad;
			lt = pos + rad;
			rt = pos - rad;
		}
		public void serialize(MemStream2 stream)
		{
			stream.writeVec(new Vector4(pos, 0));
			stream.writeVec(new Vector4(rad, 0));
			stream.writeVec(new Vector4(lt, 0));
			stream.writeVec(new Vector4(rt, 0));
			stream.writeFloat(ry);
		}
		public static CircleDisk parse(MemStream2 stream)
		{
			Vector3 p = stream.readVec().Xyz;
			Vector3 r = stream.readVec().Xyz;
			// Stored handles overwrite the ones the constructor derives, so edited handles survive
			// a save and load.
			CircleDisk rv= new CircleDisk(p, r);
			rv.lt = stream.readVec().Xyz;
			rv.rt = stream.readVec().Xyz;
			rv.ry = stream.readFloat();
			return rv;
		}

		public System3D updateSys(Vector3 yAxis)
		{
			sys.setTo(pos);
			Vector3 vx = (pos - lt).Normalized();
			Vector3 vz = Vector3.Cross(vx, yAxis).Normalized();
			sys.mat.Row0.Xyz = vx;
			sys.mat.Row1.Xyz = yAxis;
			sys.mat.Row2.Xyz = vz;
			radX=Vector3.Distance(lt, pos);
			return sys;
		}
		/// <summary>
		/// Uses radX and sys from the last updateSys. For num 16, id 4 gives angle π/2, the point
		/// radX*ry along the frame's y axis.
		/// </summary>
		public Vector3 getPoint(float num,float id)
		{
			double a= (id/num)*Math.PI*2;
			Vector3 r = new Vector3((float)Math.Cos(a) * radX,(float)Math.Sin(a) * radX*ry,0);
			return sys.transform(r);
		}

		

	}
}
