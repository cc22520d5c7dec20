/*
 * Tracks mouse rays and selection state for editing the items held in a PickSet. update must run
 * first each frame: it keeps the previous ray in raySpeed, casts the new ray, intersects it with
 * the plane of liftSys to get mpos, records mdown on click, copies the camera and samples keys.
 * check then picks shapes under the ray and writes hover, selection, add, move, delete and connect
 * flags into the PickSet. getMove turns the mouse motion into a displacement on a given system's
 * plane. pan2D, zoom and zoomPivot adjust camera values from the input's mouse speed.
 */
using System;
using System.Linq;
using OpenTK;
using OTK3._main;

namespace OTK3.sdf
{
    class Editor2<T>
    {
        public bool keyDelete;
        public bool keySpace;
        public bool keyAlt;
        public bool keyShift;
        public bool keyCtrl;

        public basic.Plane3D workPlane;
        public basic.Plane3D liftPlane;

        public basic.Ray3D rayPos = new basic.Ray3D();
        public basic.Ray3D rayDown = new basic.Ray3D();
        public basic.Ray3D raySpeed = new basic.Ray3D();

        InputData input;

        public basic.System3D workSys = new basic.System3D(0, 0, 0);
        public basic.System3D liftSys = new basic.System3D(0, 0, 0);
        public basic.System3D camSys = new basic.System3D(0, 0, 0);

        public Vector3 mSpeed = new Vector3(0,0,0);

        float fov;

        public Vector4 mpos; //no perspective intersected in 3d
        public Vector4 mdown;
        public Vector3 mDiff;

        public Vector4 camPos;

        public Vector4 a;
        public Vector4 b;
        public Vector4 c;
        public string tool;


        public void update(basic.View3D view, InputData input)
        {
            this.input = input;
            // Copied before rayPos is replaced, so raySpeed holds the previous frame's ray.
            raySpeed.copyFrom(rayPos);
            rayPos = view.screenRay(new Vector4(input.mpos.X, input.mpos.Y, 1, 0));

            workPlane = new basic.Plane3D(workSys.Pos, workSys.Dir);
            liftPlane = new basic.Plane3D(liftSys.Pos, liftSys.Dir);
            // workPlane is rebuilt here, but mpos comes only from liftPlane.
            liftPlane.rayHit(rayPos, out mpos); //be used with Z as lift

            if (input.mClick)
            {
                // On the click frame mpos equals mdown, so mDiff below restarts from zero.
                mdown = mpos;
                rayDown.copyFrom(rayPos);
            }

            fov = view.fov;

            camSys.mat = view.cam.mat;

            camPos = view.cam.Pos;

            // mDiff is the total offset since the click and mSpeed is its change since the
            // previous frame. Example: mdown (0,0,0) with mpos (1,0,0) and then (3,0,0) gives
            // mDiff 1 then 3, and mSpeed 1 then 2, along X.
            Vector3 temp = mpos.Xyz - mdown.Xyz;
            mSpeed = temp - mDiff;
            mDiff = temp;

            keyDelete = input.keys[OpenTK.Input.Key.Delete] || input.keys[OpenTK.Input.Key.BackSpace];
            keySpace = input.keys[OpenTK.Input.Key.Space];

            keyAlt = input.keys[OpenTK.Input.Key.AltLeft] || input.keys[OpenTK.Input.Key.AltRight];
            keyShift = input.keys[OpenTK.Input.Key.ShiftLeft] || input.keys[OpenTK.Input.Key.ShiftRight];
            keyCtrl = input.keys[OpenTK.Input.Key.ControlLeft] || input.keys[OpenTK.Input.Key.ControlRight];
        }

        /// <summary>
        /// Needs check to have set pickSet.rayPos in the same frame; rayPos is the ray's hit on the
        /// camera plane through pickPos. a is pickPos projected onto the plane of sys, and b shifts
        /// a by how far that ray point has moved from pickPos. c is where the line from the camera
        /// through b lands on that plane, so c - a is the motion as seen in perspective. If that
        /// line misses the plane, zero is returned.
        /// </summary>
        public Vector3 getMove(PickSet<T> pickSet, basic.System3D sys, basic.HWLayer debugGfx = null)
        {
            Vector3 move = new Vector3();

            //Project picked target to camera plane
            basic.Plane3D p = new basic.Plane3D(sys.Pos, sys.Dir);
            Vector4 mDelOrth; p.rayHit(raySpeed, out mDelOrth);
            Vector4 mRayOrth; p.rayHit(rayPos, out mRayOrth);

            a = p.surfaceProjection(pickSet.pickPos);

            b = a + pickSet.rayPos - pickSet.pickPos;
            //Ray perspective intersect b from viewpoint, see where it hit
            basic.Ray3D r = basic.Ray3D.fromPositions(camPos, b);

            if (p.rayHit(r, out c))
            {
                move = (c - a).Xyz;
            }

            if (debugGfx != null)
            {
                debugGfx.clear();
                debugGfx.color(1, 1, 0, 1);
                debugGfx.drawPoint(a);
                debugGfx.drawPoint(b);
                debugGfx.drawPoint(c);
            }
            
            // Advancing pickPos makes each call return only the motion since the previous call.
            pickSet.pickPos = pickSet.rayPos;

            return move;
        }

