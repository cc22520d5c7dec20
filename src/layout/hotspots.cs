/*
 * Holds layout helpers. VisChar pairs a character index with its rectangle and text. Workspace is
 * a base whose layout, hotspot and render hooks do nothing until overridden. DragList reorders a
 * list when an entry hotspot is dropped on another.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using OTK3._main;

namespace OTK3.layout
{
	//	---------------------------------------------
	class VisChar
	{
		public string content;
		public Rect rect;
		public int index;
		public VisChar(int index, Rect rect, string content)
		{
			this.index = index;
			this.rect = rect;
			this.content = content;
		}
	}

	//	---------------------------------------------
	class Workspace
	{
		public virtual void layoutUi(Layout layout, string parent)
		{
		}

		public virtual void handle(Hotspot spot)
		{
		}

		public virtual void renderTo(HWRenderer renderer)
		{
		}
	}

	//	---------------------------------------------
	class DragList
	{
		public DragList() { }

		/// <summary>
		/// Moves the item at moved.id to spot.id by adjacent swaps, shifting the items in between
		/// by one. For example, moving 4 onto 1 swaps 4↔3, 3↔2 and 2↔1. Both ids serve directly as
		/// list indices.
		/// </summary>
		public void test<T>(List<T> list, Hotspot spot, Hotspot moved)
		{
			if (spot.dropped && moved.type == "entry")
			{
				Console.WriteLine("drop " + moved.id + " on " + spot.id);
				int dif = spot.id - moved.id;
				Console.WriteLine(dif);
				if (dif < 0)
				{
					for (int i = moved.id; i > spot.id; i--)
					{
						Console.WriteLine("flip " + i + " " + (i - 1));
						T temp = list[i];
						list[i] = list[i - 1];
						list[i - 1] = temp;
					}
				}
				if (dif > 0)
				{
					for (int i = moved.id; i < spot.id; i++)
					{
						Console.WriteLine("flip " + i + " " + (i + 1));
						T temp = list[i];
						list[i] = list[i + 1];
						list[i + 1] = temp;
					}
				}
			}
		}
	}
}
