/*
 * Captures a rendered view into an offscreen frame buffer, can save it as grab.png in the temp
 * folder, and draws the captured texture back as a quad. startGrab passes the renderer a camera
 * offset of texture width times tDist, and renderFrame moves a cloned camera by that same distance
 * along z before drawing.
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3._main;

namespace OTK3.basic {
	class HWScreenGrabber {
		HWFrameBuffer	buffer;
		HWLayer			gfxFrame = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		float			tDist = 0.6f;
		Vector4			wht = new Vector4(1,1,1,1);

		public HWScreenGrabber(int w, int h){
			buffer = new HWFrameBuffer(w, h, true, false);
			gfxFrame.depthTest = false;
		}
		public HWTexture tex(){return buffer.tex;}
		public void startGrab(HWRenderer renderer, System3D cam){
			buffer.setGrabber(renderer, cam, buffer.tex.tw * tDist);
		}
		public void saveGrab(){
			Console.WriteLine("save grab");
			buffer.readBackToTexture();
			string filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "grab.png");
			if(buffer.tex.bitmap!=null){
				// The same flip is applied again after saving, so the texture's bitmap ends up as
				// it was before.
				buffer.tex.bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
				buffer.tex.bitmap.Save(filename);
				buffer.tex.bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);		
			}
		}

		public void renderFrame(HWRenderer renderer, System3D cam){
			gfxFrame.clear();
			System3D frameCam = cam.clone();
			frameCam.move(0, 0, buffer.tex.tw * tDist); 
			gfxFrame.drawTexQuad(frameCam, buffer.tex.tw, buffer.tex.th, wht, new Vector4(0, 1, 1, 0));
			renderer.drawLayer(gfxFrame);
		}
	}
}
