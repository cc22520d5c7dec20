using System;
using OpenTK;
using OTK3.basic;
using OTK3.sdf;

namespace OTK3.move
{
	/// <summary>
	/// A physics hull: a sphere of radius rad around sys (rad &lt; 0: no sphere, the hull is only its
	/// sdfStatic shape). velocity is a displacement per 1/60 s frame. sdfStatic and sdfDetail are
	/// world shapes when their sys is this sys, otherwise they are given in the frame of sys.
	/// </summary>
	internal class PhysComponent
	{
		public System3D sys;
		public float rad;
		public bool dynamic = true;
		public bool gravity = true;
		/// <summary>gravity scale; 0 leaves a hull weightless even with gravity on.</summary>
		public float gFac = 0;
		public Vector3 velocity;
		/// <summary>coarse shape others collide with, and the finer one tested inside it</summary>
		public SDF sdfStatic, sdfDetail;
		/// <summary>share of an overlap with this hull pushed out per step</summary>
		public float rigidity = 1;
		/// <summary>solid hulls block each other, others only touch</summary>
		public bool solid = true;
		/// <summary>contacts with a reporting hull become collision events</summary>
		public bool report;
		/// <summary>test the path since the last step, so fast hulls do not pass through walls</summary>
		public bool sweepTest;
		internal Vector4 last;

		public PhysComponent(System3D sys, float rad = 0, bool dynamic = true)
		{
			this.sys = sys;
			this.rad = rad;
			this.dynamic = dynamic;
			last = sys.Pos;
		}

		/// <summary>
		/// Moves the hull by its velocity over elapsed seconds, adding gravity (9.81 units/s² times
		/// gFac) and a light drag of 1% per frame.
		/// </summary>
		public void update(double elapsed)
		{
			float f = (float)elapsed * 60;
			if (gravity) velocity.Y -= 9.81f / 3600 * gFac * f;
			sys.mat.Row3.Xyz += velocity * f;
			velocity *= (float)Math.Pow(0.99, f);
		}
	}
}
