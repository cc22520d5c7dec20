/*
 * Packs a fixed list of asset files into one pack file and loads a single image back out of it for
 * display. The constructor calls begin, add for each path, then end with a target in the system
 * temp folder, and only after that calls tryRead. A non-null result becomes a bitmap and a
 * texture, and one textured quad with size arguments 1920 and -1080 is queued once into gfxFaces,
 * which is never cleared, so render redraws the same quad every frame.
 */
using OTK3._main;
using OTK3.basic;
using OTK3.io;
using System;
using System.Drawing;

namespace OTK3._apps
{
	class App46_Stream : App
	{
		private HWTexture tex;

		private HWLayer gfxFaces = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		AssetPack pack = new AssetPack();
		/// <summary>
		/// Root folder under the resource path for every added file.
		/// </summary>
		String path = paths.ress + "wressources/";

		

		public App46_Stream()
		{
			pack.begin(true);
			pack.add(path + "piano1.wav");
			pack.add(path+"blk.xpc");
			pack.add(path + "cursor.xpc");
			pack.add(path + "fonts.xpc");
			pack.add(path + "items.xpc");
			pack.add(path + "button.xps");
			pack.add(path + "p0/p0001.png");
			pack.add(path + "p0/p0002.png");
			pack.add(path + "p0/p0003.png");
			pack.add(path + "p0/p0004.png");
			pack.add(path + "p0/p0005.png");
			pack.add(path + "p1/p1001.png");
			pack.add(path + "p1/p1001_i1.png");
			pack.add(path + "p1/p1002.png");
			pack.add(path + "p1/p1002_i1.png");
			pack.add(path + "p1/p1002_i2.png");
			pack.add(path + "p1/p1003.png");
			pack.add(path + "p1/p1003_i1.png");
			pack.add(path + "p1/p1003_i2.png");
			pack.add(path + "p1/p1003_i3.png");
			pack.add(path + "p1/p1003a.png");
			pack.add(path + "p1/p1004.png");
			pack.add(path + "p1/p1004_i1.png");
			pack.add(path + "p1/p1004_i2.png");
			pack.add(path + "p1/p1005.png");
			pack.add(path + "p1/p1005_i1.png");
			pack.add(path + "p1/p1005a.png");
			pack.add(path + "p1/p1006.png");
			pack.add(path + "p1/p1006_i1.png");
			pack.add(path + "p1/p1007.png");
			pack.add(path + "p1/p1007_i1.png");
			pack.add(path + "p1/p1007_i2.png");
			pack.add(path + "p2/p2001.png");
			pack.add(path + "p2/p2002.png");
			pack.add(path + "p2/p2002_f.png");
			pack.add(path + "p2/p2002_i1.png");
			pack.add(path + "p2/p2003.png");
			pack.add(path + "p2/p2003_i1.png");
			pack.add(path + "p2/p2003_id.png");
			pack.add(path + "p2/turmspitze.png");
			pack.add(path + "p2/turmspitze_an.png");

			pack.end(System.IO.Path.GetTempPath() + "assets.xpc");

			// If tryRead returns null, tex stays unset.
			var a = pack.tryRead(path + "p1/p1005.png");
			if(a != null)
			{
				var bmp = new Bitmap(a);
				tex = new HWTexture(bmp, 4);
			}

			gfxFaces.drawTexQuad(1920, -1080);
		}

		/// <summary>
		/// Draws the quad queued in the constructor with tex bound as the diffuse sampler, over a
		/// screen cleared to mid grey.
		/// </summary>
		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(0.5f, true);
			gfxFaces.shader.setSampler("diffuse", tex);
			renderer.drawLayer(gfxFaces);
		}
	}
}
