/*
 * Static helpers for placing and drawing the procedural swamp. The w-functions blend two noise
 * lookups on a position's X and Z into weights, and wCity marks round city discs inside a 200-unit
 * grid. getAtmo averages depth and salt around a point to choose an atmosphere colour. defSprite
 * fills a shared name-to-UV table that drawSprite reads, so a sprite must be defined before it is
 * drawn. The cross, box and flat helpers build shapes from drawSprite calls on moved or rotated
 * copies of a System3D.
 */
using OpenTK;
using OTK3.basic;
using OTK3.math;
using OTK3.mesh;
using System;
using System.Collections.Generic;


namespace OTK3._apps.swamp.gfx {
	class SwampBase {

		public static float wDepth(Vector4 pos) {
			return Noise.lookup2D(pos.X,pos.Z,200)*0.7f+Noise.lookup2D(pos.X+1000,pos.Z+00,50)*0.3f;
		}

		public static float wCity(Vector4 pos) {
			uint cseed;
			return wCity(pos,out cseed);
		}

		/// <summary>
		/// Each 200-unit cell gets a seed from its indices and a centre point. A radius d*ch is
		/// chosen only where cityFac is below 0.8, and over shallow water (wDepth under 0.5) it is
		/// set to 0 or halved. The result is 1 at the shifted centre and falls linearly to 0 at the
		/// radius: with d=0.5 the radius is 50, so a point 25 away returns 0.5.
		/// </summary>
		public static float wCity(Vector4 pos,out uint citySeed) {
			var p=pos.Xz;
			float cellSize=200;
			float ch=cellSize*0.5f;
			var xCellNr=Math.Floor(p.X/cellSize);
			var zCellNr=Math.Floor(p.Y/cellSize);

			citySeed=Noise.uNoise2D((uint)(xCellNr)*876,(uint)(zCellNr)*897);
			var cityCenter=new Vector2((float)xCellNr * cellSize + ch, (float)zCellNr * cellSize + ch);
			float d=0;
			float cityFac=Noise.lookup2D(pos.X-100,pos.Z,150)*0.5f+Noise.lookup2D(pos.X,pos.Z+1000,40)*0.5f;
			if(cityFac<0.8) {
				d=(float)Math.Pow(Noise.fNoise1D(citySeed),5)*0.9f+0.1f;
				if(wDepth(pos)<0.5f) {
					if(cityFac>0.4f) {
						d=0;
					} else {
						d*=0.5f;
					}
				}
			}
			// For noise from 0 to 1 the centre shifts by -mo to +mo. Since mo plus d*ch equals ch,
			// the disc stays inside its cell. When d is 0, the quotient for any point off the
			// centre is infinite, Math.Min clamps it to 1, and the result is 0.
			float mo=(1.0f-d)*ch;
			cityCenter.X+=Noise.fNoise1D(citySeed+1)*mo*2-mo;
			cityCenter.Y+=Noise.fNoise1D(citySeed+2)*mo*2-mo;
			return 1.0f-Math.Min(1,(p-cityCenter).Length/(d*ch));
		}

		public static float wSalt(Vector4 pos) {
			return Noise.lookup2D(pos.X+123,pos.Z+456,150)*0.8f+Noise.lookup2D(pos.X+789,pos.Z+123,10)*0.2f;
		}

		public static float wReed(Vector4 pos) {
			return Noise.lookup2D(pos.X+2240,pos.Z+1385,100)*0.7f+Noise.lookup2D(pos.X+2240,pos.Z+1385,15)*0.3f;
		}

