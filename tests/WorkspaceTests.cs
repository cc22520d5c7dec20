using System;
using System.IO;
using OpenTK;
using OpenTK.Input;
using Xunit;
using OTK3._apps;
using OTK3._apps.animate;
using OTK3._apps.editor;
using OTK3._main;
using OTK3.layout;
using OTK3.sdf;

namespace OTK3.Tests
{
	/// the workspaces hosted as Program starts them by name, driven by scripted mouse input
	public class WorkspaceTests
	{
		/// n frames; TestWindow.frames is not used because ProcessEvents throws when xunit runs a test on
		/// another thread than the one that made the window
		static void frames(WorkspaceApp app, int n)
		{
			HWWindow w = TestWindow.get();
			for (int i = 0; i < n; i++) w.step(app);
		}

		static Hotspot spot(WorkspaceApp app, string name)
		{
			return app.layout.spots.Find(s => s.name == name);
		}

		/// moves the mouse to x, y, presses or releases the left button if down changes, runs a frame
		static void mouse(WorkspaceApp app, float x, float y, bool down)
		{
			HWWindow w = TestWindow.get();
			w.input.mouseMove(x, y);
			if (w.input.mDown != down) w.input.mouseButton(MouseButton.Left, down);
			w.step(app);
		}

		/// a click at x, y, then enough frames that the next click is no double click
		static void click(WorkspaceApp app, float x, float y)
		{
			mouse(app, x, y, true);
			mouse(app, x, y, false);
			frames(app, 40);
		}

		static void click(WorkspaceApp app, string name)
		{
			Rect r = spot(app, name).rect;
			click(app, r.X + r.Width / 2, r.Y + r.Height / 2);
		}

		static WorkspaceApp open(string name)
		{
			TestWindow.get();
			WorkspaceApp app = WorkspaceApp.create(name);
			frames(app, 2);
			return app;
		}

		[Fact]
		public void editUiAddsMovesSavesAndOpensAnObject()
		{
			Assert.Null(WorkspaceApp.create("AppPolyBlocks"));
			WorkspaceApp app = open("EditUi");
			EditUi ed = (EditUi)app.ws;
			// drag a BOX from the objects list onto the work plane in the canvas
			Rect box = spot(app, "obj0").rect, canvas = spot(app, "canvas").rect;
			float x = canvas.Width / 2, y = canvas.Height * 0.75f;
			mouse(app, box.X + 10, box.Y + 10, true);
			mouse(app, x + 100, y, true);
			mouse(app, x, y, true);
			mouse(app, x, y, false);
			Assert.Equal(sdfType.BOX, ed.selObj.sdf.type);
			Vector4 p0 = ed.selObj.sdf.sys.Pos;
			// the move tool is on: drag it to the right along the plane
			mouse(app, x, y, true);
			mouse(app, x + 30, y, true);
			mouse(app, x + 60, y, true);
			mouse(app, x + 60, y, false);
			Vector4 p1 = ed.selObj.sdf.sys.Pos;
			Assert.True(p1.X - p0.X > 0.5f && Math.Abs(p1.Z - p0.Z) < 0.01f, p0 + " " + p1);
			// what "save" writes; drag it on; what "open" reads brings back the saved scene, where it is
			// picked again (the buttons put up modal file dialogs)
			string saved = ed.sceneText();
			mouse(app, x + 60, y, true);
			mouse(app, x + 120, y, true);
			mouse(app, x + 120, y, false);
			Assert.True(ed.selObj.sdf.sys.Pos.X - p1.X > 0.5f);
			ed.readScene(saved);
			Assert.Null(ed.selObj);
			click(app, "select");
			click(app, x + 60, y);
			Assert.Equal(sdfType.BOX, ed.selObj.sdf.type);
			Assert.True((ed.selObj.sdf.sys.Pos - p1).Length < 0.001f);
		}

