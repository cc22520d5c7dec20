/*
 * Renders a 700 by 700 textured quad whose fragment shader builds an organic tinted pattern from
 * layered value noise. The constructor builds and attaches the shader before the quad geometry is
 * created. mainloop computes the ti vector from sine and cosine of the current time, and render
 * uploads it as a uniform and draws the layer. The pattern itself is a function of the texture
 * coordinates only.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.move;
using System;

namespace OTK3._apps
{
    class App22_Perlin : App
    {
        View3D view = new View3D(-1);
        Vector4 ti;
        HWLayer gfx = new HWLayer(FillMode.Faces, BlendFunc.Normal);
        public App22_Perlin()
        {
            genShader();
            gfx.drawTexQuad(700, 700);
        }

        public override void mainloop(Rect viewport, InputData input)
        {
            // Holds the time as a point on the unit circle, so its components stay in -1..1
            // however long the app runs.
            ti = new Vector4((float)Math.Sin(input.time), (float)Math.Cos(input.time), 0, 0);
        }

        public override void render(HWRenderer renderer)
        {
            view.resize(viewport);
            renderer.setViewport(view);
            renderer.clearScreen(0.5f);
            // The uniform is set just before drawing, so the value from the latest mainloop is the
            // one used.
            gfx.shader.setVector("ti", ti);
            renderer.drawLayer(gfx);
        }

        /// <summary>
        /// Assembles the shader source one line at a time. The vertex stage passes colour, texture
        /// coordinate and normal through and projects the position with mvp. The fragment stage
        /// writes an opaque colour computed from texcoord.
        /// </summary>
        public void genShader() {
            HWShader sh = new HWShader();
            gfx.shader = sh;

            sh.requireLayout("position", 3);
            sh.requireLayout("vcolor", 4);
            sh.requireLayout("vtexcoord", 2);
            sh.requireLayout("vnormal", 2);

            sh.VS("# version 330 core  ");
            sh.VS("layout (location = 0) in vec3 position;    ");
            sh.VS("layout (location = 1) in vec4 vcolor;    ");
            sh.VS("layout (location = 2) in vec2 vtexcoord;    ");
            sh.VS("layout (location = 3) in vec3 vnormal;    ");
            sh.VS("uniform mat4 mvp;    ");
            sh.VS("out vec4 color;    ");
            sh.VS("out vec2 texcoord;    ");
            sh.VS("out vec3 normal;    ");
            sh.VS("void main(){    ");
            sh.VS("    gl_Position = mvp * vec4(position, 1.0); ");
            sh.VS("    color = vcolor; ");
            sh.VS("    texcoord = vtexcoord; ");
            sh.VS("    normal = vnormal; ");
            sh.VS("}   ");
            sh.FS("#version 330 core   ");
            sh.FS("in vec4 color; ");
            sh.FS("in vec2 texcoord; ");
            sh.FS("in vec3 normal; ");
            sh.FS("uniform vec4 ti; ");
            sh.FS("uniform sampler2D diffuse;");
            sh.FS("out vec4 FragColor; ");

            // Hash producing a pseudo-random value in 0..1 from the fractional part of a scaled
            // sine of the input.
            sh.FS("float rand(vec2 n) {");
            sh.FS("    return fract(sin(dot(n, vec2(12.9898, 4.1414))) * 43758.5453);");
            sh.FS("}");

            // Value noise: random values at the four corners of the integer cell around p are
            // blended bilinearly, with the raw fractional part as the weights.
            sh.FS("float noise(vec2 p){");
            sh.FS("    vec2 ip = floor(p);");
            sh.FS("    vec2 u = fract(p);");
            sh.FS("");
            sh.FS("    float res = mix(");
            sh.FS("        mix(rand(ip), rand(ip + vec2(1.0, 0.0)), u.x),");
            sh.FS("        mix(rand(ip + vec2(0.0, 1.0)), rand(ip + vec2(1.0, 1.0)), u.x), u.y);");
            sh.FS("    return res;");
            sh.FS("}");

            // Sums eight octaves whose frequency doubles and whose amplitude is f^-1.2, so octave
            // 1 weighs about 0.435 of octave 0. The weights add up to about 1.77, hence the clamp
            // to 0..1.
            sh.FS("float perlin(vec2 p){");
            sh.FS("int numOctaves=8;");
            sh.FS("float H=1.2;");
            sh.FS("float t = 0.0;");
            sh.FS("for (int i = 0; i < numOctaves; i++)");
            sh.FS("{");
            sh.FS("    float f = pow(2.0, float(i));");
            sh.FS("    float a = pow(f, -H);");
            sh.FS("    t += a * noise(f * p);");
            sh.FS("}");
            sh.FS("return clamp(t,0,1); ");
            sh.FS("}");

            // Multiplies three noise samples at different scales, each scaled by d, then returns 1
            // minus the product to the fourth power. Most of the field stays near 1, with dark
            // spots only where all three samples are high; with d = 1.3 the product can reach
            // about 2.2, and such spots clamp to 0.
            sh.FS("float dotNoise(vec2 p, float d){");
            sh.FS("    float res=noise(p*50+100)*d;");
            sh.FS("    res*=noise(p*70+10)*d;");
            sh.FS("    res*=noise(p*90+50)*d;");
            sh.FS("    res=1-res*res*res*res;");
            sh.FS("    return clamp(res,0,1);");
            sh.FS("}");

            // Domain warp: shifts x and y by independent fractal noise values taken at offset
            // positions, scaled by s in frequency and w in strength.
            sh.FS("vec2 turbulence(vec2 p, float s, float w){");
            sh.FS("     return vec2(p.x+perlin(p*s+12345)*w,p.y+perlin(p*s+67890)*w); ");
            sh.FS("}");

            // 4f(1-f) peaks at 1 when f is 0.5, and the power k narrows that peak, so the result
            // dips to 0 only near f = 0.5; with f = 0.4 and k = 10 it is about 0.34.
            sh.FS("float grad1(float f, float k){");
            sh.FS("     return 1-pow( 4.0*f*(1.0-f), k ); ");
            sh.FS("}");

            // Shifts red up and blue down by t and scales green by 1+g; with h = 0.5, t = -0.2 and
            // g = 0.4 the colour is (0.3, 0.7, 0.7).
            sh.FS("vec3 colmap(float h, float t, float g){");
            sh.FS("     return vec3(h+t,h*(1+g),h-t); ");
            sh.FS("}");

            // Starts at 0.7 and multiplies in five noise-based factors, each remapped into a band
            // below 1 such as 0.5..1. The result therefore stays between about 0.018 and 0.7.
            sh.FS("float organicShice(vec2 p){");
            sh.FS("    float hue=0.7;");
            sh.FS("");

            sh.FS("    hue*=dotNoise(turbulence(p,20,0.2)*0.3+300, 1.3)*0.5+0.5;");
            sh.FS("    hue*=perlin(turbulence(p, 10, 0.5)*20)*0.3+0.7;");
            sh.FS("    hue*=grad1(dotNoise(p*0.5, 1.3), 10)*0.6+0.4;");
            sh.FS("    hue*=dotNoise(p, 1.2)*0.7+0.3;");
            sh.FS("    hue*=(perlin(p*15))*0.4+0.6;");
            sh.FS("    return hue;");
            sh.FS("}");

            sh.FS("void main(){    ");
            sh.FS("    FragColor = vec4(colmap(organicShice(texcoord),-0.2,0.4),1);");
            sh.FS("}   ");
        }
    }
}