        /// <summary>
        /// Relies on update earlier in the frame for input, rayPos, camSys and keyDelete. The
        /// per-frame flags are reset first, so addElement, moveElement, killID and bufferFilled
        /// each hold for one call only.
        /// </summary>
        public void check(PickSet<T> pickSet, bool focus = true, float rad = 0)
        {
            float hitT = -1;
            pickSet.touchID = -1;

            pickSet.addElement = false;
            pickSet.moveElement = false;

            pickSet.killID = -1;
            pickSet.bufferFilled = false;

            // A buffer that reached multi entries on an earlier click is emptied before collecting
            // again; with multi 3, the fourth selected id starts a new set.
            if (pickSet.selBuffer.Count == pickSet.multi)
            {
                pickSet.selBuffer.Clear();
            }

            pickSet.touchID = pickSet.shapes.pick(rayPos, 1000, rad, out hitT);
            // hitT is scaled by the same 1000 passed as maxD.
            pickSet.touchPos = rayPos.rayAt(hitT * 1000);

            // Plane through the last pick point facing along the camera direction; rayPos on it is
            // what getMove compares against pickPos.
            basic.Plane3D camPlane = new basic.Plane3D(pickSet.pickPos, camSys.Dir);
            camPlane.rayHit(rayPos, out pickSet.rayPos);

            if (!input.mDown)
            {
                pickSet.overID = pickSet.touchID;
            }

            if (focus && input.mClick)
            {
                // The pick point and camSys are both moved to the touched point.
                pickSet.pickPos = pickSet.touchPos;
                camSys.Pos = pickSet.touchPos;

                if (pickSet.overID != -1)
                {
                    if (!pickSet.selBuffer.Contains(pickSet.overID))
                    {
                        pickSet.selBuffer.Add(pickSet.overID);
                    }
                }
                else
                {
                    // Clicking empty space drops the whole multi-selection.
                    pickSet.selBuffer.Clear();
                }

                if (pickSet.multi > 0 && pickSet.selBuffer.Count == pickSet.multi)
                {
                    pickSet.bufferFilled = true;
                }



                // lastID keeps the previous selection, so connectElement can detect a click from
                // one element onto another.
                pickSet.lastID = pickSet.selID;
                pickSet.selID = pickSet.overID;

                if(pickSet.selID == -1)
                {
                    pickSet.addElement = true;
                }
            }
            else if (focus && input.mDown)
            {
                if(pickSet.selID != -1)
                {
                    // Movement is reported only once input.mWay exceeds 4 while a selected element
                    // is held.
                    if(input.mWay > 4)
                    {
                        pickSet.moveElement = input.moving;
                    }
                }                
            }

            if (keyDelete)
            {
                if (pickSet.selID != -1)
                {
                    // Deleting also deselects; the element is reported in killID for this call
                    // only.
                    pickSet.killID = pickSet.selID;
                    pickSet.selID = -1;
                }
            }

            // Example: selecting id 2 and then clicking id 5 gives lastID 2 and selID 5, so
            // connectElement is true; clicking 5 again gives false.
            pickSet.connectElement = input.mClick && pickSet.lastID != -1 && pickSet.selID != -1 && pickSet.lastID != pickSet.selID;
        }

        /// <summary>
        /// Moves the camera's X and Y against the mouse speed, scaled by 1/fov taken as positive,
        /// so a larger fov pans less per unit of mouse speed.
        /// </summary>
        public void pan2D(basic.System3D cam)
        {
            float zoom = 1f / fov;
            if(zoom < 0)
            {
                zoom = -zoom;
            }
            //Try to hold mouse right on pivot
            cam.mat.Row3.X = cam.mat.Row3.X - input.mSpeed.X * zoom;
            cam.mat.Row3.Y = cam.mat.Row3.Y - input.mSpeed.Y * zoom;
        }

        /// <summary>
        /// Scales val by 2 to the power of -mSpeed.Y/dblDist, so moving the mouse dblDist units in
        /// -Y doubles it and moving it in +Y halves it. The result is clamped to [min, max].
        /// </summary>
        public float zoom(float val, float dblDist, float min = .001f, float max = float.MaxValue)
        {
            float fac = (float)Math.Pow(2, -(input.mSpeed.Y / dblDist));
            val = val * fac;
            val = Math.Min(Math.Max(val, min), max);
            return val;
        }

        //This inputs a value and changes it based on mouse speed y
        //The main idea is that it will change a value, glass windows, zoom, and also keep
        //the mousepointer on the same geometry, so as if pulling and pushing away the 3rd dimension (forward)
        //Consider the 3d value at pivot point, we need to pull camera a net forward zero

        public float zoomPivot(basic.System3D cam, float val, float dblDist, float min = .001f, float max = float.MaxValue)
        {
            float oldZoom = val;
            val = zoom(val, dblDist, min, max);

            // Keeps mdown fixed in X and Y by dividing the camera's offset from mdown by the zoom
            // factor. Example: mdown.X 10, camera X 0 and val doubled give factor 2, so the offset
            // 10 becomes 5 and the camera X moves to 5. Z is left unchanged.
            float factor = val / oldZoom;
            
            Vector3 temp = mdown.Xyz - cam.Pos.Xyz;
            temp = temp / factor;
            
            cam.mat.Row3.Xy = mdown.Xy - temp.Xy;

            return val;
        }

    }
}
