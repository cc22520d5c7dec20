/*
 * Builds two GLSL 330 programs as source text. Each is created on first request and cached in a
 * static field, so later calls return the same object. Both share a vertex stage that sinks
 * distant vertices, sways high ones with wind, and passes on clip-space and world positions. The
 * item fragment stage samples the diffuse texture, discards mostly transparent texels and applies
 * the fog function. The water stage ignores textures and colours each pixel from animated layered
 * noise.
 */
using OpenTK;
using OpenTK.Graphics;
using OTK3._main;

namespace OTK3._apps.swamp.gfx {

	class SwampShader {
		static HWShader itemShader;
		static HWShader waterShader;

		/// <summary>
		/// Appends the GLSL fog function. It must be called after the fogColor, gndFogColor and
		/// skyColor declarations it reads, and before main.
		/// </summary>
		static void use_applyFogScattering(HWShader shader) {
			shader.FS("vec3 applyFogScattering(in vec3 rgb, in float distance, in vec3 rayDir, in vec3 sunDir, in float h){   ");
			shader.FS("    float b=fogColor.w*(h<0?1.2:0.9);//0.1;");
			// Exponential fog: with fogColor.w at 0.05 above ground, b is 0.045, and a distance of
			// 20 gives 1-exp(-0.9), about 0.59.
			shader.FS("    float fogAmount = 1.0-exp(-distance * b);");
			shader.FS("    float sunAmount = max( dot( rayDir, sunDir ), 0.0 );");
			shader.FS("    float skyAmount = 1-max( rayDir.y, 0.0 );"	);
			shader.FS("    vec3 sunColor = fogColor.xyz+vec3(0.1,0.1,0.1)*2;" );	
			// Below ground level the scene darkens: at h=-0.2, darken is 0.5 and its fifth power
			// is about 0.03; at h=-0.45 or lower it is 0.
			shader.FS("    float darken=h<0?max(0,(h+0.5)*2-0.1):1;//min(0,1-max(-h,0)*4);" );	
			shader.FS("    float gf=gndFogColor.w;//h<0?gndFogColor.w*0.1:gndFogColor.w;" );	
			// Ground fog is full at h=0 and fades linearly to nothing at height gndFogColor.w. It
			// is clamped to 0..1, scaled by the distance fog, and tinted green below ground.
			shader.FS("    float gndFog=max(0,1-h/gf);" );	
			shader.FS("    float gndFogDist=skyColor.w;" );	
			shader.FS("    gndFog=min(1,gndFog);"	);
			shader.FS("    gndFog*=fogAmount;");
			shader.FS("    vec3 gndCol=gndFogColor.xyz;//fogColor.xyz/0.9;"	);
			shader.FS("    vec3 watercol=vec3(0.3,1,0.6)*0.7;" );	
			shader.FS("    vec3 wcol=h<0?gndCol*watercol:gndCol;" );	
			shader.FS("    vec3 rgb2=mix(rgb*pow(darken,5),wcol,gndFog);" );	
			// The far colour blends sky colour and fog colour by how level the ray is, plus a
			// narrow sun highlight from the 50th power of the ray-sun cosine.
			shader.FS("    vec3 fogC=mix(   mix(skyColor.xyz,fogColor.xyz,skyAmount), // sky");
			shader.FS("                     sunColor, // plus moonshine"	);
			shader.FS("                     pow(sunAmount,50.0) );"	);
			shader.FS("    " );
			// skyColor.w is the exponent on fogAmount, so values above 1 hold back the far colour
			// until greater distances.
			shader.FS("    vec3 fc=mix(rgb2, fogC, pow(fogAmount,gndFogDist) );"	);
			shader.FS("    return fc;"	);
			shader.FS("}   ");
		}


