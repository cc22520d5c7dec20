/*
 * Defines the primitive kinds and a primitive that evaluates its distance by kind after moving the
 * point into its local system. BOX, ELLIPSOID, CYLINDER, CAPSULE, CONE, PYRAMID and PLANE have
 * formulas. Every other kind gives float.MaxValue, so it never wins a min union. sdfPick casts a
 * ray through these distances. rad rounds edges while radii keeps the outer size.
 */
using System;
using System.Linq;
using OpenTK;

namespace OTK3.sdf
{
    enum sdfType
    {
        BOX, ELLIPSOID, TORUS, CYLINDER, CAPSULE, CONE, PLANE, DISC, LINE, QUAD, PYRAMID, UNION, MINUS, INTERSECT, NONE = 99
    }

    class sdfPrimitive : SDF
    {
        public sdfType type;
        public Vector3 radii;
        public Vector3 color = new Vector3(1, 1, 1);
        public float rad;
        /// <summary>
        /// Stays -1 until the full constructor sets it to the length of radii, the radius of a
        /// sphere enclosing a box with those half-extents.
        /// </summary>
        public float bSphereRad = -1;

        /// <summary>
        /// Group picking skips primitives whose rigid is false.
        /// </summary>
        public bool rigid = true;

        public sdfPrimitive(float x = 0, float y = 0, float z = 0, float rx = 0, float ry = 0, float rz = 0)
        {
            type = sdfType.NONE;
            radii = Vector3.Zero;
            sys = new basic.System3D(x, y, z, rx, ry, rz);
        }

        public override string ToString()
        {
            return base.ToString() + " " + type.ToString();
        }

        public sdfPrimitive(sdfType type, basic.System3D sys, Vector3 radii, float rad = 0)
        {
            this.type = type;
            this.radii = radii;
            this.rad = rad;
            this.sys = sys;
            bSphereRad = radii.Length;
        }

        /// <summary>
        /// sys is cloned and key is kept unless newKey is given; color and rigid return to their
        /// defaults because this constructor does not set them.
        /// </summary>
        public sdfPrimitive clone(string newKey = null)
        {
            return new sdfPrimitive(type, sys.clone(), radii, rad) { key = newKey == null ? key : newKey};
        }

        //intersection of a primitive alone
        public sdfPrimitive sdfPick(basic.Ray3D ray, float maxD, float rayWidth)
        {
            float hitT;
            return sdfPick(ray, maxD, rayWidth, out hitT);
        }

        public virtual sdfPrimitive sdfPick(basic.Ray3D ray, float maxD, float rayWidth, out float hitT)
        {
            // castRay runs from the ray start to the point maxD along the ray; a result below 1
            // counts as a hit.
            hitT = castRay(ray.pos, ray.rayAt(maxD), rayWidth, 0.0001f);
            if (hitT < 1)
            {
                return this;
            }
            return null;
        }
        
        public override float distance(Vector4 pos, float r = 0)
        {
            if (sys != null)
            {
                pos = localPos(pos);
            }

            float d = 0;
            switch (type)
            {
                case sdfType.BOX:
                    d = box(pos);
                    break;
                case sdfType.ELLIPSOID:
                    d = ellipsoid(pos);
                    break;
                case sdfType.CYLINDER:
                    d = vCylinder(pos);
                    break;
                case sdfType.CAPSULE:
                    d = vCapsule(pos);
                    break;
                case sdfType.CONE:
                    d = vCappedCone(pos);
                    break;
                case sdfType.PYRAMID:
                    d = pyramid(pos);
                    break;
                case sdfType.PLANE:
                    d = plane(pos);
                    break;
                default:
                    d = float.MaxValue;
                    break;
            }
            // r is subtracted after the shape, inflating it uniformly.
            return d - r;
        }

        float plane(Vector4 pos)
        {
            // Local ground plane y = 0, positive above.
            return Vector3.Dot(pos.Xyz, Vector3.UnitY);
        }

        /// <summary>
        /// Rounded box: shrinking by rad and adding rad back keeps radii as the outer size.
        /// Example: radii (1,1,1), rad 0.2 and pos (2,0,0) give 1.2 - 0.2 = 1.
        /// </summary>
        float box(Vector4 pos)
        {
            Vector3 corner = new Vector3(rad, rad, rad);
            Vector3 d = new Vector3(Math.Abs(pos.X), Math.Abs(pos.Y), Math.Abs(pos.Z)) - (radii - corner);
            Vector3 d2 = new Vector3(Math.Max(d.X, 0), Math.Max(d.Y, 0), Math.Max(d.Z, 0));
            return d2.Length + Math.Min(Math.Max(d.X, Math.Max(d.Y, d.Z)), 0) - rad;
            
        }

