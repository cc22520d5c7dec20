/*
 * Builds a five-channel Song in the constructor and hands it to a Sequencer, then each frame
 * advances the sequencer and flies a camera from six-degree-of-freedom input. mainloop passes the
 * frame's elapsed time both to the sequencer and as the scale for camera motion. view2 is resized
 * with the camera, while view1 gets only the viewport.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL4;
using OTK3.layout;
using OTK3._main;

using OTK3.basic;
using OTK3.mesh;
using OTK3.shader;
using OTK3.move;
using OTK3.sound;

using FHT = OTK3.basic.HWTexture;

namespace OTK3._apps
{
	class App02_midi : App
	{
		View3D view1 = new View3D(0.0f, 0.01f, 10000);
		View3D view2 = new View3D(90.0f, 0.01f, 10000);

		HWLayer lines1 = new HWLayer(FillMode.Faces, BlendFunc.Normal);
		HWLayer lines2 = new HWLayer(FillMode.Faces, BlendFunc.Normal);

		Steer steer = new Steer(InputType.SIXDOF);

		HWTexture defTex = new HWTexture(paths.ress + "devtex.png", 4, false);

		System3D cam = new System3D(0, 0, -10);

		Sequencer sequencer = new Sequencer();


		public App02_midi()
		{
			Song s = new Song();

			Part bass1 = new Part("loop1", 1); Part bass2 = new Part("loop2", 1); Part bass3 = new Part("loop3", 1);
			Part bass4 = new Part("loop4", 1); Part bass5 = new Part("loop5", 1);

			s.addChannel("viola", 42, -2, 70, bass1);
			s.addChannel("main", 0, 0, 0, bass2);
			s.addChannel("back", 50, 0, 90, bass3);
			s.addChannel("bass", 40, 0, 70, bass4);
			s.addChannel("perc", 113, -2, 110, bass5);
			s.theme = "TTTT TTTT SSSS SSSS DDDD DDDD TTTT DDDD";
			s.speed = 2;

			bass1.beat = "x-x-";
			bass1.hard = "8676";
			//								1234 1234 1234 1234
			bass1.addKey("4444 3333 2222 3333");

			bass2.beat = "xxxx";
			bass2.hard = "8676";
			bass2.addKey("0-12 3-21 0-12 3-21 0-12 3-3- 3-2- 0---");
			bass2.addKey("1... 1... 2... 2... 1... 1... 2... 1...");
			bass2.addKey("2... .1.. 31.. .... 21.. .... 11.. 2...");

			bass3.beat = "x";
			bass3.hard = "8676";
			bass3.addKey("0--- 1--- 0--- 1--- 0--- 1--- 0--- 0---");

			bass4.beat = "x-xx -xxx xxx- ----";
			bass4.hard = "8676";
			bass4.addKey("0000");

			// Runs after every Part has received its beat, hard and key strings, so the song it
			// loads is already complete.
			sequencer.loadSong(s);
		}

		void test()
		{
			lines1.shader = ExampleShaders.getTexShader(false);
			lines2.shader = ExampleShaders.getTexShader(false);

			lines1.shader.setSampler("diffuse", defTex);
			lines2.shader.setSampler("diffuse", defTex);

			Vector4 wht = new Vector4(1, 1, 1, 1);
			Vector4 red = new Vector4(1, 0, 0, 1);

			drawQuad(lines1, 0, 0, 200, 200, red);
			drawQuad(lines2, 0, 0, 10, 10, wht);
			lines2.matId = 1;
			drawQuad(lines2, 10, 0, 10, 10, wht);
		}

		/// <summary>
		/// Writes one quad with corners (x,y), (x+w,y), (x+w,y+h), (x,y+h) in that order; for
		/// example x=10, y=0, w=h=10 gives (10,0), (20,0), (20,10), (10,10). The texture
		/// coordinates map those corners to (0,0), (1,0), (1,1), (0,1), and the per-vertex data is
		/// written before writeQuad emits the vertices.
		/// </summary>
		void drawQuad(HWLayer target, float x, float y, float w, float h, Vector4 col)
		{
			Vector4 p1 = new Vector4(x, y, 0, 1);
			Vector4 p2 = new Vector4(x + w, y, 0, 1);
			Vector4 p3 = new Vector4(x + w, y + h, 0, 1);
			Vector4 p4 = new Vector4(x, y + h, 0, 1);

			target.writeData("vtexcoord", new float[] { 0, 0, 1, 0, 1, 1, 0, 1 }); 
			target.writeData("vcolor", new Vector4[] { col, col, col, col });
			target.writeQuad(p1, p2, p3, p4);
		}


		public override void mainloop(Rect viewport, InputData input)
		{
			sequencer.update(input.elapsed);
			steer.update(input, 1.0f, 60.0f);

			// Rotations and moves are multiplied by the frame's elapsed time, so a longer frame
			// moves the camera further.
			float spd = (float)input.elapsed;

			cam.steer(steer.rotations * spd);
			cam.move(steer.moves * spd);

			steer.dim(0.5f, 0.5f, 1.0f);

			view2.resize(viewport, cam);
			view1.resize(viewport);

		}

		
	}
}
