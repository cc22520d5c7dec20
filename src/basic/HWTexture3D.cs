/*
 * Stores a 3D texture as one 2D bitmap with the depth layers stacked vertically, so texel (x, y,
 * z) sits at pixel (x, y + th·z).
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3._main;

namespace OTK3.basic {
	class HWTexture3D : HWTexture {

		public HWTexture3D(int tw,int th, int td){
			this.tw = tw;
			this.th = th;
			this.td = td;

			dimensions = 3;
			channels = 4;
			format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
			// The bitmap height covers all layers: 64×64×4 gives a 64×256 bitmap.
			bitmap = new Bitmap(tw, th*td, format);
		}
		public void setPixel(Vector3 pos, Vector4 color){
			bitmap.SetPixel((int)(pos.X), (int)pos.Y + th * (int)pos.Z, rgbToPixelColor(color));
		}
		public override void fill(Vector4 color){
			for(int i=0; i<td; i++){
				fillRect(i, new Rect(0, 0, tw, th), color);
			}
		}
		public void fillRect(int layer, Rect rect, Vector4 color) {
			Color col=rgbToPixelColor(color);
			// X, Y, Width and Height are clamped into 0..tw or 0..th, and the loops run from x up
			// to w and from y up to h.
			int x = Math.Max(Math.Min(tw, (int)rect.X), 0);
			int y = Math.Max(Math.Min(th, (int)rect.Y), 0);
			int w = Math.Max(Math.Min(tw, (int)rect.Width), 0);
			int h = Math.Max(Math.Min(th, (int)rect.Height), 0);
			int l = Math.Max(Math.Min(td, layer), 0);
			for (int i = x; i < w; ++i) {
				for (int j = y; j < h; ++j) {
					this.bitmap.SetPixel(i, j + th * l, col);
				}
			}
		}
	}
}
