/*
 * Builds one shader program for lit, fogged, alpha-cutout geometry and caches it for reuse. The
 * vertex stage passes colour, texture coordinates, model-space position, a model-rotated normal
 * and clip-space depth to the fragment stage. The fragment stage lights each pixel from six
 * per-axis ambient colours plus one optional directional light, and applies gamma and exposure. It
 * then layers ground, distance and darkness fog. Every uniform gets a default with setVector, and
 * CubeLight.writeToShader overwrites the lighting ones under the same names.
 */
using OpenTK;

namespace OTK3.shader
{
    class BasicShader
    {
        /// <summary>
        /// Null until the first getAtmoShader call; after that it holds the finished shader.
        /// </summary>
        static OTK3._main.HWShader atmoShader;
                /// <summary>
                /// Returns the cached instance when one exists, so the source lines and default
                /// uniforms are added only on the first call.
                /// </summary>
                public static OTK3._main.HWShader getAtmoShader()
        {
            if(atmoShader!=null) return atmoShader;
            OTK3._main.HWShader hw = new OTK3._main.HWShader();
            OTK3._main.HWShader shader = new OTK3._main.HWShader();

            // These names and component counts (3, 4, 2, 3) match the vertex inputs at layout
            // locations 0 to 3 declared below, in the same order.
            shader.requireLayout("position", 3);
            shader.requireLayout("vcolor", 4);
            shader.requireLayout("vtexcoord", 2);
            shader.requireLayout("vnormal", 3);

            shader.VS("# version 330 core  ");
            shader.VS("layout (location = 0) in vec3 position;    ");
            shader.VS("layout (location = 1) in vec4 vcolor;    ");
            shader.VS("layout (location = 2) in vec2 vtexcoord;    ");
            shader.VS("layout (location = 3) in vec3 vnormal;    ");
            shader.VS("uniform mat4 mvp;    ");
            shader.VS("uniform mat4 mdl;    ");
            shader.VS("uniform mat4 mdl2;    ");
            shader.VS("out vec4 color;    ");
            shader.VS("out vec2 texcoord;    ");
            shader.VS("out vec3 normal;    ");
            shader.VS("out vec3 pos;    ");
            shader.VS("out float depth;    ");
            shader.VS("void main(){    ");
            // pos keeps the untransformed model-space position, so the height cue and ground fog
            // use model y. The normal is multiplied with w = 0, so mdl's translation does not move
            // it. depth is clip-space z before the perspective divide and serves as the fog
            // distance.
            shader.VS("    vec4 p = mvp * vec4(position, 1.0); ");
            shader.VS("    gl_Position = p; ");
            shader.VS("    pos = position;//p.xyz; ");
            shader.VS("    color = vcolor; ");
            shader.VS("    texcoord = vtexcoord; ");
            shader.VS("    normal = (mdl * vec4(vnormal,0)).xyz; ");
            shader.VS("    depth = p.z; ");
            shader.VS("}   ");

            // Default per-axis light colours, matching CubeLight.presetMorning except that bk.x is
            // 1.0 here. values carries gamma in x and exposure in y. With the main light zeroed,
            // the directional term stays zero until it is overwritten.
            shader.setVector("lt", new Vector4(1, 0.3f, -1.0f, 1.0f)*0.5f);
            shader.setVector("rt", new Vector4(0.3f, 0.3f, 0.3f, 1.00f));
            shader.setVector("tp", new Vector4(1.3f, 1.4f, 1.5f, 1f));
            shader.setVector("bt", new Vector4(-0.5f,-0.5f,-0.5f,1.0f)*0.5f);
            shader.setVector("fd", new Vector4(0.3f, 0.3f, 0.3f, 1.0f));
            shader.setVector("bk", new Vector4(1.0f, 1.0f, 2.0f, 1.0f));
            shader.setVector("values", new Vector4(0.85f, 1, 0, 0.0f));
            shader.setVector("mainLightDir", new Vector4(0.0f, 0.0f, 0, 0.0f));
            shader.setVector("mainLightCol", new Vector4(0.0f, 0.0f, 0, 0.0f));

            shader.FS("#version 330 core   ");
            shader.FS("in vec4 color; ");
            shader.FS("in vec2 texcoord; ");
            shader.FS("in vec3 normal; ");
            shader.FS("in vec3 pos; ");
            shader.FS("in float depth; ");
            //大气散射
            shader.FS("uniform vec4 colGndFog;    ");
            shader.FS("uniform vec4 colDistFog;    ");
            shader.FS("uniform vec4 colDarkness;    ");
            // Each fog colour stores its density in w. Ground fog density 0 makes 1-exp(0) = 0, so
            // ground fog has no effect by default. Distance fog uses density 0.02 and darkness fog
            // 0.0002.
            Vector3 distFog = new Vector3(0.5f, 0.6f, 0.7f);
            Vector4 gndFog = new Vector4(new Vector3(0.7f, 0.65f, 0.5f), 0);
            Vector4 df = new Vector4(distFog * 0.95f, 0.02f);
            Vector4 dd = new Vector4(distFog * 1.0f, 0.0002f);
            shader.setVector("colGndFog", gndFog);
            shader.setVector("colDistFog", df);
            shader.setVector("colDarkness", dd);

            // baseColor multiplies the final colour. testvals.x blends fogged against unfogged
            // colour, y scales the height cue, and z scales the height fed to ground fog.
            shader.setVector("baseColor", new Vector4(1,1,1,1));
            shader.setVector("testvals", new Vector4(1, 1, 1.5f, 0));
            shader.FS("uniform vec4 lt; ");
            shader.FS("uniform vec4 rt; ");
            shader.FS("uniform vec4 tp; ");
            shader.FS("uniform vec4 bt; ");
            shader.FS("uniform vec4 fd; ");
            shader.FS("uniform vec4 bk; ");
            shader.FS("uniform vec4 values; ");
            shader.FS("uniform vec4 testvals; ");
            shader.FS("uniform vec4 mainLightDir; ");
            shader.FS("uniform vec4 mainLightCol; ");//w:unused
            shader.FS("uniform vec4 baseColor; ");
            shader.FS("uniform sampler2D diffuse;");
            shader.FS("out vec4 FragColor; ");
            // Maps each normal component from [-1,1] to [0,1] and blends the opposite faces
            // linearly. For normal (1,0,0), f = (1,0.5,0.5): all of rt, half of tp and bt, half of
            // fd and bk, and the sum is halved.
            shader.FS("vec3 cubelight(in vec3 nrm){");
            shader.FS("    vec3 f=nrm*0.5+0.5;");
            shader.FS("    vec3 lit = rt.xyz*f.x+lt.xyz*(1-f.x);");
            shader.FS("    lit += tp.xyz*f.y+bt.xyz*(1-f.y);");
            shader.FS("    lit += fd.xyz*f.z+bk.xyz*(1-f.z);");
            shader.FS("    return lit*0.5;");
            shader.FS("}");
            shader.FS("vec3 cubelight2(in vec3 nrm){");
            shader.FS("    vec3 f0=clamp(nrm,0,1);");
            shader.FS("    vec3 f1=clamp(-nrm,0,1);");
            shader.FS("    vec3 lit = rt.xyz*f0.x+lt.xyz*f1.x;");
            shader.FS("    lit += tp.xyz*f0.y+bt.xyz*f1.y;");
            shader.FS("    lit += fd.xyz*f0.z+bk.xyz*f1.z;");
            shader.FS("    return lit*0.5;");
            shader.FS("}");
            // Exponential fog shaped by a power. With depth 50, density 0.02 and pwr 1, the fog
            // amount is 1-e^-1 ≈ 0.63.
            shader.FS("vec3 applyFog(in vec3 rgb, in float distance, in float density, in float pwr, in vec3 fogColor){   ");
            shader.FS("    float fogAmount = 1.0-exp(-distance * density);");
            shader.FS("    fogAmount = pow(fogAmount,pwr);");
            shader.FS("    return mix(rgb, fogColor, fogAmount);");
            shader.FS("}   ");
            // With gf fixed at 1, the height factor is 1 at h ≤ 0, falls linearly to 0 at h = 1,
            // and is scaled by the distance-based fog amount.
            shader.FS("vec3 applyGndFog(in vec3 rgb, in float distance, in float density, in vec3 fogColor, in float h){   ");
            shader.FS("    float fogAmount = 1.0-exp(-distance * density);");
            shader.FS("    float gf=1;//h<0?gndFogColor.w*0.1:gndFogColor.w;");
            shader.FS("    float gndFog=max(0,1-h/gf);");
            shader.FS("    float gndFogDist=1;");
            shader.FS("    gndFog=min(1,gndFog)*fogAmount;");
            shader.FS("    return mix(rgb,fogColor,gndFog);");
            shader.FS("}   ");
            shader.FS("void main(){    ");
            shader.FS("    vec3 nrm = normalize(normal);");
            // Squaring the vertex colour darkens it non-linearly. Texels whose combined alpha is
            // below 0.5 are dropped as cutouts.
            shader.FS("    vec4 texcol = texture(diffuse, texcoord)*color*color;");
            shader.FS("    if(texcol.w<0.5)discard;");
            shader.FS("    vec3 lit=cubelight(nrm);");
            // Clamped N·L times mainLightCol; the term is zero whenever either vector is zero.
            shader.FS("    float f = clamp(dot(nrm, mainLightDir.xyz)*1+0,0,1);");
            shader.FS("    vec3 main=vec3(f*mainLightCol.xyz);");
            // Ambient plus directional light is multiplied by exposure (values.y), then raised to
            // gamma (values.x) per channel.
            shader.FS("    vec3 illu = vec3(pow((lit+main)*values.y,values.xxx));");
            shader.FS("    vec3 texlit=clamp(texcol.xyz*4-1.5,0,1)*2;");
            // Height cue maps pos.y*0.1 through a fourth root into [0.3,1]. For y = 10 it is 1;
            // for y = 0.1 it is 0.01^0.25 ≈ 0.32, giving about 0.52. testvals.y = 0 removes the
            // cue.
            shader.FS("    float cue=max(0,min(1,pow(pos.y*0.1,0.25)))*0.7+0.3;");
            shader.FS("    cue=cue*testvals.y+(1-testvals.y);");
            shader.FS("    vec3 col= texcol.xyz*cue;");
            shader.FS("    float emit=pow(max(0,dot(col,vec3(0.0,0.3,0.7))-0.4),2);");
            shader.FS("    vec3 fog = col.xyz*illu;");
            // Fog is applied in order: ground fog, then distance fog, then a half-and-half mix
            // with darkness fog using power 3.
            shader.FS("    fog = applyGndFog(fog,depth,colGndFog.w, colGndFog.xyz, pos.y*testvals.z);");
            shader.FS("    fog = applyFog(fog * 1,depth,colDistFog.w, 1, colDistFog.xyz);");
            shader.FS("    fog = fog*0.5+0.5*applyFog(fog * 1,depth,colDarkness.w, 3.0, colDarkness.xyz);");
            // Cubing (baseColor*illu*0.5) per channel keeps this glow small except where light is
            // strong. It contributes 30% of the output.
            shader.FS("    vec3 emit2=baseColor.xyz*illu*0.5;");
            shader.FS("    emit2=emit2*emit2*emit2;");
            shader.FS("    fog=fog*testvals.x+(col.xyz*illu)*(1-testvals.x);");
            // Output alpha is baseColor.w, because the constructed alpha is 1.
            shader.FS("    FragColor = vec4(fog*0.7+emit2*0.3, 1)*baseColor;");
            shader.FS("}   ");
            // Stored before returning so later calls skip the build.
            atmoShader = shader;
            return shader;
        }
    }
}
