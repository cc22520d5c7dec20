/*
 * Combines sdfPrimitive members into one shape using the minimum of their distances, or a smooth
 * minimum when smooth is above zero. The group's own sys moves the point first, and each member
 * then applies its own. sdfPick returns the nearest hit among active, rigid members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OTK3.sdf
{
    class sdfPrimitiveGroup : sdfPrimitive
    {
        public List<sdfPrimitive> members = new List<sdfPrimitive>();
        
        //-1 for abrupt connection, .8 for example
        public float smooth = 0;

        public sdfPrimitiveGroup() : base()
        {
            type = sdfType.UNION;
        }

        public override float distance(Vector4 pos, float r = 0)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            // Starting at float.MaxValue makes an empty group return MaxValue. In the smooth case
            // the first member gets h 0 and passes through unchanged.
            float d = float.MaxValue;
            float s = smooth;
            for (int i = 0; i < members.Count; i++)
            {
                float d2 = members[i].distance(pos, r);
                if (s > 0)
                {
                    d = smoothUnion(d, d2, s);
                }
                else
                {
                    d = Math.Min(d, d2);
                }
            }
            return d;
        }

        /// <summary>
        /// The same union with except left out, so a member can measure its distance to the rest of
        /// the group.
        /// </summary>
        public float distance(Vector4 pos, float r = 0, sdfPrimitive except = null)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            float d = float.MaxValue;
            float s = smooth;
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i] != except)
                {
                    float d2 = members[i].distance(pos, r);
                    if (s > 0)
                    {
                        d = smoothUnion(d, d2, s);
                    }
                    else
                    {
                        d = Math.Min(d, d2);
                    }
                }
            }
            return d;
        }

        float union(float d1, float d2)
        {
            return Math.Min(d1, d2);
        }

        /// <summary>
        /// Polynomial smooth minimum with blend width k. Example: d1 0.2, d2 0.4 and k 0.8 give h
        /// 0.625 and a result of 0.0875, below both inputs, which fills the seam. When the inputs
        /// differ by k or more, it equals the plain minimum.
        /// </summary>
        float smoothUnion(float d1, float d2, float k)
        {
            float h = 0.5f + .5f * (d2 - d1) / k;
            if (h < 0)
            {
                h = 0;
            }
            if (h > 1)
            {
                h = 1;
            }
            return d2 * (1 - h) + d1 * h - k * h * (1 - h);
        }

        //intersection of union
        public override sdfPrimitive sdfPick(basic.Ray3D ray, float maxD, float rayWidth, out float hitT)
        {
            // closest starts at 1, the miss value, so only real hits replace it; with no hit, null
            // and hitT 1 are returned.
            sdfPrimitive value = null;
            float closest = 1;

            for (int i = 0; i < members.Count; i++)
            {
                float scr = 1;
                // Inactive or non-rigid members keep scr 1 and are never chosen.
                sdfPrimitive candidate = (members[i].active == true && members[i].rigid == true) ? members[i].sdfPick(ray, maxD, rayWidth, out scr) : null;
                
                if (scr < closest)
                {
                    closest = scr;
                    value = candidate;
                }
            }
            hitT = closest;
            return value;

        }
    }
}
