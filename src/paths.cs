using System.IO;

namespace OTK3
{
	/// <summary>
	/// Resource folders (trailing '/'): the first "ressources" folder found walking up from the
	/// exe's folder, then from the working directory; else "ressources/" relative to it.
	/// </summary>
	static class paths
	{
		public static string ress = find(), snd = ress + "sound/";

		static string find()
		{
			foreach (string start in new[] { Path.GetDirectoryName(typeof(paths).Assembly.Location), Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "ressources"))) return d.FullName + "/ressources/";
			return "ressources/";
		}
	}
}
