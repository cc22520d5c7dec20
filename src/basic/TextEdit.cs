using System;
using OpenTK;

using OTK3._main;

namespace OTK3.basic
{
	/// <summary>
	/// Multi-line text box: while focused, typed characters go in at the caret, BackSpace ((char)10)
	/// and Delete remove, Enter breaks the line, Left/Right move the caret. The text wraps in the
	/// rect given to update and is drawn by renderTo in a pixel view of its own.
	/// </summary>
	class TextEdit
	{
		string text;
		int caret;
		GuiRenderer gui = new GuiRenderer();
		View3D view = new View3D(0);

		public TextEdit(string text)
		{
			this.text = text;
			caret = text.Length;
		}

		/// <summary>edits with this frame's input when focused and queues the text in rect; returns the text</summary>
		public string update(Rect rect, InputData input, bool focus)
		{
			if (focus)
			{
				char k = input.key;
				if (k == 10 && caret > 0) text = text.Remove(--caret, 1);
				else if (k >= 32) text = text.Insert(caret++, k.ToString());
				switch (input.keyFire)
				{
					case "Enter": text = text.Insert(caret++, "\n"); break;
					case "Delete": if (caret < text.Length) text = text.Remove(caret, 1); break;
					case "Left": caret = Math.Max(0, caret - 1); break;
					case "Right": caret = Math.Min(text.Length, caret + 1); break;
				}
			}
			gui.clear();
			gui.writeText(focus ? text.Insert(caret, "|") : text, rect, rect, "", "top", true, gui.style.textColor(), false);
			return text;
		}

		public void renderTo(HWRenderer renderer)
		{
			view.resize(renderer.vpWindow);
			gui.render(view, renderer);
		}
	}
}
