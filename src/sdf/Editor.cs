/*
 * Turns mouse and keyboard state into picking and dragging for a set of SDF shapes. Each frame,
 * update casts a ray through the mouse position and picks the shape it touches. It keeps a hovered
 * id while the button is up; on click it fixes the selection, records the hit point and rebuilds
 * an axis-aligned work plane through that point with setWorkPlane. move then reports, call by
 * call, how far the ray's hit on that plane has travelled since the previous call, so update must
 * run before move in the same frame.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OTK3.sdf
{
    class Editor
    {
        public bool objHit;
        public bool keyDelete;
        public bool keySpace;
        public bool keyAlt;
        public bool keyShift;
        public bool keyCtrl;
                
        public sdfUnion shapes = new sdfUnion();
        public int overID = -1;
        public int selID = -1;
        public int touchID = -1;

        public basic.System3D workSys = new basic.System3D(0, 0, 0);

        public basic.Plane3D selPlane = new basic.Plane3D(new Vector4(0, 0, 0, 1), new Vector3(0, 1, 0));
        public Vector4 mDown;
        public basic.Ray3D ray;

        public void update(basic.View3D sceneView, layout.Hotspot spot)
        {
            ray = sceneView.screenRay(new Vector4(spot.input.mpos.X, spot.input.mpos.Y, 1, 0));

            float hitT = -1;
            // The same 10 passed as maxD is used below to turn the returned hitT back into a
            // distance along the ray.
            touchID = shapes.pick(ray, 10, 0, out hitT);

            if (!spot.down)
            {
                // Hover is frozen while the button is held, so dragging across other shapes does
                // not change overID.
                overID = touchID;
            }

            if (spot.click)
            {
                selID = overID;
                mDown = ray.rayAt(hitT * 10);

                if (selID != -1)
                {
                    // A click on empty space (selID -1) falls back to a plane through the world
                    // origin.
                    setWorkPlane(sceneView.cam, mDown);
                }
                else
                {
                    setWorkPlane(sceneView.cam, new Vector4(0, 0, 0, 1));
                }
                
            }

            Vector4 hit;
            // Moves the workSys origin to where the current ray crosses selPlane, so it follows
            // the mouse every frame.
            if (selPlane.rayHit(ray, out hit))
            {
                workSys.mat.Row3.Xyz = hit.Xyz;
            }

            keyDelete = spot.input.keys[Key.Delete] || spot.input.keys[Key.BackSpace];
            keySpace = spot.input.keys[Key.Space];

            keyAlt = spot.input.keys[Key.AltLeft] || spot.input.keys[Key.AltRight];
            keyShift = spot.input.keys[Key.ShiftLeft] || spot.input.keys[Key.ShiftRight];
            keyCtrl = spot.input.keys[Key.ControlLeft] || spot.input.keys[Key.ControlRight];

            // True only while the button is held and nothing is selected, that is while dragging
            // over empty space.
            objHit = spot.down && selID == -1;

        }

        /// <summary>
        /// The plane normal is the world axis closest to the camera's Row2 direction, chosen by
        /// largest absolute component, with ties going to X and then Y. Example: Row2 (0.2, -0.9,
        /// 0.3) gives Y, so the plane is horizontal through p. workSys gets a basis built from the
        /// camera's Row1 crossed with that normal, and p as its origin.
        /// </summary>
        public void setWorkPlane(basic.System3D cam, Vector4 p)
        {
            Vector3 d = cam.mat.Row2.Xyz;

            d = cam.mat.Row2.Xyz;
            float x = Math.Abs(d.X);
            float y = Math.Abs(d.Y);
            float z = Math.Abs(d.Z);
            if (x >= y && x >= z)
            {
                d = new Vector3(1, 0, 0);
            }
            else if (y >= x && y >= z)
            {
                d = new Vector3(0, 1, 0);
            }
            else
            {
                d = new Vector3(0, 0, 1);
            }
            selPlane = new basic.Plane3D(p, d);

            Vector3 left = Vector3.Cross(cam.mat.Row1.Xyz, d);
            Vector3 up = Vector3.Cross(left, d);

            workSys.mat.Row0.Xyz = left;
            workSys.mat.Row1.Xyz = up;
            workSys.mat.Row2.Xyz = d;
            workSys.mat.Row3.Xyz = p.Xyz;
        }

        /// <summary>
        /// Returns the offset between the ray's current hit on selPlane and mDown, then stores the
        /// new hit in mDown, so successive calls add up to the whole drag. Before the first update,
        /// ray is null and a zero vector is returned. When the ray misses the plane, mDown is left
        /// unchanged.
        /// </summary>
        public Vector4 move()
        {
            Vector4 hit = new Vector4();
            if (selPlane == null || ray == null)
            {
                return hit;
            }
            if (selPlane.rayHit(ray, out hit))
            {
                Vector4 temp = hit;
                hit = hit - mDown;

                mDown = temp;
            }
            return hit;
        }
    }
}
