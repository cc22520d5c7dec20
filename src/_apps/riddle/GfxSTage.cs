/*
 * Places textured sprites in 3D and draws them layer by layer. GfxStage builds layers from image
 * names; each GfxLayer owns one texture cut into a tile grid and a list of sprites. Each frame a
 * layer rebuilds its geometry only when a sprite is dirty or the layer is dynamic. Picking returns
 * the nearest sprite whose quad contains the ray hit.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;


using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.shader;
using OTK3.mesh;

using System.Windows.Forms;
using System.Collections.Generic;

namespace OTK3._apps.riddle
{
	class GfxSprite {
		public float size;
		public Vector4 col = new Vector4(1,1,1,1);
		public float w,h;
		public float ar;
		public Vector3 footpoint;
		public System3D sys;
		public bool dirty = true;
		public bool active = true;
		public bool visible = true;
		public bool pinned;
		public Vector4 tile;

		public GfxSprite(float size, float dist = -1, float tx = 0, float ty = 0, float tw = 1, float th = 1) {
			this.size = size;
			if(dist == -1) {
				dist = size*0.5f;
			}
			setUv(tx,ty,tw,th);
			sys = new System3D(0,0,dist);
		}
		public void setUv(float tx = 0, float ty = 0, float tw = 1, float th = 1) {
			// tile stores corners x0, y0, x1, y1 in tile units, not texture coordinates.
			tile = new Vector4(tx, ty, tx+tw, ty+th);
		}
		public void seekY(Vector4 pos, float amount = 1) {
			// The turn angle is the negated offset of pos along the sprite's right axis, scaled by
			// amount.
			float a = -Vector3.Dot(sys.Right, (pos.Xyz-sys.Pos.Xyz));
			sys.steer(0,a*amount,0);
			dirty = true;
		}
	}
	class GfxLayer {
		public HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		public HWTexture tex;
		public float tx,ty;
		public float ar;
		public bool dynamic;
		public List<GfxSprite> sprites = new List<GfxSprite>();

		public GfxLayer(string texPath, float tx = 1, float ty = 1) {
			this.tx = tx;
			this.ty = ty;
			gfx.shader = ExampleShaders.getTexShader(true);
			tex = new HWTexture(texPath, 4, false);
			// ar is the height-to-width ratio of one tile: a 512x256 image cut into 4x2 tiles
			// gives 128x128 tiles and ar 1.
			float w = tex.bitmap.Width/tx;
			float h = tex.bitmap.Height/ty;
			ar = h/w;
		}

		public GfxSprite addSprite(float size, float dist) {
			GfxSprite sp = new GfxSprite(size, dist);
			sprites.Add(sp);
			return sp;
		}
		public void drawSprite(GfxSprite sprite) {
			if(tex.bitmap==null) return;
			float f = 1;
			Vector4 uv = sprite.tile;
			// Tile units become texture coordinates by dividing by the tile counts: tile (1,1,2,2)
			// with 4x2 tiles becomes (0.25,0.5,0.5,1).
			uv.X /= tx;
			uv.Y /= ty;
			uv.Z /= tx;
			uv.W /= ty;
			sprite.ar = (tex.bitmap.Height*tx)/(tex.bitmap.Width*ty);
			// w and h are only set here, so a sprite never drawn has zero size and testRay can't
			// hit it.
			sprite.w = sprite.size;
			sprite.h = sprite.size*sprite.ar;
			// A clone is shifted so the sprite's own frame stays put; footpoint is scaled by size.
			System3D sys = sprite.sys.clone();
			sys.move(-sprite.footpoint*sprite.size);
			gfx.drawTexQuad(sys, sprite.w, sprite.h, sprite.col*f, uv);
		}

		public GfxSprite testRay(Ray3D ray, out float tHit) {
			float tClose = -1;
			GfxSprite spClose = null;
			foreach(GfxSprite sp in sprites) {
				Plane3D plane = new Plane3D(sp.sys);
				float t = plane.rayHit(ray);
				Vector4 hp = ray.rayAt(t)-sp.sys.Pos;
				// Hit test on the X and Y of the offset from the sprite position, against half
				// width and height; inactive or hidden sprites are skipped.
				if(sp.active && sp.visible && (hp.X>-sp.w*0.5f && hp.X<sp.w*0.5f && hp.Y>-sp.h*0.5f && hp.Y<sp.h*0.5f)) {
					if(tClose == -1 || t<tClose) {
						tClose = t;
						spClose = sp;
					}
				}
			}
			// tHit is -1 and the result null when no sprite is hit; otherwise the smallest t wins.
			tHit = tClose;
			return spClose;
		}

		public void renderTo(HWRenderer renderer) {
			bool dirty = false;
			foreach(GfxSprite sp in sprites) {
				dirty |= sp.dirty;
			}
			// The layer is rebuilt from scratch when any sprite changed or the layer is dynamic;
			// otherwise last frame's geometry is drawn again. Dirty flags are then cleared on all
			// sprites, hidden ones included.
			if(dirty || dynamic) {
				gfx.clear();
				foreach(GfxSprite sp in sprites) {
					if(sp.visible) {
						drawSprite(sp);
					}
					sp.dirty = false;
				}
			}
			gfx.shader.setSampler("diffuse", tex);
			renderer.drawLayer(gfx);
		}
	}

	class GfxStage {

		HWLayer gfxLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);
		GridPlane grid = new GridPlane();
		System3D plane = new System3D(0,0,0, 90,0,0);
		View3D view = new View3D(-1, 0.01f, 10000);
		public System3D cam = new System3D(0,0,0);
		public float fov = 90;
		public Ray3D mouseRay;
		Vector4 white = new Vector4(1,1,1,1);
		Vector4 atmo = new Vector4(0.5f, 0.5f, 1,1);

		List<GfxLayer> layers = new List<GfxLayer>();
		GfxLayer bg,chars,map,gems;
		public string path;
		GfxSprite actSprite;

		public GfxStage(string path = null) {
			gfxLines.blend = BlendFunc.Alpha;
			this.path = path ?? paths.ress;
		}

		public void update(Rect viewport, InputData input) {
			view.resize(viewport, cam, fov);

			gfxLines.clear();
			gfxLines.color(1,1,1,0.3f);
			float d = 1;
			Vector4 pos = cam.Pos;
			// A translucent 2x2 quad on the x-z plane, centered on the camera position.
			gfxLines.drawQuad(pos+new Vector4(-d,0,-d,0), pos+new Vector4(d,0,-d,0),
				pos+new Vector4(d,0,d,0), pos+new Vector4(-d,0,d,0), true);

			mouseRay = ray(input.mpos);
		}
		public Ray3D ray(Vector4 screenpos) {
			return view.screenRay(screenpos);
		}
		public void buildPuzzle() {
			float d = 7.5f;
			cam.setTo(0,0,0);

			// Tile counts per layer: map 1x1, gems 4x2, chars 3x1. All sprites sit 7.5 units out
			// on z.
			map = addLayer("map01", false, 1, 1);
			map.addSprite(9, d);

			gems = addLayer("gem01", false, 4, 2);
			gems.gfx.blend = BlendFunc.Alpha;
			GfxSprite g = gems.addSprite(1, d);
			g.col *= 0.5f;
			g.setUv(1,1,1,1);
			g.sys = new System3D(-2.5f,2.5f,d);
			g = gems.addSprite(1, d);
			g.col *= 0.5f;
			g.setUv(0,1,1,1);
			g.size = 0.8f;
			g.sys = new System3D(-1.5f,2.5f,d);

			GfxSprite sp;
			sp = addLayer("chars", false, 3, 1).addSprite(0.5f, d);
			sp.footpoint = new Vector3(-0.1f,-1.5f,0);
			sp.setUv(1,0,1,1);
			sp.sys = new System3D(-1.5f,-2.5f,d);
		}
		public void buildStage() {
			cam.setTo(0,1.6f,0);

			bg = addLayer("testimg4");
			GfxSprite sp;
			sp = bg.addSprite(1000, 500);
			sp.footpoint = new Vector3(0,-0.3f,0);

			chars = addLayer("char0", true);
			sp = chars.addSprite(0.5f, 10);
			sp.footpoint = new Vector3(-0.1f,-1.5f,0);
			sp.sys = new System3D(1,0,10);
			actSprite = sp;

			sp = chars.addSprite(0.26f, 20);
			sp.footpoint = new Vector3(-0.1f,-1.5f,0);
			sp.sys = new System3D(2,0,20);
		}

		public GfxLayer addLayer(string texture, bool depth = false, float tx = 1, float ty = 1) {
			GfxLayer ly = new GfxLayer(path+texture+".png", tx, ty);
			ly.gfx.depthTest = ly.gfx.depthWrite = depth;
			layers.Add(ly);
			return ly;
		}

		public void renderTo(HWRenderer renderer) {
			renderer.setViewport(view);
			// Layers draw in the order they were added, then the grid and the camera quad.
			foreach(GfxLayer ly in layers) {
				ly.renderTo(renderer);
			}
			grid.renderTo(cam,renderer, plane);
			renderer.drawLayer(gfxLines);
		}
	}
}