		public static Vector4 getAtmo(Vector4 pos,Vector3 skyCol) {
			var dx=new Vector4(7,0,0,0);
			var dz=new Vector4(0,0,7,0);
			// Depth and salt are averaged over the point and four neighbours 7 units away, which
			// smooths the choice. sVal is 0 or 1, so the result is either the swamp colour (deep
			// spots without salt excess) or the current colour, never a mix.
			var depthVal=(wDepth(pos)+wDepth(pos-dx)+wDepth(pos+dx)+wDepth(pos-dz)+wDepth(pos+dz))/5.0f;
			var saltVal=((wSalt(pos)                     +wSalt(pos-dx)+wSalt(pos+dx)+wSalt(pos-dz)+wSalt(pos+dz))/5.0f)-0.7f;

			var sVal=depthVal>0.6f ? 1 : 0;
			if((saltVal>0 ? saltVal*2.0f : 0)>0) sVal=0;

			var swamp=new Vector4(skyCol*new Vector3(0.7f,0.9f,0.7f)*1.7f					       	,2.3f);
			var current=new Vector4(skyCol*new Vector3(1.0f,1.0f,1.0f)*1.6f				        	,1.3f);
			var salt=new Vector4(skyCol*new Vector3(2.9f,0.7f,0.4f)*1.8f	       		    	,0.1f*(1.0f-saltVal)+saltVal*1.3f);
			return current*(1-sVal)+swamp*sVal;
		}

		static Dictionary<string,Vector4> sprites=new Dictionary<string,Vector4>();

		public static void defSprite(string name,float x,float y,float w,float h) {
			float texw=4096;
			float texh=4096;
			// Turns a pixel rectangle on a 4096-pixel atlas into normalised min and max UVs.
			// Dictionary.Add throws if the name already exists.
			sprites.Add(name,new Vector4(x/texw,y/texh,(x+w)/texw,(y+h)/texh));
		}


		public static string select(float f,params string[] items) {
			// f must lie in [0,1): with 7 items, f=0.5 gives index 3, while f=1 would index past
			// the end of the array.
			int idx=(int)Math.Floor(f*items.Length);
			return items[idx];
		}

		public static void drawSprite(string name,HWLayer gfx,System3D sys,float w,float h) {
			Vector4 uv;
			if(sprites.TryGetValue(name,out uv))
				gfx.drawTexQuad(
					   sys
					,w
					,h
					,Colors.white
					,uv);
		}

		public static void drawCross(string name,HWLayer gfx,System3D sys,float w,float h,float scale2=1) {
			drawSprite(name,gfx,sys,w,h);
			drawSprite(name,gfx,sys.rotated(0,90,0),w*scale2,h*scale2);

		}

		public static void drawBox(string name,string bottom,string top,HWLayer gfx,System3D sys,float width,float height,float depth,float inset,float vInset=0) {
			// A vInset of 0 means inset is used for the height too. Walls sit at half of each
			// dimension times inset, so width 10 with inset 0.7 places the side walls 3.5 from the
			// centre. An empty bottom or top name skips that face.
			if(vInset==0) vInset=inset;
			float AXIS_X=width*inset; // Left and right wall position
			float AXIS_Y=height*vInset;   // Floor and ceiling position
			float AXIS_Z=depth*inset; // Near and far wall position

			drawSprite(name,gfx,sys.moved(0,0,AXIS_Z*0.5f),width,height);
			drawSprite(name,gfx,sys.moved(0,0,AXIS_Z*-0.5f),width,height);

			drawSprite(name,gfx,sys.rotated(0,90,0).moved(0,0,AXIS_X*0.5f),depth,height);
			drawSprite(name,gfx,sys.rotated(0,90,0).moved(0,0,AXIS_X*-0.5f),depth,height);

			if(bottom!="") {
				drawSprite(bottom,gfx,sys.moved(0,-AXIS_Y*0.5f,0).rotated(90,0,0),width,depth);
			}
			if(top!="") {
				drawSprite(top,gfx,sys.moved(0,AXIS_Y*0.5f,0).rotated(90,0,0),width,depth);
			}
		}

		public static void drawTriCross(string name,HWLayer gfx,System3D sys,float w,float h,float d) {
			drawSprite(name,gfx,sys,w,h);
			drawSprite(name,gfx,sys.rotated(0,90,0),d,h);
			drawSprite(name,gfx,sys.rotated(90,90,0),d,w);
		}

		public static void drawFlat(string name,HWLayer gfx,System3D sys,float w,float h) {
			drawSprite(name,gfx,sys.rotated(90,0,0),w,h);
		}
	}
}
