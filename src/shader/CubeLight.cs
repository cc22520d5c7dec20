/*
 * Holds a six-direction ambient light (one colour per axis face), gamma, exposure and an optional
 * directional main light. Values come from named presets, or are built up with addAmbient and
 * addLight. getLight evaluates the same per-axis blend as the shader's cubelight function on the
 * CPU, with exposure applied. writeToShader and writeToLayer push the state under the uniform
 * names that BasicShader declares.
 */
using System;
using OpenTK;
using System.Collections.Generic;

namespace OTK3.shader
{
    class CubeLight
    {
        /// <summary>
        /// Face colours are named by axis side. Shaders read only xyz; w is accumulated but unused
        /// there.
        /// </summary>
        public Vector4 lt; //-X
        public Vector4 rt; //+X
        public Vector4 tp; //+Y
        public Vector4 bt; //-Y
        public Vector4 fd; //+Z
        public Vector4 bk; //-Z
        /// <summary>
        /// Sent as values.x and values.y respectively; getLight applies exposure but not gamma.
        /// </summary>
        public float gamma = 0.85f;
        public float exposure = 0.4f;

        /// <summary>
        /// Directional light; a zero colour or direction disables the shader's N·L term.
        /// </summary>
        public Vector4 mainLightDir = new Vector4(0, 0, 0, 1);
        public Vector4 mainLightCol = new Vector4(0, 0, 0, 1);
        public CubeLight()
        {
            // presets is created per instance by its field initializer, so it is empty here and
            // always gets filled. The guard also stops duplicate-key exceptions from Add. The
            // entries are bound to this instance, so invoking one changes this object.
            if (presets.Count == 0)
            {
                presets.Add("white", new preset(presetWhite));
                presets.Add("NDotL", new preset(presetNDot));
                presets.Add("morning", new preset(presetMorning));
                presets.Add("sunnyDay", new preset(presetSunnyDay));
                presets.Add("evening", new preset(presetEvening));
                presets.Add("mistyDay", new preset(presetMistyDay));
                presets.Add("woods", new preset(presetWoods));
                presets.Add("caribic", new preset(presetCaribic));
                presets.Add("desert", new preset(presetDesert));
                presets.Add("galaxy", new preset(presetGalaxy));
                presets.Add("star", new preset(presetStar));
            }
        }

        /// <summary>
        /// Signature of the parameterless preset methods stored in presets.
        /// </summary>
        public delegate void preset();

        public Dictionary<string, preset> presets = new Dictionary<string, preset>();