		public static HWShader getItemShader() {
			if(itemShader==null) {
				HWShader obj=new HWShader();
				var shader=new HWShader();
				shader.requireLayout("position",3);
				shader.requireLayout("vcolor",4);
				shader.requireLayout("vtexcoord",2);
				shader.requireLayout("vnormal",2);

			shader.VS("# version 330 core  ");
			shader.VS("layout (location = 0) in vec3 position;    ");
			shader.VS("layout (location = 1) in vec4 vcolor;    ");
			shader.VS("layout (location = 2) in vec2 vtexcoord;    ");
			shader.VS("layout (location = 3) in vec3 vnormal;    ");
			shader.VS("uniform mat4 mvp;    ");
			shader.VS("uniform vec4 eye;    ");
			shader.VS("uniform vec4 rise;    ");
			shader.VS("uniform vec4 wind;    ");
			shader.VS("uniform vec4 time;    ");
			shader.VS("out vec4 color;    ");
			shader.VS("out vec2 texcoord;    ");
			shader.VS("out vec3 normal;    ");
			shader.VS("out vec3 pos;    ");
			shader.VS("out vec3 wpos;    ");

			shader.VS("void main(){    ");
			shader.VS("    wpos = position; ");

			shader.VS("    float d=length(wpos.xyz-eye.xyz);");
			// Vertices farther than rise.x from the eye sink by rise.z per unit of extra distance,
			// counting at most 30 units: rise.x 10, rise.z 0.1 and d 25 lower a vertex by 1.5.
			shader.VS("    float r=min(30,max(0,d-rise.x))*rise.z;");
			shader.VS("    wpos.y-=r; ");
			// Wind moves only the parts above height wind.w, in proportion to how far above they
			// are. wind.x sets the amplitude, wind.y the speed, and X times wind.z the phase; Z
			// uses 0.8 of the speed, so the motion is not a straight line.
			shader.VS("    wpos.x+=max(0,wpos.y-wind.w)*wind.x*sin(time.x*wind.y+wpos.x*wind.z); ");
			shader.VS("    wpos.z+=max(0,wpos.y-wind.w)*wind.x*sin(time.x*wind.y*0.8+wpos.x*wind.z); ");

			shader.VS("    vec4 p = mvp * vec4(wpos, 1.0); ");
			// pos keeps the clip-space position, and its z serves as the fog distance in the
			// fragment stage.
			shader.VS("    pos = p.xyz; ");
			shader.VS("    color = vcolor; ");
			shader.VS("    texcoord = vtexcoord; ");
			shader.VS("    normal = vnormal; ");
			shader.VS("    gl_Position = p; ");
			shader.VS("}   ");

			shader.FS("#version 330 core   ");
			shader.FS("in vec4 color; ");
			shader.FS("in vec2 texcoord; ");
			shader.FS("in vec3 normal; ");
			shader.FS("in vec3 pos; ");
			shader.FS("in vec3 wpos; ");
			shader.FS("uniform vec4 eye; ");
			shader.FS("uniform vec4 fogColor;");
			shader.FS("uniform vec4 gndFogColor;");
			shader.FS("uniform vec4 skyColor;");
			shader.FS("uniform vec4 sunDir;");
			shader.FS("uniform sampler2D diffuse;");
			shader.FS("out vec4 FragColor; ");
			use_applyFogScattering(shader);
			shader.FS("void main(){    ");
			shader.FS("    vec4 col = texture(diffuse, texcoord)*color;");
			// Texels with alpha below 0.5 are cut out rather than blended, and the remaining
			// pixels are written fully opaque after fog is applied.
			shader.FS("    if(col.w<0.5)discard;");
			shader.FS("    else {");
			shader.FS("         vec3 camDir = normalize(wpos-eye.xyz);");
			// The fog height is the world Y after sinking and sway, and the view ray runs from the
			// eye to that point.
			shader.FS("         col = vec4(applyFogScattering(col.xyz,pos.z,camDir,normalize(sunDir.xyz),wpos.y),1);");
			shader.FS("         float val=pow(dot(col.xyz,vec3(0.3,0.3,0.3)),0.4);");
			shader.FS("         vec4 c1 = vec4(val-0.2,val,val+0.2,1);");
			shader.FS("");
			shader.FS("         FragColor = col;");
			shader.FS("    }");
			shader.FS("}   ");
				itemShader=shader;
			}
			return itemShader;

		}

