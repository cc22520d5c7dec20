// Stand-in: the two OpenTK 3 members the code calls that OpenTK 2.0.0 lacks, handed on to OpenTK 2.0.
using OpenTK;

static class OpenTKCompat
{
	extension(Vector2)
	{
		public static float Distance(Vector2 a, Vector2 b) { return (a - b).Length; }
	}

	extension(Vector3)
	{
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).Length; }
	}
}
