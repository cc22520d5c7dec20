/*
 * Lets the user rotate or move a box in 3D by dragging on screen: with left Control held, the drag
 * rotates it about its right axis; with left Shift held, the drag slides it along that axis;
 * otherwise the mouse turns a camera around the origin. Both gizmos cast a ray from the mouse,
 * intersect it with a plane through the model, and apply the change between this frame's point and
 * the one stored in planePos. The line and point layers are filled each frame and drawn by render.
 */
using OpenTK;
using OpenTK.Input;
using System;
using System.Drawing;
using static OpenTK.Graphics.OpenGL.GL;

namespace OTK3._apps
{
    class App17b_Gizmos:basic.App
    {

        private basic.HWLayer gfxLines = new basic.HWLayer(basic.FillMode.Lines);
        private basic.HWLayer gfxPoints = new basic.HWLayer(basic.FillMode.Points);

        private basic.View3D view3D= new basic.View3D();
        private basic.System3D cam = new basic.System3D(0, 0, -5);
        private basic.System3D mdl = new basic.System3D(2, 0, 0);
        /// <summary>
        /// Grab point from the last frame, set on click and updated after each drag step so motion
        /// is applied in small steps; both gizmos share it.
        /// </summary>
        Vector4 planePos= new Vector4(1, 0, 0, 1);



        public App17b_Gizmos()
        {
            title = "gizmo test";
        }

        public override void mainloop(_main.Rect viewport,_main.InputData input)
        {

            
            view3D.resize(viewport, cam);

            gfxLines.clear();
            gfxPoints.clear();


            if (input.keyDown(Key.ControlLeft))
            {
                rotationGizmo("x", mdl, input);
            }          
            else if (input.keyDown(Key.ShiftLeft))
            {
                translationGizmo("x", mdl, input);
            }
            else
            {
                cam.steer(input.mSpeed.Y, input.mSpeed.X, 0);
                // Passes the origin and 5 to dolly after steering.
                cam.dolly(new Vector4(0, 0, 0, 1), 5);
            }
            

            gfxLines.color(0.3f, 1);
            gfxLines.drawBox(mdl, 0.5f, 0.5f, 0.9f, new Vector4(0, 0, 0, 1));

        }




        private void rotationGizmo(string axis,basic.System3D mdl, _main.InputData input)
        {

            basic.Ray3D ray = view3D.screenRay(input.mpos);
            
            // Dir is the default normal, so "z" or any other name rotates about Dir.
            Vector3 n = mdl.Dir;
            if(axis=="y")n= mdl.Up;
            if (axis == "x") n = mdl.Right;
            
            // planePoint is a unit direction from the model's position toward where the mouse ray
            // meets the plane through the model that is perpendicular to n.
            Vector4 planePoint = getDiskPoint( mdl.Pos,n, ray);

            if (input.mClick) planePos= planePoint;

            if (input.mDown)
            {
                Vector3 t = Vector3.Cross(planePoint.Xyz, n);

                // t is perpendicular to both n and the new direction, so the dot with the previous
                // direction is the sine of the angle between the two directions (the sign shows
                // the turn direction); scaling by 180/pi gives about that angle in degrees for
                // small per-frame steps.
                float angle = Vector3.Dot(planePos.Xyz, t)/(float)Math.PI*180;

                if(axis == "z") mdl.steer(0, 0, angle);
                if (axis == "y") mdl.steer(0, angle, 0);
                if (axis == "x") mdl.steer(angle, 0, 0);

                planePos = planePoint;
            } 


            gfxLines.color(1, 1);

            basic.System3D temp = mdl.clone();
            // Turns a copy, not the model, by 90 degrees so the ring is drawn with a different
            // alignment for y or x.
            if (axis == "y") temp.steer(x: 90.0f, y: 0, z: 0.0f);
            if (axis == "x") temp.steer(x: 0, y: 90, z: 0.0f);
            gfxLines.drawCircleAligned(temp, 1, 1, 20);
            // Draws the rotation axis, one unit each way from the model's position.
            gfxLines.drawLine( new Vector4(mdl.Pos.Xyz+n, 1), new Vector4(mdl.Pos.Xyz - n, 1));

            gfxLines.color(0.7f, 1);
            Vector4 marker = new Vector4(mdl.Pos.Xyz + planePoint.Xyz, 1);
            gfxLines.drawLine(mdl.Pos, marker);
            
            gfxPoints.color((input.mDown ? 1 : 0.7f), 1);
            gfxPoints.drawPoint(marker);


        }


