using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using OpenTK;
using OTK3.basic;
using OTK3.io;
using OTK3.layout;
using OTK3._main;

namespace OTK3._apps.paint
{
	/// <summary>
	/// The "projects" tab: opens and saves the sketch document as a JSON project (canvasDist, the
	/// lights, the layers with their alpha maps as deflated BGRA in base64) through a file dialog.
	/// </summary>
	class E00_ProjectExplorer : App
	{
		public class Project
		{
			public string fileName;
		}

		/// the open project, null when none is open
		public Project project;
		/// tab App07_DSketch shows next ("" = keep), set after a project was opened
		public string switchTo = "";
		SketchDocument doc;
		Layout layout = new Layout(24);
		FileDialog dialog = new FileDialog();
		string dialogType = "open";
		bool saveNext;
		View3D readView = new View3D(0);

		public E00_ProjectExplorer(SketchDocument doc)
		{
			this.doc = doc;
		}

		/// <summary>
		/// Opens fileName as the project; a file that does not exist yet opens as a new project
		/// (the document is kept and saved there).
		/// </summary>
		public void loadFile(string fileName)
		{
			project = new Project { fileName = fileName };
			if (!File.Exists(fileName)) return;
			JObject j = JObject.Parse(File.ReadAllText(fileName));
			doc.canvasDist = (float)j["canvasDist"];
			for (int i = 0; i < Math.Min(doc.lights.Count, j["lights"].Count()); i++) fromJson(doc.lights[i], j["lights"][i]);
			for (int i = 0; i < Math.Min(doc.layers.Count, j["layers"].Count()); i++)
			{
				fromJson(doc.layers[i], j["layers"][i]);
				var o = new MemoryStream();
				using (var z = new DeflateStream(new MemoryStream(Convert.FromBase64String((string)j["layers"][i]["map"])), CompressionMode.Decompress)) z.CopyTo(o);
				doc.layers[i].alphaMap.tex.setByteArray(o.ToArray(), 4, true);
			}
		}

		/// <summary>
		/// Reads the layers' alpha maps back from GL and writes the project file (nothing without a
		/// project).
		/// </summary>
		public void saveFile(HWRenderer renderer)
		{
			if (project == null) return;
			var layers = new JArray();
			foreach (Layer l in doc.layers)
			{
				renderer.setViewport(readView, l.alphaMap);
				// a map loaded but not yet drawn is uploaded first, so it is what is read back
				HWTexture.bind(l.alphaMap.tex, 0);
				l.alphaMap.readBackToTexture();
				byte[] px = l.alphaMap.tex.getByteArray();
				var o = new MemoryStream();
				using (var z = new DeflateStream(o, CompressionMode.Compress)) z.Write(px, 0, px.Length);
				JObject lj = toJson(l);
				lj["map"] = Convert.ToBase64String(o.ToArray());
				layers.Add(lj);
			}
			var j = new JObject();
			j["canvasDist"] = doc.canvasDist;
			j["lights"] = new JArray(doc.lights.Select(toJson));
			j["layers"] = layers;
			File.WriteAllText(project.fileName, j.ToString());
		}

		/// public string, number, bool and Vector4 (as [x,y,z,w]) fields
		static JObject toJson(object o)
		{
			var j = new JObject();
			foreach (FieldInfo f in o.GetType().GetFields())
			{
				object v = f.GetValue(o);
				if (v is Vector4) { Vector4 c = (Vector4)v; j[f.Name] = new JArray(c.X, c.Y, c.Z, c.W); }
				else if (v is string || v is float || v is int || v is bool) j[f.Name] = JToken.FromObject(v);
			}
			return j;
		}

		static void fromJson(object o, JToken j)
		{
			foreach (FieldInfo f in o.GetType().GetFields())
			{
				JToken t = j[f.Name];
				if (t == null) continue;
				f.SetValue(o, f.FieldType == typeof(Vector4) ? new Vector4((float)t[0], (float)t[1], (float)t[2], (float)t[3]) : t.ToObject(f.FieldType));
			}
		}

		public override void mainloop(Rect viewport, InputData input)
		{
			bool shown = dialog.show;
			layout.clear(viewport);
			layout.divideV("", "file:label-|open:button-|saveAs:button-|.", 8, 0, 0);
			layout.processSurface(input, null, !shown);
			foreach (Hotspot spot in layout.spots)
			{
				if (spot.name == "file") spot.setCaption(project == null ? "no project" : project.fileName, "left");
				if (spot.name == "saveAs") spot.caption = "save as";
				if ((spot.name == "open" || spot.name == "saveAs") && spot.click)
				{
					dialogType = spot.name == "open" ? "open" : "save";
					if (project != null) dialog.path = Path.GetDirectoryName(Path.GetFullPath(project.fileName));
					dialog.show = true;
				}
			}
			// the dialog takes input from the frame after it opened, so the opening click does not reach it
			string f = dialog.browseFor(dialogType, "json", viewport, input, shown);
			if (f != "" && f != "*")
			{
				if (dialogType == "open")
				{
					loadFile(f);
					switchTo = "sketch";
				}
				else
				{
					project = new Project { fileName = f };
					saveNext = true;
				}
			}

			guiView.resize(viewport);
			guiRenderer.clear();
			guiRenderer.drawSpots(layout.spots);
			guiRenderer.drawCaptions(layout.spots);
			if (dialog.show)
			{
				guiRenderer.drawSpots(dialog.layout.spots);
				guiRenderer.drawCaptions(dialog.layout.spots);
			}
		}

		/// the save chosen in the dialog runs here, where a renderer is at hand
		public override void render(HWRenderer renderer)
		{
			if (saveNext) saveFile(renderer);
			saveNext = false;
			guiRenderer.render(guiView, renderer);
		}
	}
}