        public void presetWhite()
        {
            // With all faces at 1, each axis blend in getLight sums to 1, so any direction gives
            // 3*0.5*0.9 = 1.35 per channel.
            lt = new Vector4(1, 1, 1, 1) * 1f;
            rt = new Vector4(1, 1, 1, 1) * 1f;
            tp = new Vector4(1, 1, 1, 1) * 1f;
            bt = new Vector4(1, 1, 1, 1) * 1f;
            fd = new Vector4(1, 1, 1, 1) * 1f;
            bk = new Vector4(1, 1, 1, 1) * 1f;
            gamma = 1.0f;
            exposure = 0.9f;
            mainLightDir = new Vector4(0, 0, 0, 0)*0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetNDot()
        {
            lt = new Vector4(1, 1, 1, 1) * 0.3f;
            rt = new Vector4(1, 1, 1, 1) * 0.3f;
            tp = new Vector4(1, 1, 1, 1) * 0.3f;
            bt = new Vector4(1, 1, 1, 1) * 0.3f;
            fd = new Vector4(1, 1, 1, 1) * 0.3f;
            bk = new Vector4(1, 1, 1, 1) * 0.3f;
            gamma = 1.0f;
            exposure = 1.0f;
            // Flat 0.3 ambient plus a unit-length main light, so shading comes mostly from N·L.
            mainLightDir = new Vector4(new Vector3(2, 3, -2).Normalized(), 0.0f);
            mainLightCol = new Vector4(1, 1, 1, 1) * 0.5f;
        }
        public void presetMorning()
        {
            // Negative components in lt and bt subtract light from surfaces facing -X and -Y.
            lt = new Vector4(1, 0.3f, -1.0f, 1.0f) * 0.5f;
            rt = new Vector4(0.3f, 0.3f, 0.3f, 1.00f);
            tp = new Vector4(1.3f, 1.4f, 1.5f, 1f);
            bt = new Vector4(-0.5f, -0.5f, -0.5f, 1.0f) * 0.5f;
            fd = new Vector4(0.3f, 0.3f, 0.3f, 1.0f);
            bk = new Vector4(0.8f, 1.0f, 2.0f, 1.0f);
            gamma = 1.0f;
            exposure = 0.8f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetMistyDay()
        {
            lt = new Vector4(0.82f, 0.91f, 0.99f, 1.00f) * 0.8f;
            rt = new Vector4(0.85f, 0.92f, 0.95f, 1.00f) * 0.9f;
            tp = new Vector4(0.81f, 0.94f, 0.97f, 1.00f) * 2.0f;
            bt = new Vector4(0.82f, 0.91f, 0.99f, 1.00f) * 0.2f;
            fd = new Vector4(0.85f, 0.92f, 0.95f, 1.00f) * 0.6f;
            bk = new Vector4(0.81f, 0.94f, 0.97f, 1.00f) * 0.7f;
            gamma = 1.0f;
            exposure = 0.5f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetWoods()
        {
            lt = new Vector4(0.8f, 0.9f, 0.7f, 1.00f) * 0.3f;
            rt = new Vector4(0.8f, 0.9f, 0.6f, 1.00f) * 0.8f;
            tp = new Vector4(0.8f, 0.9f, 1f, 1.00f) * 0.8f;
            bt = new Vector4(0.8f, 0.2f, 0.1f, 1f) * 0.2f;
            fd = new Vector4(0.5f, 1f, 1f, 1.00f) * 0.2f;
            bk = new Vector4(0.5f, 1f, 1f, 1.00f) * 0.2f;
            gamma = 1.0f;
            exposure = 1.0f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetGalaxy()
        {
            lt = new Vector4(0.4f, 0.6f, 0.8f, 1.00f) * 0.01f;
            rt = new Vector4(0.3f, 0.6f, 0.7f, 1.00f) * 0.5f;
            tp = new Vector4(0.5f, 0.6f, 0.8f, 1.00f) * 0.1f;
            bt = new Vector4(0.94f, 0.96f, 0.98f, 1.00f) * 1.5f;
            fd = new Vector4(0.3f, 0.6f, 0.7f, 1.00f) * 0.01f;
            bk = new Vector4(0.4f, 0.6f, 0.9f, 1.00f) * 0.5f;
            gamma = 1.8f;
            exposure = 1.2f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetStar()
        {
            lt = new Vector4(0.2f, 0.6f, 0.8f, 1.00f) * 0.01f;
            rt = new Vector4(0.3f, 0.6f, 0.9f, 1.00f) * 0.5f;
            tp = new Vector4(0.5f, 0.6f, 0.8f, 1.00f) * 0.1f;
            bt = new Vector4(0.9f, 0.8f, 0.7f, 1.00f) * 3.5f;
            fd = new Vector4(0.3f, 0.6f, 0.7f, 1.00f) * 0.01f;
            bk = new Vector4(0.4f, 0.6f, 0.7f, 1.00f) * 0.5f;
            gamma = 2.8f;
            exposure = 0.8f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetEvening()
        {
            lt = new Vector4(0.2f, 0.5f, 0.8f, 1.00f) * 0.5f;
            rt = new Vector4(0.9f, 0.5f, 0.3f, 1.00f) * 0.8f;
            tp = new Vector4(0.9f, 0.8f, 0.7f, 1.00f) * 2.5f;
            bt = new Vector4(0.5f, 0.6f, 0.8f, 1.00f) * 0.4f;
            fd = new Vector4(0.3f, 0.5f, 0.7f, 1.00f) * 0.3f;
            bk = new Vector4(0.4f, 0.6f, 0.7f, 1.00f) * 0.5f;
            gamma = 1.8f;
            exposure = 0.7f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetSunnyDay()
        {
            lt = new Vector4(0.2f, 0.5f, 0.8f, 1.00f) * 0.5f;
            rt = new Vector4(0.7f, 0.7f, 0.65f, 1.00f) * 0.8f;
            tp = new Vector4(0.9f, 0.85f, 0.8f, 1.00f) * 2.0f;
            bt = new Vector4(1f, 1f, 1f, 1.00f) * 1f;
            fd = new Vector4(0.4f, 0.4f, 0.35f, 1.00f) * 0.5f;
            bk = new Vector4(0.4f, 0.6f, 0.7f, 1.00f) * 0.5f;
            gamma = 1.5f;
            exposure = 1.0f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetCaribic()
        {
            lt = new Vector4(0.2f, 0.5f, 0.8f, 1.00f) * 0.7f;
            rt = new Vector4(0.7f, 0.7f, 0.65f, 1.00f) * 0.8f;
            tp = new Vector4(0.9f, 0.85f, 0.8f, 1.00f) * 2.0f;
            bt = new Vector4(0.8f, 1f, 0.9f, 1.00f) * 1f;
            fd = new Vector4(0.4f, 0.4f, 0.35f, 1.00f) * 0.5f;
            bk = new Vector4(0.4f, 0.6f, 0.7f, 1.00f) * 0.7f;
            gamma = 1.8f;
            exposure = 1.0f;
            mainLightDir = new Vector4(0, 0, 0, 0) * 0.0f;
            mainLightCol = new Vector4(0, 0, 0, 0) * 0.0f;
        }
        public void presetDesert()
        {
            lt = new Vector4(0.8f, 0.85f, 0.9f, 1.00f) * 0.9f;
            rt = new Vector4(0.8f, 0.85f, 0.9f, 1.00f) * 0.9f;
            tp = new Vector4(0.2f, 0.5f, 1.2f, 1.00f) * 0.5f;
            bt = new Vector4(0.9f, 0.7f, 0.2f, 1.00f) * 0.8f;
            fd = new Vector4(0.8f, 0.85f, 0.9f, 1.00f) * 0.9f;
            bk = new Vector4(0.8f, 0.85f, 0.9f, 1.00f) * 0.9f;
            gamma = 1.8f;
            exposure = 1.0f;
            // Main light points straight along +Y.
            mainLightDir = new Vector4(0, 1, 0, 0);
            mainLightCol = new Vector4(0.6f, 0.5f, 0.4f, 0);
        }

        /// <summary>
        /// Only adds ambient to the zero-initialised faces. This constructor does not fill presets,
        /// so presets stays empty and gamma and exposure keep their defaults.
        /// </summary>
        public CubeLight(Vector4 ambient)
        {
            addAmbient(ambient);
        }
        /// <summary>
        /// Averages the rgb of the six faces with alpha 1. With presetWhite this gives (1,1,1,1).
        /// </summary>
        public Vector4 mainCol()
        {
            return new Vector4((lt + rt + fd + bk + tp + bt).Xyz / 6, 1);
        }

        /// <summary>
        /// Splits a light among up to three faces by its normalised components. For dir (3,4,0) →
        /// (0.6,0.8,0), it adds 0.6*col to rt and 0.8*col to tp. The z component is not negative,
        /// so fd receives 0*col.
        /// </summary>
        public void addLight(Vector3 dir, Vector4 col)
        {
            dir.Normalize();
            if (dir.X < 0) lt += col * -dir.X; else rt += col * dir.X;
            if (dir.Y < 0) bt += col * -dir.Y; else tp += col * dir.Y;
            if (dir.Z < 0) bk += col * -dir.Z; else fd += col * dir.Z;
        }

        /// <summary>
        /// For dir (0,1,0), f = (0.5,1,0.5) and b = (0.5,0,0.5). The result is half of lt and rt,
        /// all of tp, half of fd and bk, then halved and scaled by exposure.
        /// </summary>
        public Vector3 getLight(Vector3 dir)
        {
            Vector3 d = new Vector3(1, 1, 1);
            Vector3 f = dir * 0.5f;
            f += d * 0.5f;
            Vector3 b = d - f;
            return (rt.Xyz * f.X + lt.Xyz * b.X + (tp.Xyz * f.Y + bt.Xyz * b.Y) + (fd.Xyz * f.Z + bk.Xyz * b.Z)) * 0.5f * exposure;
        }

        /// <summary>
        /// Adds the same colour, including w, to every face.
        /// </summary>
        public void addAmbient(Vector4 col)
        {
            lt += col;
            rt += col;
            tp += col;
            bt += col;
            fd += col;
            bk += col;
        }

        /// <summary>
        /// Gamma and exposure are left unchanged.
        /// </summary>
        public void clear()
        {
            lt = lt * 0;
            rt = rt * 0;
            tp = tp * 0;
            bt = bt * 0;
            fd = fd * 0;
            bk = bk * 0;
            mainLightDir = mainLightDir * 0;
            mainLightCol = mainLightCol * 0;
        }
        /// <summary>
        /// z and w of values are sent as 0; the shader reads only x and y.
        /// </summary>
        public void writeToShader(OTK3._main.HWShader shader)
        {
            {
                shader.setVector("lt", lt);
                shader.setVector("rt", rt);
                shader.setVector("tp", tp);
                shader.setVector("bt", bt);
                shader.setVector("fd", fd);
                shader.setVector("bk", bk);
                shader.setVector("values", new Vector4(gamma, exposure, 0, 0));
                shader.setVector("mainLightDir", mainLightDir);
                shader.setVector("mainLightCol", mainLightCol);
            }
        }
        /// <summary>
        /// Same names and values as writeToShader, set on a layer instead.
        /// </summary>
        public void writeToLayer(OTK3.basic.HWLayer layer)
        {
                layer.setVector("lt", lt);
                layer.setVector("rt", rt);
                layer.setVector("tp", tp);
                layer.setVector("bt", bt);
                layer.setVector("fd", fd);
                layer.setVector("bk", bk);
                layer.setVector("values", new Vector4(gamma, exposure, 0, 0));
                layer.setVector("mainLightDir", mainLightDir);
                layer.setVector("mainLightCol", mainLightCol);
        }

    }
}
