/*
 * Bundles a color texture and an optional depth texture as an offscreen render target, sets up a
 * camera view sized to the texture so a renderer draws into it, and reads pixels back from the
 * bound framebuffer. FBOHandle starts at -1 and is only read here, so the readback methods bind
 * whatever handle has been assigned elsewhere. Readback needs the color texture to have a GPU id
 * other than -1.
 */
using System;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics.OpenGL4;


using OTK3._main;


/* FrameBuffer for intermediate graphic results
 * 
 */
namespace OTK3.basic
{
    class HWFrameBuffer
    {
        public HWTexture tex, depth;

        public int FBOHandle = -1;
        



        public HWFrameBuffer()
        {
            
            
    
        }
    
        public HWFrameBuffer(int w, int h, bool depthBuffer, bool fpValues)
        {
            tex = new HWTexture(w, h, fpValues);
            tex.bitmap = null;
            Console.WriteLine("FB " + tex.fpValues);
            if (depthBuffer)
            {
                depth = new HWTexture(w, h, 4);
                depth.depthComponent = true;
            }
        }

        public HWFrameBuffer(HWTexture tex, HWTexture depth = null)
        {
            this.tex = tex;
            this.depth = depth;
            if (depth != null)
            {
                depth.depthComponent= true;
            }
        }

        public void setGrabber(HWRenderer renderer, System3D cam, float tDist)
        {

            Rect vp = renderer.vpWindow; //outer viewport
            Console.WriteLine(vp);

            float h = vp.Height + vp.Y;
            float tw = tex.tw;
            float th = tex.th;
            // Horizontal field of view in degrees, from half the texture width at distance tDist:
            // tw=512 and tDist=256 give atan2(256,256)=45°, doubled to 90°.
            float fov = (float)(Math.Atan2(tw / 2.0f, tDist) / Math.PI * 180.0) * 2.0f;
            View3D cameraview= new View3D(fov, 0.01f, 10000f);

            // The viewport starts at x 0 with its top at the outer viewport's top edge (Y plus
            // Height) and extends th pixels down.
            cameraview.resize(
                                            new Rect(0, h - th, tw, th),
                                            cam
                                            );
            renderer.setViewport(cameraview, this);
        }

        

        public OpenTK.Vector4 getPixel(int x, int y)
        {
            if (this.tex == null || this.tex.id == -1)
            {
                return new Vector4();

            }

            var pixels = new byte[4];

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, FBOHandle);


            var fmt = PixelFormat.Bgra;

            // Single-channel textures are read as red; every other channel count falls back to
            // BGRA.
            switch (tex.channels)
            {
                case 1: fmt = PixelFormat.Red; break;

            }
            GL.ReadPixels(x, y, 1, 1, fmt, PixelType.UnsignedByte, pixels);
            
            float m = 1.0f / 255.0f;
            float c = m*pixels[0];


            System.Console.WriteLine(pixels[0].ToString() + " " + (pixels[0] * m).ToString());


            // Only the first byte is used, scaled to 0..1 and copied into all four components, so
            // 255 gives (1,1,1,1).
            return new Vector4(c,c,c,c);
        }

        public Bitmap readBackToTexture()
        {

            if(this.tex == null || this.tex.id == -1)
            {
                Console.WriteLine("FB.readBackToTexture failed " + this.tex);
                if(this.tex != null && this.tex.id == -1)
                {
                    Console.WriteLine("unfortunately, the texture MUST have been uploaded (used) to gpu separately before." + this.tex);
                }
                return null;
            }


            // Four bytes per pixel for BGRA, so a 256x256 texture needs 262144 bytes.
            int memsize = 4*this.tex.tw * this.tex.th ;
            Console.WriteLine(memsize);
            Console.WriteLine(FBOHandle);

            var pixels = new byte[memsize];

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, FBOHandle);


            GL.ReadPixels(0, 0, this.tex.tw, this.tex.th, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
     

            return this.tex.setByteArray(pixels,4);

        }


    }



}