		public static HWShader getWaterShader() {
			if(waterShader==null) {
				HWShader obj=new HWShader();
				var shader=new HWShader();
				shader.requireLayout("position",3);
				shader.requireLayout("vcolor",4);
				shader.requireLayout("vtexcoord",2);
				shader.requireLayout("vnormal",2);

				shader.VS("# version 330 core  ");
				shader.VS("layout (location = 0) in vec3 position;    ");
				shader.VS("layout (location = 1) in vec4 vcolor;    ");
				shader.VS("layout (location = 2) in vec2 vtexcoord;    ");
				shader.VS("layout (location = 3) in vec3 vnormal;    ");
				shader.VS("uniform mat4 mvp;    ");
				shader.VS("uniform vec4 eye;    ");
				shader.VS("uniform vec4 rise;    ");
				shader.VS("uniform vec4 wind;    ");
				shader.VS("uniform vec4 time;    ");
				shader.VS("out vec4 color;    ");
				shader.VS("out vec2 texcoord;    ");
				shader.VS("out vec3 normal;    ");
				shader.VS("out vec3 pos;    ");
				shader.VS("out vec3 wpos;    ");

				shader.VS("void main(){    ");
				shader.VS("    wpos = position; ");

				shader.VS("    float d=length(wpos.xyz-eye.xyz);");
				shader.VS("    float r=min(30,max(0,d-rise.x))*rise.z;");
				shader.VS("    wpos.y-=r; ");
				shader.VS("    wpos.x+=max(0,wpos.y-wind.w)*wind.x*sin(time.x*wind.y+wpos.x*wind.z); ");
				shader.VS("    wpos.z+=max(0,wpos.y-wind.w)*wind.x*sin(time.x*wind.y*0.8+wpos.x*wind.z); ");

				shader.VS("    vec4 p = mvp * vec4(wpos, 1.0); ");
				shader.VS("    pos = p.xyz; ");
				shader.VS("    color = vcolor; ");
				shader.VS("    texcoord = vtexcoord; ");
				shader.VS("    normal = vnormal; ");
				shader.VS("    gl_Position = p; ");
				shader.VS("}   ");

				shader.FS("#version 330 core   ");
				shader.FS("in vec4 color; ");
				shader.FS("in vec2 texcoord; ");
				shader.FS("in vec3 normal; ");
				shader.FS("in vec3 pos; ");
				shader.FS("in vec3 wpos; ");
				shader.FS("uniform vec4 eye; ");
				shader.FS("uniform vec4 fogColor;");
				shader.FS("uniform vec4 gndFogColor;");
				shader.FS("uniform vec4 skyColor;");
				shader.FS("uniform vec4 sunDir;");
				shader.FS("uniform vec4 time;    ");
				shader.FS("uniform sampler2D diffuse;");
				shader.FS("out vec4 FragColor; ");
				// Hashes a point to a value in [0,1) from the fractional part of a scaled sine.
				shader.FS("float rand(vec2 n) {");
				shader.FS("    return fract(sin(dot(n, vec2(12.9898, 4.1414))) * 43758.5453);");
				shader.FS("}");
				// Value noise: hashes the four surrounding lattice corners and blends them with
				// the smoothstep curve u*u*(3-2u). The curve's zero slope at the corners lets
				// cells join without creases.
				shader.FS("float noise(vec2 p){");
				shader.FS("    vec2 ip = floor(p);");
				shader.FS("    vec2 u = fract(p);");
				shader.FS("    u = u*u*(3.0-2.0*u);");

				shader.FS("    float res = mix(");
				shader.FS("        mix(rand(ip), rand(ip + vec2(1.0, 0.0)), u.x),");
				shader.FS("        mix(rand(ip + vec2(0.0, 1.0)), rand(ip + vec2(1.0, 1.0)), u.x), u.y);");
				shader.FS("    return res;");
				shader.FS("}");

				shader.FS("float rand(vec3 n) {");
				shader.FS("    return fract(sin(dot(n, vec3(12.9898, 4.7987, 2.448))) * 43758.5453);");
				shader.FS("}");
				// The 3D version blends the lower and upper Z faces bilinearly, then mixes the two
				// along Z.
				shader.FS("float noise(vec3 p){");
				shader.FS("    vec3 ip = floor(p);");
				shader.FS("    vec3 u = fract(p);");
				shader.FS("    u = u*u*(3.0-2.0*u);");

				shader.FS("    float a0 = rand(ip);");
				shader.FS("    float a1 = rand(ip + vec3(1.0, 0.0, 0.0));");
				shader.FS("    float a2 = rand(ip + vec3(0.0, 1.0, 0.0));");
				shader.FS("    float a3 = rand(ip + vec3(1.0, 1.0, 0.0));");
				shader.FS("    float ares = mix(");
				shader.FS("        mix(a0, a1, u.x),");
				shader.FS("        mix(a2, a3, u.x), u.y);");

				shader.FS("    float b0 = rand(ip + vec3(0.0, 0.0, 1.0));");
				shader.FS("    float b1 = rand(ip + vec3(1.0, 0.0, 1.0));");
				shader.FS("    float b2 = rand(ip + vec3(0.0, 1.0, 1.0));");
				shader.FS("    float b3 = rand(ip + vec3(1.0, 1.0, 1.0));");
				shader.FS("    float bres = mix(");
				shader.FS("        mix(b0, b1, u.x),");
				shader.FS("        mix(b2, b3, u.x), u.y);");

				shader.FS("    return mix(ares, bres, u.z);");
				shader.FS("}");

				shader.FS("float grad1(float f, float k){");
				shader.FS("    return 1.0 - pow(4.0 * f * (1.0 - f), k);");
				shader.FS("}");
				shader.FS("float perlin(vec2 p){");
				// Three octaves at doubling frequency and halving weight; the weights sum to
				// 0.875, so the result stays below that.
				shader.FS("    return noise(p)*0.5+noise(p*2)*0.25+noise(p*4)*0.125;");
				shader.FS("}");
				shader.FS("float perlin(vec3 p){");
				shader.FS("    return noise(p)*0.5+noise(p*2)*0.25+noise(p*4)*0.125;");
				shader.FS("}");
				// Shifts p by noise sampled at s times p, with swapped coordinates for each axis,
				// scaled by w.
				shader.FS("vec2 turbulence(vec2 p, float s, float w){");
				shader.FS("    vec2 st = s * p;");
				shader.FS("    vec2 ht = vec2(");
				shader.FS("        noise(st.yx),");
				shader.FS("        noise(st.xy));");
				shader.FS("    return p+ht * w;");
				shader.FS("}");
				shader.FS("void main(){    ");
				shader.FS("         vec3 p=wpos.xyz;");
				// Adding time.x*2 shifts both noise coordinates together, so the pattern drifts
				// diagonally. The output is grey-blue, with blue at 1.2 times the value.
				shader.FS("         float v=perlin(time.x*2+turbulence(p.xz,1.7,5));");
				shader.FS("         float d=1-clamp(length(wpos-eye.xyz),0,30)/30;");
				shader.FS("");
				shader.FS("         FragColor = vec4(v-0.00,v,v*1.2,1);");
				shader.FS("}   ");
				waterShader=shader;
			}
			return waterShader;

		}

	}
}