		[Fact]
		public void paintUiToolButtonsPickTheTool()
		{
			WorkspaceApp app = open("PaintUi");
			click(app, "erase");
			Assert.True(spot(app, "erase").check);
			Assert.False(spot(app, "draw").check);
			click(app, "draw");
			Assert.True(spot(app, "draw").check);
			Assert.False(spot(app, "erase").check);
		}

		[Fact]
		public void paintUiDrawsErasesAndClearsItsCanvas()
		{
			WorkspaceApp app = open("PaintUi");
			float y = spot(app, "canvas").rect.Height / 3, y2 = y * 2;
			Func<float, float, bool> painted = (px, py) => TestWindow.pixel(px, py)[0] > 200;
			TestWindow.drag(app, 50, y, 250, y);
			TestWindow.drag(app, 50, y2, 250, y2 + 40);
			Assert.True(painted(60, y) && painted(150, y) && painted(150, y2 + 20) && !painted(150, y + 20));
			click(app, "erase");
			TestWindow.drag(app, 150, y - 30, 150, y + 30);
			Assert.True(!painted(150, y) && painted(100, y) && painted(150, y2 + 20));
			click(app, "clear");
			Assert.True(!painted(100, y) && !painted(150, y2 + 20));
		}

		[Fact]
		public void stableUiOpensItsPanel()
		{
			WorkspaceApp app = open("StableUi");
			foreach (string n in new[] { "currentmodel", "ImgToImg", "canvas", "progress", "prompt", "negprompt", "status", "steps", "cfg", "generate" })
				Assert.NotNull(spot(app, n));
			Assert.Equal("steps 10", spot(app, "steps").caption);
		}

		[Fact]
		public void animationEditorPosesTheBodyAndPlaysTheWalk()
		{
			WorkspaceApp app = open("AnimationEditor");
			AnimationEditor ed = (AnimationEditor)app.ws;
			// left knee ahead (+) or behind (-) the torso
			Func<float> knee = () => ed.body.parts["thighL"].names["end"].globalPos.Z - ed.body.parts["torso"].tSys.Pos.Z;
			Assert.True(Math.Abs(knee()) < 0.01f);
			// holding pose1 swings the left leg forward
			Rect r = spot(app, "pose1").rect;
			mouse(app, r.X + 10, r.Y + 10, true);
			frames(app, 40);
			mouse(app, r.X + 10, r.Y + 10, false);
			Assert.True(knee() > 0.15f, "knee " + knee());
			// cycle plays pose1..pose4: the leg swings back and forth
			click(app, "cycle");
			float min = 1, max = -1;
			for (int i = 0; i < 90; i++)
			{
				frames(app, 1);
				min = Math.Min(min, knee());
				max = Math.Max(max, knee());
			}
			Assert.True(min < -0.1f && max > 0.1f, min + " " + max);
		}

		/// left knee ahead of the torso after pose1 is held, then pose3 for a few frames, with setting clicked first
		static float kneeAfterPose1Then3(string setting, string slider, string caption)
		{
			WorkspaceApp app = open("AnimationEditor");
			AnimationEditor ed = (AnimationEditor)app.ws;
			click(app, setting);
			Assert.Equal(caption, spot(app, slider).caption);
			foreach (string pose in new[] { "pose1", "pose3" })
			{
				Rect r = spot(app, pose).rect;
				mouse(app, r.X + 10, r.Y + 10, true);
				frames(app, pose == "pose1" ? 60 : 8);
				mouse(app, r.X + 10, r.Y + 10, false);
			}
			return ed.body.parts["thighL"].names["end"].globalPos.Z - ed.body.parts["torso"].tSys.Pos.Z;
		}

		[Fact]
		public void animationEditorHardAndSoftSetTheSlidersTheBodyFollows()
		{
			float hard = kneeAfterPose1Then3("hard", "dim", "dim: 0.25"), soft = kneeAfterPose1Then3("soft", "vel", "vel: 0.25");
			// hard has swung the knee behind for pose3 already, soft still lags ahead from pose1
			Assert.True(hard < -0.05f && soft > 0.05f, hard + " " + soft);
		}
	}
}
