/*
 * Builds GLSL 330 vertex and fragment programs as HWShader objects, appending source one line at a
 * time through VS and FS. Each getter also declares its vertex attributes with requireLayout and
 * may give uniforms starting values with setVector or setMatrix. Every program is built on the
 * first call and stored in a static field, and later calls return that same object. Uniforms
 * without a starting value, such as mvp, are not set in this class. The textured programs share
 * one attribute order (position, vcolor, vtexcoord, vnormal), but both fog programs swap vnormal
 * and vcolor.
 */
using OpenTK;
using OpenTK.Input;
using OpenTK.Platform.Windows;
using System.Drawing.Printing;
using OTK3.basic;
using OTK3._main;

namespace OTK3.shader
{
    /// <summary>
    /// Has no instance state; only the static fields below carry anything between calls.
    /// </summary>
    internal class ExampleShaders
    {
        /// <summary>
        /// Each field starts null and is assigned once by its getter, and no code in this class
        /// clears it, so a program is built at most once per process.
        /// </summary>
        static HWShader volShader = null;
        static HWShader fogExpShader = null;
        static HWShader fogShader = null;
        static HWShader texShader = null;
        static HWShader knockoutShader = null;
        static HWShader projectionShader = null;
        static HWShader cubelightShader = null;
        static HWShader tintShader = null;
        static HWShader lineShader = null;
        public ExampleShaders() {
        }

        /// <summary>
        /// Makes a flat-colour program. Each vertex is transformed by mvp, and its vertex colour is
        /// written straight to the output with no texture lookup.
        /// </summary>
        public static HWShader getLineShader() {
            if (lineShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                // The declared sizes match the GLSL inputs: 3 floats for position at location 0
                // and 4 for vcolor at location 1.
                sh.requireLayout("position", 3);
                sh.requireLayout("vcolor", 4);

                sh.VS("# version 330 core  ");
                sh.VS("layout (location = 0) in vec3 position;    ");
                sh.VS("layout (location = 1) in vec4 vcolor;    ");

                sh.VS("uniform mat4 mvp;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");

                sh.VS("void main(){    ");
                sh.VS("    gl_Position = mvp * vec4(position, 1.0); ");
                sh.VS("    color = vcolor; ");
                sh.VS("}   ");
                
                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");

                sh.FS("uniform sampler2D texture0;    ");
                sh.FS("out vec4 FragColor; ");
                sh.FS("void main(){    ");
                sh.FS("    FragColor = color;");
                sh.FS("}   ");
                lineShader = sh;
            }
            return lineShader;
        }
        /// <summary>
        /// Keeps only fragments inside the unit sphere around the model-space origin and shades
        /// them by their distance from it.
        /// </summary>
        public static HWShader getVolShader() {
            if (volShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                sh.requireLayout("position", 3);
                sh.requireLayout("vcolor", 4);

                sh.VS("# version 330 core  ");
                sh.VS("layout (location = 0) in vec3 position;    ");
                sh.VS("layout (location = 1) in vec4 vcolor;    ");

                sh.VS("uniform mat4 mvp;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec3 fpos;    ");

                sh.VS("void main(){    ");
                sh.VS("    vec4 pos = mvp * vec4(position, 1.0); ");
                sh.VS("    gl_Position = pos; ");
                // fpos gets the position before mvp is applied, so the distance test below works
                // in model space and does not depend on camera or projection.
                sh.VS("    fpos = position; ");
                sh.VS("    color = vcolor; ");
                sh.VS("}   ");

                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");
                sh.FS("in vec3 fpos; ");
                
                sh.FS("uniform sampler2D texture0;    ");
                sh.FS("out vec4 FragColor; ");
                sh.FS("void main(){    ");

                sh.FS("    float d=length(fpos);");
                sh.FS("    if(d>1)discard;");
                // Colour is scaled by the distance, from black at the centre to the full vertex
                // colour at the rim. For example, at d = 0.5 the RGB (1, 0.8, 0.6) becomes (0.5,
                // 0.4, 0.3), and alpha is kept.
                sh.FS("    FragColor = color*vec4(d,d,d,1);");
                sh.FS("}   ");
                volShader = sh;
            }
            return volShader;
        }
        /// <summary>
        /// One builder serves two programs. A true knockout flag gives the alpha-tested variant,
        /// stored in knockoutShader; false gives the plain one, stored in texShader.
        /// </summary>
        public static HWShader getTexShader(bool knockout = false) {
            // The null test checks only the field for the requested variant, so building one
            // variant does not stop the other from being built later.
            if ((knockout && knockoutShader == null)||(!knockout && texShader==null)) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                // fade starts with zero weight, which leaves the textured colour unchanged until a
                // caller sets it.
                sh.setVector("fade", new Vector4(0, 0, 0, 0));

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

                sh.FS("uniform sampler2D diffuse;");
                sh.FS("uniform vec4 fade;");
                sh.FS("out vec4 FragColor; ");

                sh.FS("void main(){    ");

                sh.FS("    vec4 col = texture(diffuse, texcoord)*color;");
                if (knockout) {
                    // This line is added only for the knockout variant. It discards fragments
                    // whose texture-times-vertex alpha is under 0.5 instead of blending them.
                    sh.FS("    if(col.w<0.5)discard;");
                }

                // fade.w blends the RGB linearly toward fade.xyz and leaves alpha alone. With fade
                // = (1, 0, 0, 0.25), a grey of 0.4 becomes (0.55, 0.3, 0.3).
                sh.FS("    FragColor = vec4(col.xyz * (1-fade.w) + fade.xyz * fade.w, col.w);");
                sh.FS("}   ");
                if (!knockout) {
                    texShader = sh;
                } else {
                    knockoutShader = sh;
                }
            }

