/*
 * Builds a small fixed swamp scene from rectangles of one texture. The constructor loads the
 * texture, takes the shared item shader, names six texture rectangles with defPart, and then
 * places trees, walls, grass and leaf patches through move or rotate calls, each closed by a
 * matching pop. renderTo clears to a fog tint and gives the shader a slightly darker fog colour
 * before the base class draws.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.mesh;

namespace OTK3._apps.swamp {
	class SwampMeshes : SCad {
		public SwampMeshes() : base() {
			var texdir = paths.ress + "assets/";
			this.tex = new HWTexture(texdir + "veg01.png",4, false);
			target.shader = global::OTK3._apps.swamp.gfx.SwampShader.getItemShader();
			defPart("tree0",125,41,199, 466);
			defPart("tree1",122,1046,283, 493);
			defPart("wall0",1024+0,0, 512,512);
			defPart("grass0",1024+512,0, 512,512);
			defPart("leaves0",1024+0,512, 512,512);
			defPart("leaves1",1024+512,512, 512,512);

			move(0,0,0);
				tree1(3);
			pop();
			move(0.4f,0,0.3f);
				rotate(20,30,10);
					tree1(2);
				pop();
			pop();

			move(0,0,0);
				rotate(0,45,0);
					wall0(3,0.5f);
				pop();
			pop();

			move(0,0,0);
				rotate(0,-45,0);
					wall0(2.5f,0.5f);
				pop();
			pop();
			move(-0.2f,0,-0.3f);
				grass(0.4f,1.8f);
			pop();

			// The outer move wraps all four leaf quads. Each inner move is closed by its own pop,
			// and the final pop closes the outer move.
			move(-1,0,-1);
			move(0,0.01f,0);
					flatQuad("leaves0",1,0);
				pop();
			move(1,0.02f,0);
					flatQuad("leaves0",1.3f,120);
				pop();
			move(0.3f, 0, 0.2f);
					flatQuad("leaves1",0.9f,-20);
				pop();
			move(0,0,0.5f);
					flatQuad("leaves1",1.2f,40);
				pop();
			pop();
		}

		public override void renderTo(HWRenderer renderer) {
			var fogColor=new Vector4(0.13671875f, 0.1171875f, 0.14453125f, 1.0f);
			// The screen clears to the base tint times 2.5. The fog uniform is 0.9 of that, and
			// its w of 0.05 is the density that the shader's fog function reads from fogColor.w.
			fogColor.Xyz*=2.5f;
			renderer.clearScreen(fogColor,true);
			Vector3 sc=fogColor.Xyz*0.9f;
			target.shader.setVector("fogColor", new Vector4(sc,0.05f));
			target.shader.setSampler("diffuse", tex);
			base.renderTo(renderer);
		}

		public void wall0(float h,float stretch) {
			drawPart("wall0",h,stretch);
		}

		public void tree0(float h) {
			drawPart("tree0",1*h,1);
			rotate(0,90,0);
				drawPart("tree0",0.8f*h,1.2f);
			pop();
		}
		public void tree1(float h) {
			drawPart("tree1",1*h,1);
			rotate(0,90,0);
				drawPart("tree1",0.8f*h,1.2f);
			pop();
		}

				
		/// <summary>
		/// Draws three copies turned 0, 60 and 120 degrees, at 1.2, 0.8 and 1 times h;
		/// grass(0.4f,1.8f) gives heights 0.48, 0.32 and 0.4.
		/// </summary>
		public void grass(float h,float stretch) {
			rotate(0,0,0);
				drawPart("grass0",h*1.2f,stretch);
			pop();
			rotate(0,60,0);
				drawPart("grass0",h*0.8f,stretch);
			pop();
			rotate(0,120,0);
				drawPart("grass0",h,stretch);
			pop();

		}

	}


}
