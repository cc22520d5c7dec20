/*
 * Draws a textured bone as a quad that turns about its own long axis to face the camera. Each
 * frame it draws two copies: one raised above objSys and one hanging below it that swings with
 * time. mainloop dollies the camera around objSys and stores the clock, and render rebuilds the
 * layer's geometry from those values. The constructor fills the layer, writes a white cube light
 * into it and swaps in the shader from expShader, which samples the bone texture, cuts away
 * low-alpha texels and lights the rest by normal direction.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.math;
using OTK3.move;
using System;

namespace OTK3._apps.animate
{
	class AppBillboardBone : App
	{
		/// <summary>
		/// Alpha blending together with the shader's discard below 0.5 alpha gives the bone its
		/// cut-out outline.
		/// </summary>
		HWLayer gfx = new OTK3.basic.HWLayer(OTK3.basic.FillMode.Faces, OTK3.basic.BlendFunc.Alpha);
		HWTexture tex = new HWTexture(paths.ress + "bones/part01.png");
		View3D view = new View3D(90, 0.01f, 10000f);
		FlyCam cam = new FlyCam(0, 0, -30);
		/// <summary>
		/// Frame the camera dollies around; both bones in render are placed relative to it.
		/// </summary>
		System3D objSys = new System3D(0, 0f, 0f);
		float time;


		public AppBillboardBone()
		{
			drawBone1();
			OTK3.shader.CubeLight c = new OTK3.shader.CubeLight();
			c.presetWhite();
			c.writeToLayer(gfx);
			gfx.shader = expShader();

			gfx.setSampler("diffuse", tex);
		}

		/// <summary>
		/// Keeps the bone's up axis and spins the quad about it. Crossing the camera-to-bone
		/// direction with up gives a sideways axis perpendicular to both, and crossing that with up
		/// gives the third axis, so the face turns toward the camera while staying along the bone.
		/// When the camera looks straight along the bone axis the first cross product is zero, and
		/// normalizing it yields no usable direction.
		/// </summary>
		private void drawBillboardBone(System3D sys)
		{
			Vector3 c1 = sys.Up;
			Vector3 c;
			Vector3 c0 = sys.Pos.Xyz - cam.sys.Pos.Xyz;
			c0 = Vector3.Cross(c0.Normalized(), c1);
			c = c0.Normalized();
			Vector3 cx = Vector3.Cross(c, c1);
			System3D sys1 = sys.clone();
			sys1.mat.Row0.Xyz = c;
			sys1.mat.Row1.Xyz = c1;
			sys1.mat.Row2.Xyz = cx;
			sys1.steer(0, 0, 0);
			gfx.drawTexQuad(sys1, 5, 10, new Vector4(1, 1, 1, 1), new Vector4(0, 0, 1, 1));
		}
		private void drawBone1(System3D sys=null)
		{
			var rnd = new Noise(123u);
			int num = 3;
			for (int i = 0;i<num;i++)
			{
				// The cast makes 180/num a float division, so for num 3 the upright quads are
				// turned 30, 90 and 150 degrees, 60 apart.
				System3D s1 = new System3D(0, 0f, 0f, 0f,(float)180/num*i+30,0f);
				// The second quads are laid flat by the 90 on the first angle, at heights -3, -1
				// and 1 for i = 0, 1 and 2, and each is given a turn drawn from the noise.
				System3D s2 = new System3D(0, (float)i / num*6-3, 0f, 90f, rnd.NextFloat()*80-40,0f);
				// With a parent frame, multiplying by its matrix places both quads relative to it.
				if (sys!=null) s1.mat *= sys.mat;
				if (sys != null) s2.mat *= sys.mat;
				gfx.drawTexQuad(s1, 5, 10, new Vector4(1, 1, 1, 1), new Vector4(0, 0, 1, 1));
				gfx.drawTexQuad(s2, 3.3f, 3.3f, new Vector4(1, 1, 1, 1), new Vector4(0, 0, 1, 1));
			}
		}
		public override void mainloop(Rect viewport, InputData input)
		{
			cam.objDolly(input.focus, input,objSys);
			view.resize(viewport, cam.sys);
			// Kept for render, which drives the lower bone's swing from it.
			time = (float)input.time;
		}

		public override void render(HWRenderer renderer)
		{
			renderer.clearScreen(0.3f);
			renderer.setViewport(view);

			System3D s1 = new System3D(0, 3.5f, 0f);
			// The angle sin(time)*45+45 stays within 0..90 degrees: it is 45 at time 0 and 90 at
			// about 1.57.
			System3D s2 = new System3D(0, 0f, 0f,(float)Math.Sin(time)*45+45,0f,0f);
			// Shifted by -3.5 after the rotation, the same distance the upper bone is raised.
			s2.move(0, -3.5f, 0f);

			// The layer is emptied and refilled every frame because the billboard orientation
			// depends on the current camera position.
			gfx.clear();
			drawBillboardBone(objSys.transformedBy(s1));
			drawBillboardBone(objSys.transformedBy(s2));

			gfx.renderTo(renderer);
		}

		HWShader expShader()
		{
			HWShader sh = new HWShader();

			// These names and component counts match vertex locations 0 to 3 declared in the
			// vertex shader below.
			sh.requireLayout("position", 3);
			sh.requireLayout("vcolor", 4);
			sh.requireLayout("vtexcoord", 2);
			sh.requireLayout("vnormal", 3);

			sh.VS("# version 330 core  ");
			sh.VS("layout (location = 0) in vec3 position;    ");
			sh.VS("layout (location = 1) in vec4 vcolor;    ");
			sh.VS("layout (location = 2) in vec2 vtexcoord;    ");
			sh.VS("layout (location = 3) in vec3 vnormal;    ");
			sh.VS("uniform mat4 mvp;    ");
			sh.VS("uniform mat4 mdl;    ");
			sh.VS("uniform mat4 mdl2;    ");
			sh.VS("uniform vec4 eye;    ");

			sh.VS("out vec4 color;    ");
			sh.VS("out vec2 texcoord;    ");
			sh.VS("out vec3 normal;    ");
			sh.VS("out vec3 pos;    ");
			sh.VS("out float depth;    ");
			sh.VS("out vec3 camDir;    ");

			sh.VS("void main(){    ");
			sh.VS("    vec4 p = mvp * vec4(position, 1.0); ");
			sh.VS("    gl_Position = p; ");
			sh.VS("    pos = position;//p.xyz; ");
			sh.VS("    color = vcolor; ");
			sh.VS("    texcoord = vtexcoord; ");
			// The normal is turned by the model matrix with w 0, so translation does not affect
			// it.
			sh.VS("    normal = (mdl * vec4(vnormal,0)).xyz; ");
			// Clip-space z serves as the distance fed to the fog functions.
			sh.VS("    depth = p.z; ");
			sh.VS("    camDir = p.xyz-eye.xyz; ");
			sh.VS("}   ");

			// These are six directional colours for cubelight: rt and lt for +x and -x, tp and bt
			// for +y and -y, fd and bk for +z and -z.
			sh.setVector("lt", new Vector4(1, 0.3f, -1, 1) * 0.5f);
			sh.setVector("rt", new Vector4(0.3f, 0.3f, 0.3f, 1));
			sh.setVector("tp", new Vector4(1.3f, 1.4f, 1.5f, 1));
			sh.setVector("bt", new Vector4(-0.5f, -0.5f, -0.5f, 1) * 0.5f);
			sh.setVector("fd", new Vector4(0.3f, 0.3f, 0.3f, 1));
			sh.setVector("bk", new Vector4(1, 1, 2, 1));
			// values.x is the exponent and values.y the scale applied to the lit colour in main.
			sh.setVector("values", new Vector4(0.85f, 1.0f, 0, 0));
			// A zero main light makes the directional term drop out, so lighting comes from
			// cubelight alone.
			sh.setVector("mainLightDir", new Vector4(0, 0, 0, 0));
			sh.setVector("mainLightCol", new Vector4(0, 0, 0, 0));

			sh.FS("#version 330 core   ");
			sh.FS("in vec4 color; ");
			sh.FS("in vec2 texcoord; ");
			sh.FS("in vec3 normal; ");
			sh.FS("in vec3 pos; ");
			sh.FS("in float depth; ");
			sh.FS("in vec3 camDir; ");

			sh.FS("uniform vec4 colGndFog;    ");
			sh.FS("uniform vec4 colDistFog;    ");
			sh.FS("uniform vec4 colDarkness;    ");
			sh.setVector("colGndFog", new Vector4(new Vector3(0.5f, 0.7f, 0.8f) * 0.5f, 2.1f));
			sh.setVector("colDistFog", new Vector4(new Vector3(0.07f, 0.1f, 0.13f) * 2, 0.2f));
			sh.setVector("colDarkness", new Vector4(new Vector3(0, 0, 0), 0.25f));

			sh.FS("uniform vec4 lt; ");
			sh.FS("uniform vec4 rt; ");
			sh.FS("uniform vec4 tp; ");
			sh.FS("uniform vec4 bt; ");
			sh.FS("uniform vec4 fd; ");
			sh.FS("uniform vec4 bk; ");
			sh.FS("uniform vec4 values; ");
			sh.FS("uniform vec4 mainLightDir; ");
			sh.FS("uniform vec4 mainLightCol; ");
			sh.FS("uniform sampler2D diffuse;");

			sh.FS("out vec4 FragColor; ");

			// Maps each normal component from -1..1 to 0..1 and blends that axis's two opposite
			// colours. A normal of (0,1,0) gives 0.5*(0.5rt+0.5lt+tp+0.5fd+0.5bk).
			sh.FS("vec3 cubelight(in vec3 nrm){");
			sh.FS("    vec3 f=nrm*0.5+0.5;");
			sh.FS("    vec3 lit = rt.xyz*f.x+lt.xyz*(1-f.x);");
			sh.FS("    lit += tp.xyz*f.y+bt.xyz*(1-f.y);");
			sh.FS("    lit += fd.xyz*f.z+bk.xyz*(1-f.z);");
			sh.FS("    return lit*0.5;");
			sh.FS("}");

			//optimized cubelight
			sh.FS("vec3 cubelight2(in vec3 nrm){");
			// Clamping lets only the side the normal faces count, so (0,1,0) gives 0.5*tp.
			sh.FS("    vec3 f0=clamp(nrm,0,1);");
			sh.FS("    vec3 f1=clamp(-nrm,0,1);");
			sh.FS("    vec3 lit = rt.xyz*f0.x+lt.xyz*f1.x;");
			sh.FS("    lit += tp.xyz*f0.y+bt.xyz*f1.y;");
			sh.FS("    lit += fd.xyz*f0.z+bk.xyz*f1.z;");
			sh.FS("    return lit*0.5;");
			sh.FS("}");

			// Fog amount rises from 0 toward 1 with distance. Distance 5 at density 0.2 gives
			// 1-e^-1, about 0.63, before the power is applied.
			sh.FS("vec3 applyFog(in vec3 rgb, in float distance, in float density, in float pwr, in vec3 fogColor){   ");
			sh.FS("    float fogAmount = 1.0-exp(-distance * density);");
			sh.FS("    fogAmount = pow(fogAmount,pwr);");
			sh.FS("    return mix(rgb, fogColor, fogAmount);");
			sh.FS("}   ");

			sh.FS("vec3 applyGndFog(in vec3 rgb, in float distance, in float density, in vec3 fogColor, in float h){   ");
			sh.FS("    float fogAmount = 1.0-exp(-distance * density);");
			sh.FS("    float gf=1;//h<0?gndFogColor.w*0.1:gndFogColor.w;");
			// With gf at 1, height 0 gets full ground fog and heights of 1 or more get none.
			sh.FS("    float gndFog=max(0,1-h/gf);");
			sh.FS("    float gndFogDist=1;");
			sh.FS("    gndFog=min(1,gndFog)*fogAmount;");
			sh.FS("    return mix(rgb,fogColor,gndFog);");
			sh.FS("}   ");

			sh.FS("void main(){    ");
			sh.FS("    vec3 nrm = normalize(normal);");
			sh.FS("    vec4 texcol = texture(diffuse, texcoord)*color;");
			sh.FS("    float fac=pow(abs(normal.z),1.0);");

			// Texels below half alpha are discarded, giving the quad hard edges.
			sh.FS("    if((texcol.w*1+0.0f)<0.5)discard;");
			sh.FS("    vec3 lit=cubelight(nrm);");
			sh.FS("    float f = clamp(dot(nrm, mainLightDir.xyz)*1+0,0,1);");
			sh.FS("    vec3 main=vec3(f*mainLightCol.xyz);");
			// Light times vertex colour, scaled by values.y and raised to values.x (0.85), which
			// brightens any value below 1.
			sh.FS("    vec3 illu = vec3(pow((lit+main)*color.xyz*values.y,values.xxx));");
			sh.FS("    vec3 texlit=clamp(texcol.xyz*4-1.5,0,1)*2;");
			sh.FS("    vec3 col= texcol.xyz*illu;");
			sh.FS("    float emit=pow(max(0,dot(col,vec3(0.0,0.3,0.7))-0.4),2);");

			sh.FS("    vec3 fog = col.xyz*illu;");
			sh.FS("    fog = applyFog(fog * 1,depth,colDistFog.w, 1, colDistFog.xyz);");
			sh.FS("    fog = fog*0.5+0.5*applyFog(fog * 1,depth,colDarkness.w, 3.0, colDarkness.xyz);");

			// Output alpha is fixed at 1, so transparency comes only from the discard above.
			sh.FS("    FragColor = vec4(col,1);//vec4(vec3(1,1,1), fac);");
			sh.FS("}   ");

			return sh;
		}
	}
}
