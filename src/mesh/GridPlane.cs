using System;
using OpenTK;
using OTK3._main;
using OTK3.basic;

namespace OTK3.mesh
{
	/// <summary>
	/// Unit grid in the local XY plane of a frame (the plane normal is its Dir), 100 cells across,
	/// re-centred under the camera each time it is drawn.
	/// </summary>
	class GridPlane
	{
		public Vector4 color = new Vector4(1, 1, 1, 0.5f);
		HWLayer gfx = new HWLayer(FillMode.Lines, BlendFunc.Alpha);
		const int n = 50;

		public void renderTo(System3D cam, HWRenderer renderer, System3D place)
		{
			Vector4 c = cam.Pos * place.mat.Inverted();
			float cx = (float)Math.Round(c.X), cy = (float)Math.Round(c.Y);
			gfx.clear();
			for (int i = -n; i <= n; i++)
			{
				// lines fade toward the rim
				gfx.color(new Vector4(color.Xyz, color.W * (1 - Math.Abs(i) / (float)n)));
				gfx.drawLine(new Vector4(cx + i, cy - n, 0, 1), new Vector4(cx + i, cy + n, 0, 1));
				gfx.drawLine(new Vector4(cx - n, cy + i, 0, 1), new Vector4(cx + n, cy + i, 0, 1));
			}
			gfx.renderTo(renderer, place);
		}
	}
}
