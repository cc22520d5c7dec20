/*
 * An interactive handle that rotates a model System3D, or moves it along one axis, following a
 * mouse ray, and draws itself into a line layer and a point layer. planePos carries the last drag
 * point between calls: a click records it, and while the button is held each call applies the
 * change since that point and then stores the new one. axis selects Right, Up or Dir for x, y or
 * z. renderTo draws the lines, clears depth, then draws the points.
 */
using OpenTK;
using OTK3.basic;
using OTK3.io;
using OTK3.math;
using System;

namespace OTK3.mesh
{
	internal class Gizmo
	{
		Vector4 planePos = new Vector4(1, 0, 0, 1);
		public Vector4 color = new Vector4(1, 1, 0, 1);
		HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		HWLayer gfxPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);

		public string axis = "x";
		public float size = 1;

		//transform handler
		public Gizmo() {
			gfxLines.lineWidth = 3;
			gfxPoints.pointSize = 5;
		}

		/// <summary>
		/// Cycles x, y, z; any other value is left as it is.
		/// </summary>
		public void toggleAxis()
		{
			if (axis == "x")
			{
				axis = "y";
			}
			else if (axis == "y")
			{
				axis = "z";
			}
			else if (axis == "z")
			{
				axis = "x";
			}
		}
		public void rotate(Ray3D ray, System3D mdl, System3D cam, _main.InputData input)
		{
			if (mdl == null)
				return;

			Vector3 catDir = mdl.Dir;
			if (axis == "y")
				catDir = mdl.Up;
			if (axis == "x")
				catDir = mdl.Right;


			// This is the unit direction from the model to the point where the ray meets the plane
			// through the model, using catDir as the plane's axis.
			Vector4 planePoint = getDiskPoint(mdl.Pos, catDir, ray);

			if (input.mClick)
			{
				planePos = planePoint;
			}
			if (input.mDown)
			{
				// For unit directions in the plane, the dot of the previous point with
				// cross(current, axis) is close to the sine of the angle between them, which for
				// small steps is close to the angle in radians. Converting to degrees turns 0.01
				// into about 0.57.
				Vector3 a = Vector3.Cross(planePoint.Xyz, catDir);
				float angle = Vector3.Dot(planePos.Xyz, a) / (float)Math.PI * 180;

				if (axis == "z")
					mdl.steer(0, 0, angle);
				if (axis == "y")
					mdl.steer(0, angle, 0);
				if (axis == "x")
					mdl.steer(angle, 0, 0);

				planePos = planePoint;
			}
			gfxLines.color(color);
			System3D axisSys = mdl.clone();
			if (axis == "y")
				axisSys.steer(90, 0, 0);
			if (axis == "x")
				axisSys.steer(0, 90, 0);
			gfxLines.drawCircleAligned(axisSys, size, size, 20);

			gfxLines.drawLine(new Vector4(mdl.Pos.Xyz + catDir * size, 1), new Vector4(mdl.Pos.Xyz - catDir * size, 1));

			gfxLines.color(.7f, 1);
			Vector4 tipper = new Vector4(mdl.Pos.Xyz + planePoint.Xyz * size, 1);
			gfxLines.drawLine(mdl.Pos, tipper);
			gfxPoints.color(input.mDown ? 1 : .7f, 1);
			gfxPoints.drawPoint(tipper);
		}

		public void clear()
		{
			gfxLines.clear();
			gfxPoints.clear();
		}
		public void translate(Ray3D ray, System3D mdl, System3D cam, _main.InputData input, bool global = false)
		{
			if (mdl == null)
				return;
			System3D xform;
			if (global)
			{
				xform = new System3D(0, 0, 0);
			}
			else
			{
				xform = mdl.clone();
			}

			Vector3 camDir = (cam.Pos.Xyz - mdl.Pos.Xyz).Normalized();

			Vector3 catDir = xform.Dir * size;
			if (axis == "y")
				catDir = xform.Up;
			if (axis == "x")
				catDir = xform.Right;

			// dragSurface is perpendicular to both the axis and the view direction, and dragFront
			// is perpendicular to the axis and to dragSurface. Projecting the ray's hit on the
			// dragFront plane onto the dragSurface plane leaves a point on the line through the
			// model along the axis, so dragging follows only that axis.
			Vector3 dragSurface = Vector3.Cross(camDir, catDir);
			dragSurface.Normalize();
			Vector3 dragFront = Vector3.Cross(catDir, dragSurface);
			Plane3D flatGround = new Plane3D(mdl.Pos, dragFront);
			Vector4 ground = ngetPlanePoint(mdl.Pos, dragFront, ray);
			Plane3D sliceGround = new Plane3D(mdl.Pos, dragSurface);
			ground = sliceGround.surfaceProjection(ground);

			if (input.mClick)
			{
				planePos = ground;
			}
			if (input.mDown)
			{
				// Row3 holds the translation, so adding the change in ground since the last call
				// moves the model by the drag distance.
				mdl.mat.Row3.Xyz = mdl.Pos.Xyz + (ground.Xyz - planePos.Xyz);
				planePos = ground;
			}
			gfxLines.color(color);
			gfxLines.drawLine(new Vector4(mdl.Pos.Xyz + catDir, 1), new Vector4(mdl.Pos.Xyz - catDir, 1));

			gfxPoints.color(input.mDown ? 1 : .7f, 1);
			gfxPoints.drawPoint(ground);
		}
		Vector4 getDiskPoint(Vector4 pos, Vector3 axis, Ray3D ray)
		{
			Plane3D ground = new Plane3D(pos, axis);
			float hit = ground.rayHit(ray);
			// When the ray misses the plane (negative hit), a point 1000 units along the ray,
			// projected onto the plane, is used instead.
			Vector4 outPos = hit < 0 ? ground.surfaceProjection(ray.rayAt(1e3f)) : ray.rayAt(hit);
			outPos -= pos;
			outPos.Xyz = outPos.Xyz.Normalized();
			return outPos;
		}
		Vector4 ngetPlanePoint(Vector4 pos, Vector3 axis, Ray3D ray)
		{
			Plane3D ground = new Plane3D(pos, axis);
			float hit = ground.rayHit(ray);
			return hit < 0 ? ground.surfaceProjection(ray.rayAt(1e3f)) : ray.rayAt(hit);
		}

		public void renderTo(_main.HWRenderer renderer)
		{
			renderer.drawLayer(gfxLines);
			// Clearing depth between the two layers keeps the points from being hidden by anything
			// drawn before them.
			renderer.clearDepth();
			renderer.drawLayer(gfxPoints);
		}
	}
}
