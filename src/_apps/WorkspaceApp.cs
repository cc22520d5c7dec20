using System;
using OTK3._main;
using OTK3.ai;
using OTK3.basic;
using OTK3.layout;

namespace OTK3._apps
{
	/// <summary>
	/// Runs a Workspace as an App: each frame the layout is cleared to the viewport, built by
	/// layoutUi and processed with the workspace's handle; render draws the GUI, then the workspace over it (its
	/// canvases and text boxes).
	/// </summary>
	class WorkspaceApp : App
	{
		public Workspace ws;
		public Layout layout = new Layout();

		public WorkspaceApp(Workspace ws)
		{
			this.ws = ws;
			title = ws.GetType().Name;
		}

		/// the Workspace class called name, hosted (StableUi with its server client); null if there is none
		public static WorkspaceApp create(string name)
		{
			Type t = Array.Find(typeof(Workspace).Assembly.GetTypes(), c => c.Name == name && c.IsSubclassOf(typeof(Workspace)));
			return t == null ? null : new WorkspaceApp(t == typeof(StableUi) ? new StableUi(new Stable1111()) : (Workspace)Activator.CreateInstance(t));
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			layout.clear(viewport);
			ws.layoutUi(layout, "");
			layout.processSurface(input, ws.handle);
			guiRenderer.draw(layout.spots);
		}

		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(0.25f);
			guiRenderer.render(guiView, renderer);
			ws.renderTo(renderer);
		}
	}
}