        float ellipsoid(Vector4 pos)
        {
            float k0 = cmpDiv(pos.Xyz, radii).Length;
            float k1 = cmpDiv(pos.Xyz, radii * radii).Length;
            return k0 * (k0 - 1) / k1;
        }

        /// <summary>
        /// Cylinder along local Y with radius equal to the smaller of radii.X and radii.Z,
        /// half-height radii.Y, and edges rounded by rad.
        /// </summary>
        float vCylinder(Vector4 pos)
        {
            float r0 = Math.Min(radii.X, radii.Z) - rad;
            float r1 = radii.Y - rad;

            Vector2 d = new Vector2(pos.Xz.Length, Math.Abs(pos.Y)) - new Vector2(r0, r1);
            return Math.Min(Math.Max(d.X, d.Y), 0f) + new Vector2(Math.Max(d.X, 0f), Math.Max(d.Y, 0f)).Length - rad;
        }

        /// <summary>
        /// Capsule along local Y; radii.Y is the half-height including the caps. Example: radii
        /// (1,3,1) give r 1 and a straight half-length c of 2.
        /// </summary>
        float vCapsule(Vector4 pos)
        {
            float r = Math.Min(radii.X, radii.Z);
            float c = radii.Y - r;

            Vector2 d = new Vector2(pos.Xz.Length, Math.Abs(pos.Y)) - new Vector2(0, c);
            return Math.Min(Math.Max(d.X, d.Y), 0f) + new Vector2(Math.Max(d.X, 0f), Math.Max(d.Y, 0f)).Length - r;
        }

        /// <summary>
        /// Cone along local Y with base radius r1 at y = -h and a nearly pointed top r2 at y = h,
        /// rounded by rad. The sign is negative only when the point lies inside both the cap slab
        /// and the slanted side.
        /// </summary>
        float vCappedCone(Vector4 pos)
        {
            float h = radii.Y - rad;
            float r1 = Math.Min(radii.X, radii.Z) - rad;
            float r2 = 0.001f;

            Vector2 q = new Vector2(pos.Xz.Length, pos.Y);
            Vector2 k1 = new Vector2(r2, h);
            Vector2 k2 = new Vector2(r2 - r1, 2 * h);
            Vector2 ca = new Vector2(q.X - Math.Min(q.X, (q.Y < 0.0) ? r1 : r2), Math.Abs(q.Y) - h);
            Vector2 cb = q - k1 + k2 * clamp(Vector2.Dot(k1 - q, k2) / Vector2.Dot(k2, k2), 0, 1);
            float s = (cb.X < 0.0 && ca.Y < 0.0) ? -1 : 1;
            return s * (float)Math.Sqrt(Math.Min(Vector2.Dot(ca, ca), Vector2.Dot(cb, cb))) - rad;
        }

        /// <summary>
        /// Square pyramid: X and Z are divided by the base size and folded so that X &gt;= Z. The
        /// base is moved to y = -radii.Y before the pyramid formula runs with height and m2 =
        /// height² + 1/4.
        /// </summary>
        float pyramid(Vector4 pos)
        {
            Vector3 d = (radii - new Vector3(rad, rad, rad)) * 2;
            float height = d.Y - rad * 2;

            float m2 = height * height + 0.25f;


            pos.X = Math.Abs(pos.X / d.X);
            pos.Z = Math.Abs(pos.Z / d.Z);
            pos.Xz = pos.Z > pos.X ? pos.Zx : pos.Xz;
            pos.X -= .5f;
            pos.Z -= .5f;
            pos.Y += radii.Y;

            Vector3 q = new Vector3(pos.Z, height * pos.Y - .5f * pos.X, height * pos.X + .5f * pos.Y);

            float s = Math.Max(-q.X, 0);
            float t = clamp((q.Y - .5f * pos.Z) / (m2 + .25f), 0, 1);

            float a = m2 * (q.X + s) * (q.X + s) + q.Y * q.Y;
            float b = m2 * (q.X + .5f * t) * (q.X + .5f * t) + (q.Y - m2 * t) * (q.Y - m2 * t);
            float d2 = Math.Min(q.Y, -q.X * m2 - q.Y * .5f) > 0.0 ? 0f : Math.Min(a, b);

            return (float)Math.Sqrt((d2 + q.Z * q.Z) / m2) * Math.Sign(Math.Max(q.Z, -pos.Y)) - rad;
        }

    }
}
