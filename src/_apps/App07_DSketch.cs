/*
 * Hosts several editors as tabs over one shared SketchDocument: a project explorer, a sketch
 * canvas and a build canvas, plus a separate App04_slices instance. Each frame mainApp lays out a
 * tab bar and a main area and forwards the main area's rectangle and the input to the editor of
 * the selected tab. render then draws that editor and puts the GUI on top.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL4;
using OTK3.layout;
using OTK3._main;

using OTK3.basic;
using OTK3.mesh;
using OTK3.shader;
using OTK3.move;
using OTK3.sound;
using OTK3._apps.paint;

namespace OTK3._apps
{
	class App07_DSketch : App
	{
		SketchDocument mySketch = new SketchDocument();

		E00_ProjectExplorer projects;
		E01_SketchCanvas sketcher;
		E02_BuildCanvas builder;
		App04_slices slicer = new App04_slices();

		layout.Layout layout = new layout.Layout(24);
		String tool = "projects";

		public App07_DSketch()
		{
			title = "DSketch";
			
			projects = new E00_ProjectExplorer(mySketch);
			sketcher = new E01_SketchCanvas(mySketch);
			builder = new E02_BuildCanvas(mySketch);

			projects.loadFile(System.IO.Path.GetTempPath() + "dsketch.json");
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			if (projects.project != null)
			{
				title = "DSketch - " + projects.project.fileName;
			}
			else
			{
				title = "DSketch";
			}
			mainApp(viewport, input);
		}
		void mainApp(Rect viewport, InputData input)
		{
			guiView.resize(viewport);
			layout.clear(viewport);

			layout.divideV("", "tabs:frame-|main.", 0, 0, 0);
			layout.divideH("tabs", "projects:tab.|sketch:tab.|build:tab.|slice:tab.|animate:tab.|save:button.|....", 0, 0, 0);

			// A tab requested by the project explorer is taken once and then cleared; the tab loop
			// below runs afterwards, so it sees the switched value.
			if (projects.switchTo != "")
			{
				tool = projects.switchTo;
			}
			projects.switchTo = "";

			layout.processSurface(input, null, true);

			for (int i = 0; i < layout.spots.Count; i++)
			{
				Hotspot sp = layout.spots[i];

				if (sp.type == "tab")
				{
					tool = sp.option(tool, "button");
				}

				// Saving goes through the project explorer, which receives the window's renderer.
				if (sp.name == "save" && sp.click)
				{
					projects.saveFile(window.renderer);
				}

				if (sp.name == "main")
				{
					if (tool == "projects")
					{
						projects.mainloop(sp.rect, input);
					}
					if (tool == "sketch")
					{
						sketcher.mainloop(sp.rect, input);
					}
					if (tool == "build")
					{
						builder.mainloop(sp.rect, input);
					}
					if (tool == "slice")
					{
						slicer.mainloop(sp.rect, input);
					}
				}
			}

			guiRenderer.clear();
			guiRenderer.drawSpots(layout.spots);
			guiRenderer.drawCaptions(layout.spots);
		}

		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(new Vector4(0.15f, 0.15f, 0.15f, 1.0f), true);

			if (tool == "sketch")
			{
				sketcher.render(renderer);
			}
			if (tool == "build")
			{
				builder.render(renderer);
			}
			if (tool == "slice")
			{
				slicer.render(renderer);
			}
			// A tool with no handler here, such as animate, leaves only the cleared background and
			// the GUI.
			if (tool == "projects")
			{
				projects.render(renderer);
			}

			guiRenderer.render(guiView, renderer, null);
		}
	}
}
