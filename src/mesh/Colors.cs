/*
 * Named RGBA colours kept as static Vector4 fields, each with channels from 0 to 1 and alpha 1.
 */
using OTK3.sdf;
using OTK3.basic;

using OpenTK;
using OpenTK.Graphics.OpenGL4;

namespace OTK3.mesh
{
	internal class Colors
	{
		public Colors()
		{
		}
		/// <summary>
		/// These fields are public and not readonly, so assigning to one changes it for every
		/// caller that reads it afterwards.
		/// </summary>
		public static Vector4 red = new Vector4(1, 0, 0, 1);
		public static Vector4 green = new Vector4(0, 1, 0, 1);
		public static Vector4 blue = new Vector4(0, 0, 1, 1);
		public static Vector4 cyan = new Vector4(0, 1, 1, 1);
		public static Vector4 magenta = new Vector4(1, 0, 1, 1);
		public static Vector4 yellow = new Vector4(1, 1, 0, 1);
		public static Vector4 purple = new Vector4(.5f, 0, 1, 1);
		public static Vector4 orange = new Vector4(1, .5f, 0, 1);

		public static Vector4 white = new Vector4(1, 1, 1, 1);
		public static Vector4 grey = new Vector4(.5f, .5f, .5f, 1);
		public static Vector4 black = new Vector4(0, 0, 0, 1);
	}
}
