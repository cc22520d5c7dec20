using OpenTK;
using OpenTK.Input;
using OTK3._main;
using System;

namespace OTK3.move
{
	/// <summary>
	/// Collects navigation input: moves (X right, Y up, Z forward) and rotations (X pitch, Y yaw, Z roll,
	/// degrees, for System3D.steer). update adds this frame's input, dim damps what is left.
	/// </summary>
	class Steer
	{
		public Vector4 moves, rotations;
		public InputType type;

		public Steer(InputType type = InputType.SIXDOF) { this.type = type; }

		public void update(InputData input, float moveScale = 1, float rotScale = 1) { update(input, type, moveScale, rotScale); }

		/// keys add 1 per frame; the mouse adds 0.1 degrees per pixel (while dragging, or always for the locked modes SIXDOF2 / FPS)
		public void update(InputData input, InputType t, float moveScale = 1, float rotScale = 1)
		{
			float k(Key p, Key n) { return (input.keys[p] ? 1 : 0) - (input.keys[n] ? 1 : 0); }
			bool six = t == InputType.SIXDOF || t == InputType.SIXDOF2;
			Vector4 m = Vector4.Zero, r = Vector4.Zero;
			if (six || t == InputType.FPS) { m.X = k(Key.D, Key.A); m.Z = k(Key.W, Key.S); }
			// SIXDOF: R/F up/down, cursors pitch/yaw, Q/E roll
			if (six) { m.Y = k(Key.R, Key.F); r = new Vector4(k(Key.Down, Key.Up), k(Key.Right, Key.Left), k(Key.Q, Key.E), 0); }
			switch (t)
			{
				case InputType.CURSORS: m.X = k(Key.Right, Key.Left); m.Y = k(Key.Down, Key.Up); break; // screen y down
				case InputType.XZCURSORS: m.X = k(Key.Right, Key.Left); m.Z = k(Key.Up, Key.Down); break;
				case InputType.XZSTEER: m.Z = k(Key.Up, Key.Down); r.Y = k(Key.Right, Key.Left); break;
				case InputType.XZWASDSTEER: m.Z = k(Key.W, Key.S); r.Y = k(Key.D, Key.A); break;
				case InputType.AIRPLANE: m.Z = k(Key.W, Key.S) + k(Key.Up, Key.Down); r.Y = k(Key.D, Key.A) + k(Key.Right, Key.Left); break;
			}
			Vector2 d = t == InputType.SIXDOF2 || t == InputType.FPS ? input.mSpeed2
				: input.mDown && (six || t == InputType.DOLLY || t == InputType.AIRPLANE) ? input.mSpeed : Vector2.Zero;
			r.X += d.Y * 0.1f;
			r.Y += d.X * 0.1f;
			// SIXDOF2 turns by degrees per second (its caller multiplies by elapsed)
			float f = t == InputType.SIXDOF2 ? 60 : 1;
			moves += m * moveScale;
			rotations += r * rotScale * f;
		}

		/// damps moves by a and rotations by b, each raised to the power t (a time factor; 1 per frame)
		public void dim(float a = 0.5f, float b = 0.5f, float t = 1)
		{
			moves *= (float)Math.Pow(a, t);
			rotations *= (float)Math.Pow(b, t);
		}
	}
}
