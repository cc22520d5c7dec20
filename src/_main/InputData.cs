using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Input;

namespace OTK3._main
{
	/// <summary>
	/// Input of one frame. The window's event handlers call keyEvent, keyChar, mouseMove,
	/// mouseButton and wheel (a test can call them too); frame and endFrame bracket each frame.
	/// </summary>
	class InputData
	{
		/// keys held, indexed by Key like OpenTK's KeyboardState (which cannot be set from outside)
		public class KeyMap
		{
			public bool[] down = new bool[(int)Key.LastKey + 1];
			public bool this[Key k] { get { return down[(int)k]; } set { down[(int)k] = value; } }
		}

		public double elapsed, time;
		public float tfac_1, fps;
		public bool resized, focus;

		/// window pixels, top-left origin, y down
		public Vector4 mpos;
		/// mouse delta of this frame in pixels (both)
		public Vector2 mSpeed, mSpeed2;
		/// mWay: pixels travelled since the last press
		public float mWheel, mWay;
		public bool moving, mDown, mClick, mRightDown, mRightClick, mCenterDown;
		/// presses in the current double-click series, 0 once the series timed out
		public int mNumClicks;

		public KeyMap keys = new KeyMap();
		/// character typed this frame, one a frame in the order typed; BackSpace gives (char)10
		public char key;
		/// Key.ToString() of the key pressed this frame, else ""
		public string keyFire = "";

		double lastPress = -1;
		bool upLater;
		/// characters typed after key, handed on one a frame
		Queue<char> typed = new Queue<char>();
		/// keys pressed since the last endFrame, and those of them released since: held to the frame's end
		KeyMap pressed = new KeyMap(), keysUpLater = new KeyMap();
		float lastW, lastH;

		public bool keyDown(Key k) { return keys[k]; }

		/// by Key name ("Space", "A") or typed character (" ", "a")
		public bool keyDown(string name)
		{
			Key k;
			return name == " " ? keys[Key.Space] : Enum.TryParse(name, true, out k) && keys[k];
		}

		public bool toggle(bool value, string keyName) { return keyFire == keyName ? !value : value; }

		public void keyEvent(Key k, bool down)
		{
			if (down) { keys[k] = pressed[k] = true; keysUpLater[k] = false; }
			else if (pressed[k]) keysUpLater[k] = true; // released in the frame of its press: held to the frame's end
			else keys[k] = false;
			if (!down) return;
			keyFire = k.ToString();
			if (k == Key.BackSpace) type((char)10);
		}

		public void keyChar(char c) { if (c >= ' ') type(c); }

		void type(char c)
		{
			if (key == '\0') key = c;
			else typed.Enqueue(c);
		}

		public void mouseMove(float x, float y)
		{
			Vector2 d = new Vector2(x - mpos.X, y - mpos.Y);
			mSpeed += d;
			mSpeed2 += d;
			mWay += d.Length;
			moving = true;
			mpos = new Vector4(x, y, 0, 0);
		}

		public void mouseButton(MouseButton b, bool down)
		{
			if (b == MouseButton.Left)
			{
				if (down) mDown = mClick = true;
				else if (mClick) upLater = true; // released in the frame of its press: held to the frame's end
				else mDown = false;
			}
			if (b == MouseButton.Right) { mRightDown = down; mRightClick |= down; }
			if (b == MouseButton.Middle) mCenterDown = down;
			if (!down || b == MouseButton.Middle) return;
			mWay = 0;
			mNumClicks = time - lastPress < 0.5 ? mNumClicks + 1 : 1;
			lastPress = time;
		}

		public void wheel(float steps) { mWheel += steps; }

		/// start of a frame: times, resized
		public void frame(double elapsed, Rect viewport)
		{
			this.elapsed = elapsed;
			time += elapsed;
			tfac_1 = (float)elapsed * 60;
			fps = (float)(1 / elapsed);
			resized = viewport.Width != lastW || viewport.Height != lastH;
			lastW = viewport.Width;
			lastH = viewport.Height;
		}

		/// end of a frame: clears the one-frame edges
		public void endFrame()
		{
			if (upLater) mDown = upLater = false;
			mClick = mRightClick = moving = false;
			mSpeed = mSpeed2 = Vector2.Zero;
			mWheel = 0;
			key = typed.Count > 0 ? typed.Dequeue() : '\0';
			keyFire = "";
			for (int i = 0; i < keys.down.Length; i++)
				if (keysUpLater.down[i]) keys.down[i] = false;
			Array.Clear(pressed.down, 0, pressed.down.Length);
			Array.Clear(keysUpLater.down, 0, keysUpLater.down.Length);
			if (time - lastPress > 0.5) mNumClicks = 0;
		}
	}
}
