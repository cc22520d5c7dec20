/*
 * Union of SDF members of one type T, using the same hard or smooth minimum as sdfPrimitiveGroup.
 * Its picking reports the index in members of the nearest member the ray hits.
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
    class sdfTypedUnion<T> : SDF where T : SDF 
    {
        public List<T> members = new List<T>();
        
        //-1 for abrupt connection, .8 for example
        public float smooth = 0;

        public override float distance(Vector4 pos, float r = 0)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            // An empty union returns float.MaxValue.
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

        public void Clear()
        {
            members.Clear();
        }

        float union(float d1, float d2)
        {
            return Math.Min(d1, d2);
        }

        /// <summary>
        /// Same blend as in sdfPrimitiveGroup; once the inputs differ by k or more, the result
        /// equals the plain minimum.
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


        //intersection of members
        public int pick(basic.Ray3D ray, float maxD, float rayWidth)
        {
            float hitT;
            return pick(ray, maxD, rayWidth, out hitT);
        }

        //intersection of union
        public int pick(basic.Ray3D ray, float maxD, float rayWidth, out float hitT)
        {
            // Returns -1 with hitT 1 when no castRay result falls below 1. Ties keep the earlier
            // index, because only a strictly smaller result replaces it. Unlike the group, no
            // active or rigid filter applies.
            int value = -1;
            float closest = 1;

            for (int i = 0; i < members.Count; i++)
            {
                float scr = members[i].castRay(ray.pos, ray.rayAt(maxD), rayWidth, 0.0001f);
                if (scr < closest)
                {
                    closest = scr;
                    value = i;
                }
            }
            hitT = closest;
            return value;
        }
    }
}
