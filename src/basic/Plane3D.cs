using System;
using System.Linq;

using OpenTK;

using OTK3._main;

namespace OTK3.basic
{
    /// <summary>
    /// Plane given by a point and a normal; distances are only true lengths when the normal has
    /// unit length.
    /// </summary>
    class Plane3D
    {

        public Vector4 pos; //position vector
        public Vector3 normal; //up normal


        public Plane3D(Vector4 pos, Vector3 normal)
        {

            this.pos = pos;
            this.normal = normal;
        }

        public Plane3D(Vector3 pos, Vector3 normal)
        {

            this.pos = new Vector4(pos, 1.0f);
            this.normal = normal;
        }


        public Plane3D(System3D sys)
        {

            this.pos = sys.Pos;
            this.normal = sys.Dir;
        }

        public static Plane3D fromSystem(System3D sys)
        {

            return new Plane3D(sys.Pos, sys.Dir);
        }

        public static Plane3D fromVectors(Vector4 a, Vector4 b, Vector4 c)
        {

            Vector3 d1 = (b.Xyz - a.Xyz);
            Vector3 d2 = (c.Xyz - a.Xyz);

            // The normal follows the winding of a, b, c: counter clockwise points give the
            // front-facing normal, clockwise ones flip it.
            Vector3 norm = Vector3.Cross(d1, d2); //be aware, points needs to be in a counter closckwise order
                                                  //from bot left to its up right to be counted as futrher in the fromt side

                                                  //clockwise will give a rotation towards around you.-> from TR-BL results bottum side..

            norm.Normalize();

            return new Plane3D(a, norm);
        }


        public float distance(Vector4 v)
        {


            // Signed distance, positive on the side the normal points to; w is ignored.
            return Vector3.Dot(normal, v.Xyz - this.pos.Xyz);
        }

        public float distance(Vector3 v)
        {
            return Vector3.Dot(normal, v - this.pos.Xyz);
        }


        public Vector3 getNormal(Vector3 v)
        {

            return normal;
        }

        public Vector4 surfaceProjection(Vector4 v)
        {

            // Subtracting normal times signed distance moves the point onto the plane; w is reset
            // to 1.
            return new Vector4(v.Xyz - this.pos.Xyz - normal * distance(v) + this.pos.Xyz, 1);
        }

        public Vector4 surfaceProjection(Vector3 v)
        {

            return new Vector4(v - this.pos.Xyz - normal * distance(v) + this.pos.Xyz, 1);
        }


        public bool rayHit(Ray3D ray, out Vector4 p)
        {

            // A zero dot product means the ray runs parallel to the plane, so there is no single
            // hit.
            float a = Vector3.Dot(ray.dir, this.normal);
            float t = -1;
            if (a != 0)
            {

                // Solves for the parameter t where the ray meets the plane; t may be negative when
                // the plane lies behind the ray start.
                t = (Vector3.Dot((this.pos - ray.pos).Xyz, this.normal)) / a;
                p = ray.rayAt(t);
                return true;
            }
            // On a miss p is set to the ray start so the out value is still assigned.
            p = ray.rayAt(0);
            return false;
        }

        public bool rayHit(Ray3D ray, out Vector4 p, out float t)
        {

            float a = Vector3.Dot(ray.dir, this.normal);

            t = 0;
            if (a != 0)
            {
                Vector4 amd = this.pos - ray.pos; //vektor zwischen startpunk des rays und der ebene
                t = (Vector3.Dot(amd.Xyz, this.normal)) / a;
                p = ray.rayAt(t);

                return true;
            }
            p = ray.rayAt(0);
            return false;
        }

        public float rayHit(Ray3D ray)
        {

            float a = Vector3.Dot(ray.dir, this.normal);
            Vector3 norm = new Vector3(normal);

            if (a != 0)
            {

                Vector4 amd = this.pos - ray.pos; //vektor zwischen startpunk des rays und der ebene

                return (Vector3.Dot((amd.Xyz), norm)) / a; //divided by a to get length
            }
            // A parallel ray returns 0, the same as a hit at the ray start.
            return 0;
        }


    }



}
