using System;
using OpenTK;

using OTK3._main;

namespace OTK3.basic {
	/// <summary>
	/// Camera and projection for a viewport (window pixels, top-left origin, y down).
	/// fov &gt; 0: perspective, horizontal full angle in degrees, looking along cam.Dir.
	/// fov == 0: pixel view, one unit = one window pixel, y down, cam ignored.
	/// fov &lt; 0: orthographic around cam, |fov| pixels per unit, +Up shows down.
	/// </summary>
	class View3D {
		public float fov, near, far;
		public System3D cam = new System3D();
		public Rect viewport = new Rect(0, 0, 100, 100);

		public View3D(float fov = 90, float near = 0.01f, float far = 10000f) {
			this.fov = fov;
			this.near = near;
			this.far = far;
		}

		public void resize(Rect vp) { viewport = vp; }
		public void resize(Rect vp, float fov) { viewport = vp; this.fov = fov; }
		public void resize(Rect vp, System3D cam) { viewport = vp; if (cam != null) this.cam = cam; }
		public void resize(Rect vp, System3D cam, float fov) { resize(vp, cam); this.fov = fov; }

		public Matrix4 view { get { return fov == 0 ? Matrix4.Identity : cam.mat.Inverted(); } }
		public Matrix4 projection { get { return projectionFor(viewport); } }

		internal Matrix4 projectionFor(Rect r) {
			float w = Math.Max(1, r.Width), h = Math.Max(1, r.Height);
			if (fov > 0) {
				float vfov = 2 * (float)Math.Atan(Math.Tan(fov * Math.PI / 360) * h / w);
				return Matrix4.CreateScale(1, 1, -1) * Matrix4.CreatePerspectiveFieldOfView(vfov, w / h, near, far);
			}
			if (fov < 0) return Matrix4.CreateScale(-2 * fov / w, 2 * fov / h, 1 / far);
			return Matrix4.CreateTranslation(-r.X - w / 2, -r.Y - h / 2, 0) * Matrix4.CreateScale(2 / w, -2 / h, 1 / far);
		}

		/// <summary>
		/// Ray through a window pixel (X, Y): perspective from the camera position (dir normalised);
		/// ortho from the world point under the pixel along cam.Dir; pixel view along +Z.
		/// </summary>
		public Ray3D screenRay(Vector4 p) {
			Rect r = viewport;
			float dx = p.X - r.X - r.Width / 2, dy = p.Y - r.Y - r.Height / 2;
			if (fov == 0) return new Ray3D(new Vector4(p.X, p.Y, 0, 1), Vector3.UnitZ);
			if (fov < 0) return new Ray3D(Vector4.Transform(new Vector4(dx / -fov, dy / -fov, 0, 1), cam.mat), cam.Dir);
			float t = (float)Math.Tan(fov * Math.PI / 360) / Math.Max(1, r.Width / 2);
			Vector3 d = Vector3.TransformVector(new Vector3(dx * t, -dy * t, 1), cam.mat);
			return new Ray3D(cam.Pos, d.Normalized());
		}
		/// world point under a window pixel (ortho/pixel views); perspective: at distance p.Z on the ray
		public Vector4 spaceCoords(Vector4 p) {
			Ray3D ray = screenRay(p);
			return fov > 0 ? ray.rayAt(p.Z) : ray.pos;
		}
	}
}