            // Returns the field for the requested flag, which the block above has filled if it was
            // still null.
            if (!knockout) return texShader;
            return knockoutShader;
        }
        /// <summary>
        /// Builds an alpha-tested textured program with vertex sinking, wind sway and scattering
        /// fog. It stores the result in knockoutShader, the same field getTexShader(true) uses, so
        /// whichever runs first decides which program both of them return.
        /// </summary>
        public static HWShader XXgetKnockoutShader() {
            if (knockoutShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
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
                sh.VS("uniform vec4 eye;    ");
                sh.VS("uniform vec4 rise;    ");
                sh.VS("uniform vec4 wind;    ");
                sh.VS("uniform vec4 time;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");
                sh.VS("out vec3 normal;    ");
                sh.VS("out vec3 pos;    ");
                sh.VS("out vec3 wpos;    ");

                sh.VS("void main(){    ");
                sh.VS("    wpos = position; ");
                // Vertices sink with distance from the eye. Past rise.x the drop grows by rise.z
                // per unit, and the distance counted is capped at 30. With rise.x = 10, rise.z =
                // 0.01 and a vertex 25 away, r = min(30, 15) * 0.01 = 0.15.
                sh.VS("    float d=length(wpos.xyz-eye.xyz);");
                sh.VS("    float r=min(30,max(0,d-rise.x))*rise.z;");
                sh.VS("    wpos.y-=r; ");
                // Sway acts only above height wind.w and grows with height. wind.x sets its size,
                // wind.y its speed against time.x, and wind.z its phase along x; z runs at 0.8 of
                // that speed so the two axes drift out of step.
                sh.VS("    wpos.x+=max(0,wpos.y-wind.w)*wind.x*sin(time.x*wind.y+wpos.x*wind.z); ");
                sh.VS("    wpos.z+=max(0,wpos.y-wind.w)*wind.x*sin(time.x*wind.y*0.8+wpos.x*wind.z); ");
                sh.VS("    vec4 p = mvp * vec4(wpos, 1.0); ");
                // pos keeps the clip-space position after mvp, and its z is what the fragment
                // shader passes to the fog as the distance.
                sh.VS("    pos = p.xyz; ");
                sh.VS("    color = vcolor; ");
                sh.VS("    texcoord = vtexcoord; ");
                sh.VS("    normal = vnormal; ");
                sh.VS("    gl_Position = p; ");
                sh.VS("}   ");

                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");
                sh.FS("in vec2 texcoord; ");
                sh.FS("in vec3 normal; ");
                sh.FS("in vec3 pos; ");
                sh.FS("in vec3 wpos; ");
                sh.FS("uniform vec4 eye; ");
                sh.FS("uniform vec4 fogColor;");
                sh.FS("uniform vec4 gndFogColor;");
                sh.FS("uniform vec4 skyColor;");
                sh.FS("uniform vec4 sunDir;");
                sh.FS("uniform sampler2D diffuse;");
                sh.FS("out vec4 FragColor; ");


                sh.FS("vec3 applyFogScattering(in vec3 rgb, in float distance, in vec3 rayDir, in vec3 sunDir, in float h){   ");
                sh.FS("    float b=fogColor.w;//0.1;");
                // With density fogColor.w = 0.1 at distance 10, fogAmount = 1 - e^-1, about 0.63.
                sh.FS("    float fogAmount = 1.0-exp(-distance * b);");
                sh.FS("    float sunAmount = max( dot( rayDir, sunDir ), 0.0 );");
                sh.FS("    float skyAmount = 1-max( rayDir.y, 0.0 );");
                sh.FS("    vec3 sunColor = fogColor.xyz+vec3(0.1,0.1,0.1)*2;");
                // Ground fog falls off linearly with height h and reaches zero at gndFogColor.w.
                // It is clamped to at most 1 and then scaled by the distance fog. At h = 2 with
                // gndFogColor.w = 8 it is 0.75 before that scaling.
                sh.FS("    float gndFog=max(0,1-h/gndFogColor.w);");
                sh.FS("    float gndFogDist=skyColor.w;");
                sh.FS("    gndFog=min(1,gndFog);");
                sh.FS("    gndFog*=fogAmount;");
                sh.FS("    vec3 gndCol=gndFogColor.xyz;//fogColor.xyz/0.9;");
                sh.FS("    vec3 rgb2=mix(rgb,gndCol,gndFog);");
                // The fog colour moves from skyColor toward fogColor as the view ray points lower,
                // then toward a brightened fogColor near the sun direction. The power of 50 keeps
                // that highlight to a narrow cone.
                sh.FS("    vec3 fogC=mix(   mix(skyColor.xyz,fogColor.xyz,skyAmount), // sky");
                sh.FS("                     sunColor, // plus moonshine");
                sh.FS("                     pow(sunAmount,50.0) );");
                sh.FS("    ");
                // skyColor.w is used as an exponent on fogAmount, which lies in 0..1. Values above
                // 1 hold the final fog back, and values below 1 bring it in sooner.
                sh.FS("    vec3 fc=mix(rgb2, fogC, pow(fogAmount,gndFogDist) );");
                sh.FS("    return fc;");
                sh.FS("}   ");

                sh.FS("void main(){    ");
                sh.FS("    vec4 col = texture(diffuse, texcoord)*color;");
                sh.FS("    if(col.w<0.5)discard;");
                sh.FS("    else {");
                sh.FS("         vec3 camDir = normalize(wpos-eye.xyz);");
                // Alpha is set to 1 here, because fragments under 0.5 were already discarded.
                sh.FS("         col = vec4(applyFogScattering(col.xyz,pos.z,camDir,normalize(sunDir.xyz),wpos.y),1);");
                // After fogging, brightness is 0.3 times the channel sum, raised to 0.4. c1 shifts
                // it colder (red minus 0.2, blue plus 0.2), and the result is boosted by 1.5. A
                // grey of 0.5 gives val of about 0.73.
                sh.FS("         float val=pow(dot(col.xyz,vec3(0.3,0.3,0.3)),0.4);");
                sh.FS("         vec4 c1 = vec4(val-0.2,val,val+0.2,1);");
                sh.FS("         FragColor = col*c1*1.5;");
                sh.FS("    }");
                sh.FS("}   ");
                knockoutShader = sh;
            }
            return knockoutShader;
        }
        /// <summary>
        /// Projects a texture onto geometry from a second viewpoint. cam maps each vertex, and the
        /// fragment divides by that mapped depth to get its texture coordinates.
        /// </summary>
        public static HWShader getProjectionShader() {
            if (projectionShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                // cam starts as the matrix of a new System3D, so the uniform has a value before
                // any caller sets one.
                sh.setMatrix("cam", new System3D().mat);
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
                sh.VS("uniform mat4 cam;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");
                sh.VS("out vec3 normal;    ");
                sh.VS("out vec4 pos;    ");

                sh.VS("void main(){    ");
                sh.VS("    vec4 p = mvp * vec4(position, 1.0); ");
                sh.VS("    gl_Position = p; ");
                // pos is built with cam, not mvp, so the texture follows the projecting viewpoint
                // rather than the screen.
                sh.VS("    pos = cam * vec4(position, 1.0); ");
                sh.VS("}   ");

                sh.FS("#version 330 core   ");
                sh.FS("in vec4 pos; ");
                sh.FS("uniform sampler2D diffuse;");
                sh.FS("uniform vec4 arInfo;    ");
                sh.FS("out vec4 FragColor; ");
                sh.FS("void main(){    ");
                // The divide by 1.1 times cam-space z gives a perspective lookup. A point with z =
                // 2 and x = 0.44 samples at x = 0.44 / 2.2 = 0.2 before the aspect correction.
                sh.FS("    float f=pos.z*1.1;");
                sh.FS("    vec4 p=pos/f;");
                // arInfo.y / arInfo.x rescales x for the aspect ratio; with arInfo = (1600, 900),
                // x is multiplied by 0.5625.
                sh.FS("    p.x=p.x*arInfo.y/arInfo.x;");
                sh.FS("");
                sh.FS("");
                sh.FS("    vec4 col = texture(diffuse, p.xy);");
                // Projected texels with alpha under 0.5 are dropped, so only the opaque parts of
                // the image appear on the geometry.
                sh.FS("    if(col.w<0.5)discard;");
                sh.FS("    FragColor = col;");
                sh.FS("}   ");
                projectionShader = sh;
            }
            return projectionShader;
        }
        /// <summary>
        /// Lights a surface by the direction of its normal, using six colours, one for each face of
        /// a cube, plus one directional light. The normal is first rotated into place by mdl.
        /// </summary>
        public static HWShader getCubelightShader() {
            if (cubelightShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                sh.requireLayout("position", 3);
                sh.requireLayout("vcolor", 4);
                sh.requireLayout("vtexcoord", 2);
                // vnormal is declared with 3 floats here, matching its vec3 input.
                sh.requireLayout("vnormal", 3);

                sh.VS("# version 330 core  ");
                sh.VS("layout (location = 0) in vec3 position;    ");
                sh.VS("layout (location = 1) in vec4 vcolor;    ");
                sh.VS("layout (location = 2) in vec2 vtexcoord;    ");
                sh.VS("layout (location = 3) in vec3 vnormal;    ");

                sh.VS("uniform mat4 mvp;    ");
                sh.VS("uniform mat4 mdl;    ");
                sh.VS("uniform mat4 mdl2;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");
                sh.VS("out vec3 normal;    ");

                sh.VS("void main(){    ");
                sh.VS("    gl_Position = mvp * vec4(position, 1.0); ");
                sh.VS("    color = vcolor; ");
                sh.VS("    texcoord = vtexcoord; ");
                // A w of 0 applies mdl to the normal without translation, and the fragment shader
                // normalizes it again after interpolation.
                sh.VS("    normal = (mdl * vec4(vnormal,0)).xyz; ");
                sh.VS("}   ");
                // Starting face colours are set so every uniform has a value before a caller
                // changes it. lt and bt are halved, and bt is negative, which darkens surfaces
                // facing down.
                sh.setVector("lt", new Vector4(1,0.3f,-1,1)*0.5f);
                sh.setVector("rt", new Vector4(0.3f,0.3f,0.3f, 1));
                sh.setVector("tp", new Vector4(1.3f,1.4f,1.5f, 1));
                sh.setVector("bt", new Vector4(-0.5f,-0.5f,-0.5f,1)*0.5f);
                sh.setVector("fd", new Vector4(0.3f,0.3f,0.3f, 1));
                sh.setVector("bk", new Vector4(1f,1f, 2.0f, 1));
                // In main, values.x is the per-channel exponent and values.y a brightness scale.
                sh.setVector("values", new Vector4(0.85f, 1, 0, 0));
                // A zero main light direction and colour leave only the six-colour term until a
                // caller sets them.
                sh.setVector("mainLightDir", new Vector4(0,0,0,0));
                sh.setVector("mainLightCol", new Vector4(0,0,0,0));


                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");
                sh.FS("in vec2 texcoord; ");
                sh.FS("in vec3 normal; ");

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



                sh.FS("vec3 cubelight(in vec3 nrm){");
                // Each normal component is mapped from -1..1 to 0..1 and used to blend its pair of
                // colours. A normal of (1, 0, 0) gives all of rt, plus the midpoints of tp/bt and
                // fd/bk, and the total is halved.
                sh.FS("    vec3 f=nrm*0.5+0.5;");
                sh.FS("    vec3 lit = rt.xyz*f.x+lt.xyz*(1-f.x);");
                sh.FS("    lit += tp.xyz*f.y+bt.xyz*(1-f.y);");
                sh.FS("    lit += fd.xyz*f.z+bk.xyz*(1-f.z);");
                sh.FS("    return lit*0.5;");
                sh.FS("}");
                sh.FS("vec3 cubelight2(in vec3 nrm){");
                // This variant weights colours only by the positive and negative parts of the
                // normal, so an axis the normal is perpendicular to adds nothing.
                sh.FS("    vec3 f0=clamp(nrm,0,1);");
                
                sh.FS("    vec3 f1=clamp(-nrm,0,1);");
                sh.FS("    vec3 lit = rt.xyz*f0.x+lt.xyz*f1.x;");
                sh.FS("    lit += tp.xyz*f0.y+bt.xyz*f1.y;");
                sh.FS("    lit += fd.xyz*f0.z+bk.xyz*f1.z;");
                sh.FS("    return lit*0.5;");
                sh.FS("}");
               

                sh.FS("void main(){    ");
                sh.FS("    vec3 nrm = normalize(normal);");
                sh.FS("    vec4 texcol = texture(diffuse, texcoord)*color;");
                sh.FS("    if(texcol.w<0.5)discard;");
                sh.FS("    vec3 lit=cubelight(nrm);");
                // The main light is a Lambert term clamped to 0..1, so it adds light only where
                // the normal has a component along mainLightDir.
                sh.FS("    float f = clamp(dot(nrm, mainLightDir.xyz)*1+0,0,1);");
                sh.FS("    vec3 main=vec3(f*mainLightCol.xyz);");
                // Cube light plus main light is multiplied by the vertex colour and values.y, then
                // raised to values.x. texcol also already includes the vertex colour, so the
                // vertex colour weights the final result twice.
                sh.FS("    vec3 illu = vec3(pow((lit+main)*color.xyz*values.y,values.xxx));");
                sh.FS("    vec3 texlit=clamp(texcol.xyz*4-1.5,0,1)*2;");
                sh.FS("    FragColor = vec4(illu * texcol.xyz, 1);");
                sh.FS("}   ");
                cubelightShader = sh;
            }
            return cubelightShader;
        }
        /// <summary>
        /// Shifts the texture colour by the vertex colour instead of multiplying. Red and green add
        /// color.x or color.y, all three channels add color.z, and blue subtracts color.x.
        /// </summary>
        public static HWShader getTintShader() {
            if (tintShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                sh.requireLayout("position", 3);
                sh.requireLayout("vcolor", 4);
                sh.requireLayout("vtexcoord", 2);

                sh.VS("# version 330 core  ");
                sh.VS("layout (location = 0) in vec3 position;    ");
                sh.VS("layout (location = 1) in vec4 vcolor;    ");
                sh.VS("layout (location = 2) in vec2 vtexcoord;    ");

                sh.VS("uniform mat4 mvp;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");

                sh.VS("void main(){    ");
                sh.VS("    gl_Position = mvp * vec4(position, 1.0); ");
                sh.VS("    color = vcolor; ");
                sh.VS("    texcoord = vtexcoord; ");
                sh.VS("}   ");

                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");
                sh.FS("in vec2 texcoord; ");

                sh.FS("uniform sampler2D diffuse;");
                sh.FS("out vec4 FragColor; ");

                sh.FS("void main(){    ");

                sh.FS("    vec4 col = texture(diffuse, texcoord);");
                // With color = (0.2, 0, 0.1), a texel of (0.5, 0.5, 0.5) becomes (0.8, 0.6, 0.4).
                // Alpha comes from the texture alone.
                sh.FS("    col.x=col.x+color.x+color.z;");
                sh.FS("    col.y=col.y+color.y+color.z;");
                sh.FS("    col.z=col.z-color.x+color.z;");

                sh.FS("    FragColor = col;");
                sh.FS("}   ");
                tintShader = sh;
            }
            return tintShader;
        }
        /// <summary>
        /// Makes a vertex-lit fog program. Lighting from lightDir is computed per vertex, and each
        /// fragment blends the interpolated colour toward fogColor by clip-space depth.
        /// </summary>
        public static HWShader getFogShader() {
            if (fogShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                // The GLSL below puts vnormal at location 1 and vcolor at location 2, the reverse
                // of the textured programs above.
                sh.requireLayout("position", 3);
                sh.requireLayout("vnormal", 3);
                sh.requireLayout("vcolor", 4);
                sh.requireLayout("vtexcoord", 2);

                sh.VS("# version 330 core  ");
                sh.VS("layout (location = 0) in vec3 position;    ");
                sh.VS("layout (location = 1) in vec3 vnormal;    ");
                sh.VS("layout (location = 2) in vec4 vcolor;    ");
                sh.VS("layout (location = 3) in vec2 vtexcoord;    ");

                sh.VS("uniform mat4 mvp;    ");
                sh.VS("uniform vec4 lightDir;    ");
                sh.VS("uniform vec4 lightCol;    ");
                sh.VS("uniform vec4 x0;    ");
                sh.VS("uniform vec3 x1;    ");
                sh.VS("uniform vec3 y0;    ");
                sh.VS("uniform vec3 y1;    ");
                sh.VS("uniform vec3 z0;    ");
                sh.VS("uniform vec3 z1;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");
                sh.VS("out vec3 pos;    ");

                sh.VS("void main(){    ");
                sh.VS("    vec4 p = mvp * vec4(position, 1.0); ");
                sh.VS("    gl_Position = p; ");
                sh.VS("    pos = p.xyz; ");
                // Surfaces facing away still get 0.5 and surfaces facing the light get 1. With
                // unit vectors 60 degrees apart, the dot product is 0.5 and illu is 0.75.
                sh.VS("    float illu = max(0,dot(vnormal,lightDir.xyz))*0.5+0.5; ");
                // Multiplying the whole vec4 scales alpha by illu as well as RGB.
                sh.VS("    color = vcolor*illu;////vec4(applyFog(vcolor.xyz,pos.z),vcolor.w); ");
                sh.VS("    texcoord = vtexcoord; ");
                sh.VS("}   ");

                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");
                sh.FS("in vec2 texcoord; ");
                sh.FS("in vec3 pos; ");

                sh.FS("uniform sampler2D diffuse;");
                sh.FS("uniform sampler2D normal;");
                sh.FS("uniform vec4 fogColor;");
                sh.FS("out vec4 FragColor; ");
                sh.FS("vec3 applyFog(in vec3 rgb, in float distance){   ");
                sh.FS("    float b=fogColor.w;//0.1;");
                // fogColor.w acts as the fog density, so the fog colour's own alpha never reaches
                // the output.
                sh.FS("    float fogAmount = 1.0-exp(-distance * b);");
                sh.FS("    return mix(rgb, fogColor.xyz, fogAmount);");
                sh.FS("}   ");

                sh.FS("void main(){    ");

                sh.FS("    vec4 col = color;//texture(diffuse, texcoord)*color;");
                sh.FS("    vec4 col2 = color;//texture(normal, texcoord)*color;");
                // col and col2 both hold the interpolated colour, so the output alpha is vcolor.w
                // times illu, with no fog applied to it.
                sh.FS("    FragColor = vec4(applyFog(col2.xyz,pos.z),col.w);");
                sh.FS("}   ");
                fogShader = sh;
            }
            return fogShader;
        }

