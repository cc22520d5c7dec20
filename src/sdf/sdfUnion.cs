/*
 * Combines member shapes into one field by taking the minimum distance, or a smooth minimum when
 * smooth is above 0, skipping inactive members. A keyed overload reports which member set the
 * result, and picking returns the member, or its index, whose ray hit comes first. Members with no
 * key take the union's key at the time Add runs.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;

namespace OTK3.sdf
{
    internal class sdfUnion : SDF
    {
        public List<SDF> members = new List<SDF>();

        public float smooth;
        public sdfUnion(params SDF[] sdfs)
        {
            geometry = "union";
            Add(sdfs);
        }

        public void Add(params SDF[] items)
        {
            foreach (var item in items)
            {
                if (item.key == "")
                {
                    item.key = key;
                }

                members.Add(item);
            }
        }

        public override float distance(Vector4 pos, float r = 0.0f)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            float min = float.MaxValue;
            float k = smooth;
            for (int i = 0; i < members.Count; i++)
            {
                if (!members[i].active)
                {
                    continue;
                }

                float e = members[i].distance(pos, r);
                if (k > 0)
                {
                    // The first blend starts from float.MaxValue, which clamps h to 0 and yields e
                    // itself; with no active member the result stays float.MaxValue.
                    min = smoothUnion(min, e, k);
                }
                else
                {
                    min = Math.Min(min, e);
                }
            }

            return min;
        }

        // returns the key of the nearest sdf within the union..
        public override float distance(Vector4 pos, out string key, float r = 0.0f)
        {
            key = "";
            if (sys != null)
            {
                pos = localPos(pos);
            }

            float min = float.MaxValue;
            float k = smooth;
            string k2;
            for (int i = 0; i < members.Count; i++)
            {
                if (!members[i].active)
                {
                    continue;
                }

                float e = members[i].distance(pos, out k2, r);
                if (k > 0)
                {
                    min = smoothUnion(min, e, k);
                }
                else
                {
                    min = Math.Min(min, e);
                }

                // Exact equality: with plain min a tie goes to the later member, and with
                // smoothing the key changes only where the blend has saturated to e.
                if (min == e)
                {
                    key = k2;
                }
            }

            return min;
        }

        public void Clear()
        {
            members.Clear();
        }

        private float union(float d1, float d2)
        {
            return Math.Min(d1, d2);
        }

        private float smoothUnion(float d1, float d2, float k)
        {
            // Polynomial smooth minimum: once d1 and d2 differ by k or more, h saturates and the
            // plain minimum comes back; otherwise the blend dips below both by up to k/4, e.g. d1
            // = d2 = 0 and k 1 give h 0.5 and −0.25.
            float h = 0.5f + 0.5f * (d2 - d1) / k;
            if (h < 0)
            {
                h = 0.0f;
            }

            if (h > 1)
            {
                h = 1.0f;
            }

            return d2 * (1.0f - h) + d1 * h - k * h * (1.0f - h);
        }

        public SDF sdfPickExclude(Ray3D ray, float maxD, float rayWidth, out float hitT, SDF excl)
        {
            return sdfPick(ray, maxD, rayWidth, out hitT);
        }

        public override SDF sdfPick(Ray3D ray, float maxD, float rayWidth, out float hitT)
        {
            // .. returns the closest sdf.. (smoothing may doest not really make sense here)
            SDF closest = null;
            float minT = 1;
            for (int i = 0; i < members.Count; i++)
            {
                float hT = 1;
                SDF k = members[i].active ? members[i].sdfPick(ray, maxD, rayWidth, out hT) : null;
                // Inactive members keep hT 1 and can never win; a nested union recurses through
                // its own override.
                if (hT < minT)
                {
                    minT = hT;
                    closest = k;
                }
            }

            hitT = minT;
            return closest;
        }

        public int pick(Ray3D ray, float maxD, float rayWidth)
        {
            float hitT;
            return pick(ray, maxD, rayWidth, out hitT);
        }

        public int pick(Ray3D ray, float maxD, float rayWidth, out float hitT)
        {
            int closest = -1;
            float minT = 1;
            for (int i = 0; i < members.Count; i++)
            {
                // Unlike sdfPick this casts against every member whether active or not, and
                // returns −1 when no member hits before the end.
                float t = members[i].castRay(ray.pos, ray.rayAt(maxD), rayWidth, 0.0001f);
                if (t < minT)
                {
                    minT = t;
                    closest = i;
                }
            }

            hitT = minT;
            return closest;
        }
    }
}
