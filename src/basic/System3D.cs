using System;
using OpenTK;

namespace OTK3.basic
{
	/// <summary>
	/// Coordinate frame: mat rows are Right, Up, Dir (forward) and the position (w = 1); world = local * mat.
	/// Angles in degrees, except rotateAxis (radians).
	/// </summary>
	class System3D
	{
		public Matrix4 mat = Matrix4.Identity;

		/// position plus Euler angles: yaw (ry) about Up, then pitch (rx) about Right, then roll (rz) about Dir
		public System3D(float x = 0, float y = 0, float z = 0, float rx = 0, float ry = 0, float rz = 0)
		{
			mat = rot(rx, ry, rz) * Matrix4.CreateTranslation(x, y, z);
		}
		public System3D(Vector3 pos, float rx = 0, float ry = 0, float rz = 0) : this(pos.X, pos.Y, pos.Z, rx, ry, rz) { }
		public System3D(Vector4 pos, float rx = 0, float ry = 0, float rz = 0) : this(pos.X, pos.Y, pos.Z, rx, ry, rz) { }
		public System3D(Vector4 pos, Vector3 r) : this(pos.X, pos.Y, pos.Z, r.X, r.Y, r.Z) { }
		public System3D(Vector3 pos, Vector3 r) : this(pos.X, pos.Y, pos.Z, r.X, r.Y, r.Z) { }

		public Vector4 Pos { get { return mat.Row3; } set { mat.Row3 = value; } }
		public Vector3 Right { get { return mat.Row0.Xyz; } }
		public Vector3 Up { get { return mat.Row1.Xyz; } }
		public Vector3 Dir { get { return mat.Row2.Xyz; } }

		/// local rotation, degrees: x pitch (positive looks down), y yaw (positive turns right), z roll (positive lifts Right)
		static Matrix4 rot(float x, float y, float z)
		{
			const float d = (float)(Math.PI / 180);
			return Matrix4.CreateRotationZ(z * d) * Matrix4.CreateRotationX(x * d) * Matrix4.CreateRotationY(y * d);
		}

		public System3D clone() { return new System3D { mat = mat }; }
		public void copyFrom(System3D s) { mat = s.mat; }
		public void identity() { mat = Matrix4.Identity; }
		/// re-orthonormalises the axes, keeping Dir
		public void normalize() { lookAt2(Dir); }

		public void steer(float x = 0, float y = 0, float z = 0) { mat = rot(x, y, z) * mat; }
		public void steer(Vector4 r) { steer(r.X, r.Y, r.Z); }
		/// moves along the local axes
		public void move(float x, float y, float z) { mat.Row3 += new Vector4(x, y, z, 0) * mat; }
		public void move(Vector3 v) { move(v.X, v.Y, v.Z); }
		public void move(Vector4 v) { move(v.X, v.Y, v.Z); }
		public System3D moved(float x = 0, float y = 0, float z = 0) { var s = clone(); s.move(x, y, z); return s; }
		public System3D rotated(float x, float y, float z) { var s = clone(); s.steer(x, y, z); return s; }

		public void setTo(float x, float y, float z) { mat.Row3 = new Vector4(x, y, z, 1); }
		public void setTo(Vector3 p) { setTo(p.X, p.Y, p.Z); }
		public void setTo(Vector4 p) { setTo(p.X, p.Y, p.Z); }

		/// local to world (w = 0 gives a direction)
		public Vector4 transform(Vector4 p) { return p * mat; }
		public Vector3 transform(Vector3 p) { return (new Vector4(p, 1) * mat).Xyz; }
		public Vertex transform(Vertex v) { return new Vertex(v.pos * mat); }
		public Vector3 deltaTransform(Vector3 d) { return (new Vector4(d, 0) * mat).Xyz; }

		/// turns about an axis through the own position; the axis is in world space, or local if !global
		public void rotateAxis(Vector3 axis, float rad, bool global = true)
		{
			Vector4 p = mat.Row3;
			Matrix4 r = Matrix4.CreateFromAxisAngle(axis, rad);
			mat = global ? mat * r : r * mat;
			mat.Row3 = p;
		}

		/// points Dir along dir (a direction, not a target), keeping the position and as much of Up as possible
		public void lookAt2(Vector3 dir)
		{
			dir.Normalize();
			Vector3 r = Vector3.Cross(Up, dir);
			if (r.LengthSquared < 1e-10f) r = Right;
			r.Normalize();
			mat.Row0 = new Vector4(r, 0);
			mat.Row1 = new Vector4(Vector3.Cross(dir, r), 0);
			mat.Row2 = new Vector4(dir, 0);
		}

		/// turns (turn) or moves toward target by 1/rate of the remaining way
		public void seek(Vector4 target, float rate, bool turn)
		{
			Vector3 t = target.Xyz - Pos.Xyz;
			if (t.LengthSquared == 0) return;
			if (turn) lookAt2(Dir + (t.Normalized() - Dir) / rate);
			else mat.Row3.Xyz += t / rate;
		}

		/// places the frame dist behind pivot along Dir, so it faces the pivot
		public void dolly(Vector4 pivot, float dist) { mat.Row3 = new Vector4(pivot.Xyz - Dir * dist, 1); }

		/// this frame taken as local to parent
		public void append(System3D parent) { mat = mat * parent.mat; }
		/// other taken as local to this frame
		public System3D transformedBy(System3D other) { return new System3D { mat = other.mat * mat }; }

		/// rolls Right back toward horizontal relative to up; amount = degrees of roll per unit of Right·up
		public void upright(Vector3 up, float amount) { steer(0, 0, -Vector3.Dot(Right, up) * amount); }
		/// pitch about the local Right, yaw about world Y (degrees): adds no roll
		public void uprightSteer(float rx, float ry)
		{
			steer(rx, 0, 0);
			rotateAxis(Vector3.UnitY, ry * (float)(Math.PI / 180));
		}
	}
}
