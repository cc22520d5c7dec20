using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using Xunit;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;

namespace OTK3.Tests
{
	public class GuiTests
	{
		/// a laid out button is drawn with its caption; dragging a slider and typing into an edit field change them
		[Fact]
		public void layoutIsDrawnAndItsControlsAnswerInput()
		{
			HWWindow w = TestWindow.get();
			Rect vp = new Rect(0, 0, w.ClientSize.Width, w.ClientSize.Height);
			Layout layout = new Layout();
			GuiRenderer gui = new GuiRenderer();
			float vol = 0.5f;
			string text = "ab";
			// The layout is rebuilt every frame, between the input frame and endFrame, so controls
			// see that frame's input.
			Action frame = () =>
			{
				w.input.frame(1 / 60.0, vp);
				layout.clear(vp);
				layout.divideV("", "ok:button-|vol:hSlider-|name:edit-|.", 0);
				layout.processSurface(w.input, s =>
				{
					if (s.name == "vol") vol = s.hSlider(vol, 0, 1);
					if (s.name == "name") text = s.edit(text);
				});
				w.input.endFrame();
			};
			frame();
			Rect ok = layout.getRect("ok"), slider = layout.getRect("vol"), name = layout.getRect("name");

			w.renderer.startFrame(vp);
			w.renderer.clearScreen(0);
			gui.draw(layout.spots);
			View3D view = new View3D(0);
			view.resize(vp);
			gui.render(view, w.renderer);
			byte[] px = new byte[4 * (int)ok.Width * (int)ok.Height];
			// GL rows count from the bottom, so the button's top edge becomes vp.Height - Y -
			// Height.
			GL.ReadPixels((int)ok.X, (int)(vp.Height - ok.Y - ok.Height), (int)ok.Width, (int)ok.Height, PixelFormat.Rgba, PixelType.UnsignedByte, px);
			HashSet<int> colours = new HashSet<int>();
			int lit = 0;
			for (int i = 0; i < px.Length; i += 4)
			{
				// Packs RGB into one int to count distinct colours.
				colours.Add(px[i] << 16 | px[i + 1] << 8 | px[i + 2]);
				if (px[i] + px[i + 1] + px[i + 2] > 0) lit++;
			}
			Assert.True(lit > px.Length / 8, "the button is filled");
			Assert.True(colours.Count > 3, "a caption gives more than the button's fill and outline");

			w.input.mouseMove(slider.X + slider.Width / 2, slider.Y + 5);
			frame();
			w.input.mouseButton(MouseButton.Left, true);
			frame();
			// The knob travels Width - Height pixels, so a quarter of that past the middle moves
			// 0.5 to 0.75.
			w.input.mouseMove(slider.X + slider.Width / 2 + (slider.Width - slider.Height) / 4, slider.Y + 5);
			frame();
			w.input.mouseButton(MouseButton.Left, false);
			frame();
			Assert.Equal(0.75f, vol, 3);

			// Typing reaches the field only while the window has focus.
			w.input.focus = true;
			w.input.mouseMove(name.X + 5, name.Y + 5);
			frame();
			w.input.mouseButton(MouseButton.Left, true);
			w.input.mouseButton(MouseButton.Left, false);
			frame();
			w.input.keyChar('c');
			frame();
			w.input.keyEvent(Key.BackSpace, true);
			frame();
			// BackSpace removes the 'c', then 'd' is typed, leaving "abd".
			w.input.keyEvent(Key.BackSpace, false);
			w.input.keyChar('d');
			frame();
			Assert.Equal("abd", text);
		}

		[Fact]
		public void trimTextWrapsAtWordsAndCutsToTheBox()
		{
			GuiRenderer gui = new GuiRenderer();
			// In 9 columns "one two" fits, "three" wraps to the second and last line, and "four"
			// is cut. Centring "ab" in 4 adds one leading space.
			Assert.Equal("one two\nthree", gui.trimText("one two three four", 9, 2, "left", true));
			Assert.Equal("abcd", gui.trimText("abcdef", 4, 1, "left", false));
			Assert.Equal(" ab", gui.trimText("ab", 4, 1, "center", false));
		}
	}
}
