/*
 * Mutable float rectangle used as a viewport and clip area, with the origin at X, Y. inflate and
 * copyFrom change the rectangle in place, while clipBy, inflated and clone return new instances.
 */
using System;
using System.Timers;
using OpenTK.Graphics.OpenGL;

namespace OTK3._main
{
	class Rect
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public Rect(float X, float Y, float Width, float Height)
		{
			this.X = X;
			this.Y = Y;
			this.Width = Width;
			this.Height = Height;
		}

		public bool degenerated(float tolerance = 0.001f)
		{
			return Width <= tolerance || Height <= tolerance;
		}

		public bool degenerated2(float min1, float min2)
		{
			// True unless the rectangle reaches min1 by min2 in one of the two orientations; for
			// example, 5×10 with min1 8 and min2 4 fits once turned, so the result is false.
			return (!(Width >= min1) || !(Height >= min2)) && (!(Height >= min1) || !(Width >= min2));
		}

		public override string ToString()
		{
			return "Rect " + X + ", " + Y + ", " + Width + ", " + Height;
		}

		public Rect clone()
		{

			return new Rect(X, Y, Width, Height);
		}

		public void copyFrom(Rect rect)
		{
			X = rect.X;
			Y = rect.Y;
			Width = rect.Width;
			Height = rect.Height;
		}

		public Rect clipBy(Rect rect)
		{
			float left = Math.Max(X, rect.X);
			float right = Math.Min(X + Width, rect.X + rect.Width);
			float top = Math.Max(Y, rect.Y);
			float bottom = Math.Min(Y + Height, rect.Y + rect.Height);
			float width = right - left;
			float height = bottom - top;

			// When the rectangles do not overlap, both sizes become zero but left and top keep
			// their max values; for example, (0,0,10,10) clipped by (20,0,5,5) gives (20,0,0,0).
			if (width < 0) { width = height = 0; }
			if (height < 0) { width = height = 0; }

			return new Rect(left, top, width, height);
		}

		public void inflate(float ix, float iy)
		{
			X -= ix;
			Y -= iy;
			Width += ix * 2;
			Height += iy * 2;
		}

		public Rect inflated(float ix, float iy)
		{
			return new Rect(X - ix, Y - iy, Width + ix * 2, Height + iy * 2);
		}

		public bool containsPoint(float px, float py)
		{
			// The test is half-open: points on the right or bottom edge are outside.
			return px >= X && px < X + Width && py >= Y && py < Y + Height;
		}
	}
}
