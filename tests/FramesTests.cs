using System;
using OpenTK;
using OpenTK.Input;
using Xunit;
using OTK3._main;
using OTK3.basic;
using OTK3.move;

namespace OTK3.Tests
{
	/// frames (System3D), cameras (View3D) and steering
	public class FramesTests
	{
		/// <summary>
		/// Vectors count as equal when their difference is shorter than 1e-4.
		/// </summary>
		static void near(Vector3 a, Vector3 b) { Assert.True((a - b).Length < 1e-4f, a + " != " + b); }

		[Fact]
		public void steerTurnsInLocalAxesAndTransformMapsLocalToWorld()
		{
			System3D s = new System3D(1, 2, 3);
			// Turning 90 degrees about Y sends Dir from +Z to +X. Local (0,0,2) then maps to
			// (1,2,3) + (2,0,0) = (3,2,3).
			s.steer(0, 90, 0);
			near(s.Dir, Vector3.UnitX);
			near(s.Right, -Vector3.UnitZ);
			near(s.transform(new Vector3(0, 0, 2)), new Vector3(3, 2, 3));
			near(s.deltaTransform(Vector3.UnitZ), Vector3.UnitX);
			// move is local: one unit along Dir, which is now +X.
			s.move(0, 0, 1);
			near(s.Pos.Xyz, new Vector3(2, 2, 3));
			s.steer(90, 0, 0);
			near(s.Dir, -Vector3.UnitY);
		}

		/// after F (the X ring), a drag along the ring turns the object by the angle swept
		[Fact]
		public void gizmoRingTurnsByTheSweptAngle()
		{
			NGizmo g = new NGizmo();
			System3D sys = new System3D();
			Vector3 cam = new Vector3(3, 2, -4);
			EditorState st = new EditorState { camSys = new System3D(cam), obj = new mesh.SDFMesh(new sdf.sdfPrimitive(sdf.sdfType.BOX, sys, Vector3.One), Vector4.One) };
			// F, then a press on the ring at 20 degrees, then a drag to 60 degrees
			void at(float deg, bool flip, bool click)
			{
				// A point on the X ring, radius 0.8 in the YZ plane, at the given angle.
				Vector3 q = new Vector3(0, (float)Math.Cos(deg * Math.PI / 180), (float)Math.Sin(deg * Math.PI / 180)) * 0.8f;
				st.ray = new Ray3D(cam, (q - cam).Normalized());
				st.flip = flip;
				st.click = click;
				// The button is held on every call except the F one.
				st.lDown = !flip;
				g.update(new Plane3D(new System3D()), new System3D(), "rotate", sys, st, new HWLayer());
			}
			at(20, true, false);
			at(20, false, true);
			at(60, false, false);
			// Dragging from 20 to 60 degrees turns the object by 60 - 20 = 40.
			Assert.Equal(40, Vector3.CalculateAngle(sys.Dir, Vector3.UnitZ) * 180 / Math.PI, 0);
		}

		[Fact]
		public void lookAtAndRotateAxisKeepAnOrthonormalFrame()
		{
			System3D s = new System3D(0, 0, -5);
			s.lookAt2(new Vector3(1, 0, 1));
			near(s.Dir, new Vector3(1, 0, 1).Normalized());
			Assert.Equal(0, Vector3.Dot(s.Dir, s.Up), 4);
			near(s.Pos.Xyz, new Vector3(0, 0, -5));
			System3D r = new System3D();
			r.rotateAxis(Vector3.UnitY, (float)Math.PI / 2);
			near(r.Dir, Vector3.UnitX);
			// Dollying to a point 5 away along Dir +X leaves Pos at -5 on X.
			r.dolly(new Vector4(0, 0, 0, 1), 5);
			near(r.Pos.Xyz, new Vector3(-5, 0, 0));
		}

		[Fact]
		public void screenRayGoesThroughTheCursor()
		{
			View3D persp = new View3D(90);
			persp.resize(new Rect(100, 0, 200, 100), new System3D(0, 0, -10));
			Ray3D center = persp.screenRay(new Vector4(200, 50, 0, 0));
			near(center.pos.Xyz, new Vector3(0, 0, -10));
			near(center.dir, Vector3.UnitZ);
			// The viewport spans x 100..300 with a 90-degree view, so x 300 is 100 pixels off
			// centre and gives a 45-degree ray.
			near(persp.screenRay(new Vector4(300, 50, 0, 0)).dir, new Vector3(1, 0, 1).Normalized());
			// orthographic: 10 pixels a unit around the camera, +Y shows down
			View3D ortho = new View3D(-10);
			ortho.resize(new Rect(0, 0, 200, 100), new System3D(5, 5, 0));
			// Pixel (110, 60) is 10 right and 10 down from centre (100, 50), so it is one unit
			// from (5, 5) on each axis.
			near(ortho.spaceCoords(new Vector4(110, 60, 1, 1)).Xyz, new Vector3(6, 6, 0));
		}

		[Fact]
		public void steerCollectsKeysAndDimDampsThem()
		{
			InputData input = new InputData();
			input.keyEvent(Key.W, true);
			input.keyEvent(Key.Right, true);
			Steer st = new Steer(InputType.SIXDOF);
			st.update(input, 2, 1);
			Assert.Equal(new Vector4(0, 0, 2, 0), st.moves);
			Assert.Equal(1, st.rotations.Y);
			st.dim(0.5f, 0.25f, 1);
			// Moves are scaled by 0.5 (2 becomes 1) and rotations by 0.25 (1 becomes 0.25).
			Assert.Equal(1, st.moves.Z);
			Assert.Equal(0.25f, st.rotations.Y);
		}
	}
}
