using OTK3.basic;

namespace OTK3.mesh
{
	/// <summary>
	/// A mesh layer drawn with a named material; backMat, when not "", is drawn on the back faces.
	/// </summary>
	class MeshInstance
	{
		public string material;
		public string backMat = "";
		public HWLayer gfx = new HWLayer(FillMode.Faces);

		public MeshInstance(string material)
		{
			this.material = material;
		}
	}
}
