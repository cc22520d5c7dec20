/*
 * Runs the space demo frame by frame. mainloop lays out a canvas and a bottom strip holding a log
 * label and a radar panel, and passes each hotspot to handle. It then rebuilds the radar layers,
 * and render later draws everything into two viewports. The canvas hotspot advances SpaceScene and
 * stores the returned camera in cam, which drawRadar reads. The same hotspot also moves the
 * scene's "message" state into the log list.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using OTK3.logics;
using OTK3.math;
using OTK3.mesh;
using OTK3.move;

namespace OTK3._apps.space
{
	class SpaceApp: App
	{


		SpaceScene scene = new SpaceScene();

		View3D view3d = new View3D(90, 0.01f, 10000);
		View3D viewRadar = new View3D(50, 0.01f, 10000);

		Layout layout = new Layout(24);
		List<string> log = new List<string>();

		HWLayer gfxRadarPoints = new HWLayer(FillMode.Points, BlendFunc.Normal);
		HWLayer gfxRadarLines = new HWLayer(FillMode.Lines, BlendFunc.Normal);

		System3D cam = new System3D(0, 0, 0);

		/// <summary>
		/// Radar cutoff distance: the scene shifts every hull so the player sits at the origin, so
		/// this is the distance from the player.
		/// </summary>
		float radVis = 200;


		public SpaceApp()
		{
			title = "empty space";
			gfxRadarLines.depthWrite = false;
		}



		public override void mainloop(Rect viewport, InputData input)
		{
			layout.clear(viewport);
			layout.divideV("", "canvas:canvas.|bottom:empty-----", 0, 0, 0);
			layout.divideH("bottom", "log:label.|.|radar:empty.|..", 4, 0, 0);


			layout.processSurface(input, handle);

			guiView.resize(viewport);
			guiRenderer.draw(layout.spots);

			drawRadar();
		}

		void drawRadar()
		{
			gfxRadarLines.clear();
			gfxRadarPoints.clear();

			gfxRadarPoints.pointSize = 4;

			float r = 0.3f;
			gfxRadarLines.color(r, r, r, 1);
			gfxRadarPoints.color(r, r, r, 1);

			gfxRadarLines.drawCircleAligned(new System3D(0, 0, 0, 90, 0, 0), 100,100,1);
			gfxRadarLines.drawCircleAligned(new System3D(0, 0, 0, 90, 0, 0),200,200,1);
			gfxRadarLines.drawCircleAligned(new System3D(0, 0, 0, 90, 0, 0),300,300,1);

			// Blips are multiplied by the inverse camera matrix so the radar turns with the ship.
			Matrix4 trans = cam.mat.Inverted();

			foreach(uint e in scene.radarIDs.entities)
			{
				int idRad = scene.radarIDs.getFor(e);

				PhysComponent phys;
				if (scene.physLoop.hulls.tryGetFor(e, out phys)) {
					Vector4 pos = phys.sys.Pos;
					float len = pos.Xyz.Length;

					if (len < radVis) {
						// Brightness fades with distance but never drops below one third: len 0
						// gives 1, len 100 gives 1 - 100/300 = 0.67, len near 200 gives about
						// 0.34.
						float r2 = 1-(len / (radVis*1.5f));

						// Radar ID 1 (wreck) zeroes the red channel, so wrecks show as cyan and
						// other tagged entities as grey.
						Vector4 col = new Vector4(idRad==1?0:r2, r2, r2, 1);

						pos *= trans;

						// The copy with Y set to 0 lies on the radar plane, and the line from it
						// to the blip draws a height stalk.
						Vector4 pos2 = pos;
						pos2.Y = 0;

						gfxRadarLines.color(col);
						gfxRadarPoints.color(col);

						gfxRadarLines.drawLine(pos2, pos);
						gfxRadarPoints.drawPoint(pos);

					}
				}
			}

			// A white point at the origin marks the player.
			gfxRadarPoints.color(1,1,1,1);
			gfxRadarPoints.drawPoint(new Vector4(0,0,0,1));
		}

		void handle(Hotspot spot)
		{
			if (spot.name == "canvas") {

				cam = scene.update(spot.input, spot.focus);
				view3d.resize(viewport, cam);

				// An empty string means no new message. Writing "message:" clears the state, so
				// each message is logged once.
				var msg = scene.logics.readState("message");
				if (msg != "") log.Add(msg);
				scene.logics.exec("message:");
			}

			if (spot.name == "log") {
				spot.textAlign = "left";
				while (log.Count > 5) log.RemoveAt(0);
				spot.caption = String.Join("\n", log);
			}


			if (spot.name == "radar") {

				// Fixed radar viewpoint at (0, 80, -400) with a small rotation, independent of the
				// ship.
				System3D s = new System3D(0, 80, -400,10,0,0);
				viewRadar.resize(spot.rect, s);
			}
		}

		public override void render(HWRenderer renderer)
		{
			// The main view is drawn first and the radar second, each after clearing its own
			// viewport.
			renderer.setViewport(view3d);
			renderer.clearScreen(0);

			foreach (uint e in scene.graphics.entities) {
				HWLayer g;
				PhysComponent phys;
				// Only entities that have both a graphics layer and a physics hull are drawn, each
				// at its hull's system.
				if (scene.graphics.tryGetFor(e, out g) && scene.physLoop.hulls.tryGetFor(e, out phys)) {
					renderer.drawLayer(g, phys.sys);
				}
			}

			guiRenderer.render(guiView, renderer);

			// radar screen
			renderer.setViewport(viewRadar);
			renderer.clearScreen(0);
			renderer.drawLayer(gfxRadarLines);
			renderer.drawLayer(gfxRadarPoints);
		}
	}
}