        private void translationGizmo(string axis, basic.System3D mdl, _main.InputData input)
        {

            basic.Ray3D ray = view3D.screenRay(input.mpos);



            //vector to midpoint
            Vector3 v = (cam.Pos.Xyz - mdl.Pos.Xyz).Normalized();

            Vector3 n = mdl.Dir;
            if (axis == "y") n = mdl.Up;
            if (axis == "x") n = mdl.Right;

            // t is perpendicular to both the axis and the direction to the camera; h = n x t lies
            // with the axis in a plane roughly facing the camera, so the mouse ray meets it at a
            // useful angle.
            Vector3 t = Vector3.Cross(v, n);
            t.Normalize();

            Vector3 h = Vector3.Cross(n, t);

            basic.Plane3D lockplane = new basic.Plane3D(mdl.Pos, h);
            Vector4 planePoint = ngetPlanePoint(mdl.Pos,h, ray);

            basic.Plane3D pp = new basic.Plane3D(mdl.Pos, t);
            // Removes the t component, which leaves the point on the line through the model along
            // the axis; drag motion is then limited to that axis.
            planePoint = pp.surfaceProjection(planePoint);



            if (input.mClick) planePos = planePoint;


            if (input.mDown)
            {
                // Row3 of the matrix is written as the position, moved by the axis motion since
                // last frame.
                mdl.mat.Row3.Xyz = mdl.Pos.Xyz + (planePoint.Xyz - planePos.Xyz);
                planePos = planePoint;

            }
            



            gfxLines.color(1, 1);
            gfxLines.drawLine(new Vector4(mdl.Pos.Xyz + n, 1), new Vector4(mdl.Pos.Xyz - n, 1));

            gfxPoints.color((input.mDown ? 1 : 0.7f), 1);
            gfxPoints.drawPoint(planePoint);



        }




        private Vector4 getDiskPoint(Vector4 pos, Vector3 axis, basic.Ray3D ray)
        {

            basic.Plane3D plane = new basic.Plane3D(pos, axis);

            float f = plane.rayHit(ray);

            // When rayHit is negative, a point 1000 units along the ray is projected onto the
            // plane instead of taking a hit.
            Vector4 pp = f < 0 ? plane.surfaceProjection(ray.rayAt(1000)) : ray.rayAt(f);

            pp -= pos;
            // Only the direction from pos is kept, so the point always sits one unit from the
            // centre.
            pp.Xyz = pp.Xyz.Normalized();

            return pp;
        }


        private Vector4 ngetPlanePoint(Vector4 pos, Vector3 axis, basic.Ray3D ray)
        {


            basic.Plane3D plane = new basic.Plane3D(pos, axis);

            float f = plane.rayHit(ray);

            //not hit // return projection fromm mouse ray:
            if (f < 0)
            {
                return plane.surfaceProjection(ray.rayAt(1000));
            }

            //return hit pos
            return ray.rayAt(f);
        }



        public override void render(_main.HWRenderer renderer)
        {
            renderer.clearScreen(0.3f, true);


            //3D part:
            renderer.setViewport(view3D);
            renderer.drawLayer(gfxLines);            

            // Clearing depth after the lines makes the points draw over them.
            renderer.clearDepth();
            renderer.drawLayer(gfxPoints);


        }

    }
}
