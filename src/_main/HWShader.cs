using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using OTK3.basic;

namespace OTK3._main {
	/// <summary>
	/// GLSL program built line by line; compiled and linked on the first read of handle (a GL context
	/// must be current then). Uniform values are stored and uploaded by the renderer at each draw.
	/// </summary>
	class HWShader {
		List<string> vs = new List<string>(), fs = new List<string>();
		/// attribute name -> (location = call order, components)
		internal Dictionary<string, basic.Attribute> layout = new Dictionary<string, basic.Attribute>();
		/// stored uniforms: Vector4, Matrix4, int or HWTexture (null = white)
		internal Dictionary<string, object> uniforms = new Dictionary<string, object>();
		int prog = 0;

		// programs shared by identical sources (every layer's default shader); -1 = failed
		static Dictionary<string, int> programs = new Dictionary<string, int>();
		// sampler uniform locations per program, reset to the white unit 0 before each draw
		internal static Dictionary<int, List<int>> samplers = new Dictionary<int, List<int>>();

		public HWShader() {}

		public void VS(string line) { vs.Add(line); prog = 0; }
		public void FS(string line) { fs.Add(line); prog = 0; }
		public void requireLayout(string attr, int components) {
			layout[attr] = new basic.Attribute(layout.Count, components);
		}
		public void setVector(string name, Vector4 v) { uniforms[name] = v; }
		public void setMatrix(string name, Matrix4 m) { uniforms[name] = m; }
		public void setSampler(string name, HWTexture tex) { uniforms[name] = tex; }
		public void setInt(string name, int v) { uniforms[name] = v; }

		/// <summary>
		/// GL program name, -1 when compiling or linking failed (the info log is printed once).
		/// </summary>
		public int handle {
			get {
				if (prog == 0) {
					string v = string.Join("\n", vs) + "\n", f = string.Join("\n", fs) + "\n";
					if (!programs.TryGetValue(v + "\0" + f, out prog)) {
						prog = link(v, f);
						programs[v + "\0" + f] = prog;
					}
				}
				return prog;
			}
		}

		static int link(string v, string f) {
			int p = GL.CreateProgram(), ok;
			string log = "";
			foreach (var s in new[] { Tuple.Create(ShaderType.VertexShader, v), Tuple.Create(ShaderType.FragmentShader, f) }) {
				int sh = GL.CreateShader(s.Item1);
				GL.ShaderSource(sh, s.Item2);
				GL.CompileShader(sh);
				GL.GetShader(sh, ShaderParameter.CompileStatus, out ok);
				if (ok == 0) log += s.Item1 + ": " + GL.GetShaderInfoLog(sh);
				GL.AttachShader(p, sh);
				GL.DeleteShader(sh);
			}
			if (log == "") {
				GL.LinkProgram(p);
				GL.GetProgram(p, GetProgramParameterName.LinkStatus, out ok);
				if (ok == 0) log = "link: " + GL.GetProgramInfoLog(p);
			}
			if (log != "") {
				Console.WriteLine("HWShader failed, " + log);
				GL.DeleteProgram(p);
				return -1;
			}
			int n;
			var locs = new List<int>();
			GL.GetProgram(p, GetProgramParameterName.ActiveUniforms, out n);
			for (int i = 0; i < n; i++) {
				int size;
				ActiveUniformType t;
				string name = GL.GetActiveUniform(p, i, out size, out t);
				if (t.ToString().Contains("Sampler")) locs.Add(GL.GetUniformLocation(p, name));
			}
			samplers[p] = locs;
			return p;
		}

		/// <summary>
		/// Uploads one stored value to the bound program; names the program lacks are ignored.
		/// Textures take the next texture unit.
		/// </summary>
		internal static void upload(int p, string name, object val, ref int unit) {
			int loc = GL.GetUniformLocation(p, name);
			if (loc < 0) return;
			if (val is Vector4) GL.Uniform4(loc, (Vector4)val);
			else if (val is Matrix4) { Matrix4 m = (Matrix4)val; GL.UniformMatrix4(loc, false, ref m); }
			else if (val is int) GL.Uniform1(loc, (int)val);
			else if (val == null || val is HWTexture) {
				HWTexture.bind(val as HWTexture, unit);
				GL.Uniform1(loc, unit++);
			}
		}
	}
}