        /// <summary>
        /// Makes a textured program lit by point lights, with fog built into the source. Each
        /// fragment adds up per-light falloff, tints the sum warm, and adds it to a fogged, dim
        /// copy of the texture.
        /// </summary>
        public static HWShader getFogExpShader() {
            if (fogExpShader == null) {
                HWShader sh = new HWShader();
                sh = new HWShader();
                sh.requireLayout("position", 3);
                sh.requireLayout("vnormal", 3);
                sh.requireLayout("vcolor", 4);
                sh.requireLayout("vtexcoord", 2);

                sh.VS("# version 330 core  ");
                sh.VS("layout (location = 0) in vec3 position;    ");
                sh.VS("layout (location = 1) in vec3 vnormal;    ");
                sh.VS("layout (location = 2) in vec4 vcolor;    ");
                sh.VS("layout (location = 3) in vec2 vtexcoord;    ");

                sh.VS("uniform mat4 mvp;    ");
                sh.VS("uniform vec4 x0;    ");
                sh.VS("uniform vec3 x1;    ");
                sh.VS("uniform vec3 y0;    ");
                sh.VS("uniform vec3 y1;    ");
                sh.VS("uniform vec3 z0;    ");
                sh.VS("uniform vec3 z1;    ");
                sh.VS("out vec4 color;    ");
                sh.VS("out vec2 texcoord;    ");
                sh.VS("out vec3 pos;    ");
                sh.VS("out float depth;    ");
                sh.VS("out vec3 nrm;    ");

                sh.VS("void main(){    ");
                sh.VS("    vec4 p = mvp * vec4(position, 1.0); ");
                sh.VS("    gl_Position = p; ");
                // pos carries the model-space position, so the lightPos entries are compared in
                // the same space as the vertex data.
                sh.VS("    pos = position;//p.xyz; ");
                sh.VS("    color = vcolor;//vec4(1,1,1,1);////vec4(applyFog(vcolor.xyz,pos.z),vcolor.w); ");
                sh.VS("    texcoord = vtexcoord; ");
                sh.VS("    nrm = vnormal; ");
                // depth keeps the clip-space z that the fog uses as its distance.
                sh.VS("    depth = p.z; ");
                sh.VS("}   ");

                sh.FS("#version 330 core   ");
                sh.FS("in vec4 color; ");
                sh.FS("in vec2 texcoord; ");
                sh.FS("in vec3 pos; ");
                sh.FS("in vec3 nrm; ");
                sh.FS("in float depth; ");

                sh.FS("uniform sampler2D diffuse;");
                sh.FS("uniform sampler2D normal;");
                // numLights chooses how many of the 30 lightPos entries the loop reads, so it
                // belongs in the range 0..30.
                sh.FS("uniform vec3[30] lightPos;    ");
                sh.FS("uniform int numLights;    ");
                sh.FS("uniform vec4 lightCol;    ");

                sh.FS("out vec4 FragColor; ");
                sh.FS("vec3 applyFog(in vec3 rgb, in float distance){   ");
                sh.FS("    float b=0.25;");
                sh.FS("    float fogAmount = 1.0-exp(-distance * b);");
                // Density 0.25 and the fog colour are fixed in the source rather than taken from
                // uniforms; at depth 4, fogAmount = 1 - e^-1, about 0.63.
                sh.FS("    vec3 fogColor=vec3(0.07,0.1,0.13)*2.8;");
                sh.FS("    return mix(rgb, fogColor, fogAmount);");
                sh.FS("}   ");
                sh.FS("float applyLight(in vec3 lpos, in vec3 pos){   ");
                sh.FS("    vec3 dir=lpos-pos;");
                sh.FS("    float dist=length(dir);");
                // Each light fades linearly to zero at distance 2 and is weighted by how much nrm
                // faces it. A light at distance 1 straight along the normal gives 0.5.
                sh.FS("    return (1-min(1,dist*0.5))*(max(0,dot(nrm,dir/dist)));");
                sh.FS("}   ");

                sh.FS("void main(){    ");

                sh.FS("    vec4 col = texture(diffuse, texcoord);");
                sh.FS("    float illu=0;");

                sh.FS("    for(int i=0; i<numLights; i++){");
                sh.FS("     illu += applyLight(lightPos[i], pos);");
                sh.FS("    }");
                sh.FS("    float fogAmbient=0.05;");
                // The light sum is tinted in the ratio 2:1:0.5 and doubled, so illu = 0.5 gives
                // (2, 1, 0.5) before it multiplies the texture.
                sh.FS("    vec4 lcol=vec4(illu*2, illu*1, illu*0.5, 1)*2;");
                // Only the 5 percent ambient copy passes through the fog. The lit term is added
                // afterwards, so the point lights are not dimmed by distance.
                sh.FS("    vec4 fog=vec4(applyFog(col.xyz*fogAmbient,depth),1);");
                sh.FS("    //col *= (lcol*(1-fogAmbient)+fogAmbient);");
                sh.FS("    //fog *= (1-fogAmbient);");
                sh.FS("    FragColor = (fog+lcol*col);//vec4(applyFog(col.xyz,depth),1);");
                sh.FS("}   ");
                fogExpShader = sh;
            }
            return fogExpShader;
        }
    }
}
