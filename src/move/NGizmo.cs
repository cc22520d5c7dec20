/*
 * Editor handle that rotates, moves or scales an object's transform from mouse rays and draws its
 * own guides. update takes a snapshot, sys0, of the transform and of the object's radii after
 * xchange, on a flip, and on a click or global-up. Each drag result is then rebuilt from that
 * snapshot rather than from the previous frame. gizmoDir picks which axis of the snapshot rotation
 * uses. The type string chooses doRotate, doMove or doScale, which write to the caller's sys or to
 * the object's radii.
 */
using System;
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.sdf;

namespace OTK3.move
{
  internal class NGizmo
  {
    /// <summary>
    /// Cycles through 0, 1 and 2 on each flip. At 0 the axis is the snapshot's own Dir; at 1 and 2
    /// it is steered 90 degrees first.
    /// </summary>
    private int gizmoDir;
    private System3D sys;
    /// <summary>
    /// Used to pick points on the rotation ring; doRotate resets its radius and frame on every
    /// call.
    /// </summary>
    private sdfTorus rTorus = new sdfTorus(1f, 0.0f);
    private System3D axisSys = new System3D(0.0f, 0.0f, 0.0f);
    private System3D sys0;
    private Ray3D ray0;
    private Vector3 radii0;
    private Vector3 ps;
    private Vector3 center;
    private Vector3 axis;
    private Plane3D pRayPlane;
    private Plane3D pCamPlane;
    private Plane3D pAxisPlane;
    /// <summary>
    /// Starts true so that the first update takes a snapshot.
    /// </summary>
    private bool chg = true;

    public void xchange()
    {
      chg = true;
    }

    private Plane3D workPlane;
    private System3D wpln;

    /// <summary>
    /// Stores the inputs for the do methods and refreshes the snapshot on the events listed. It
    /// then builds the axis frame and three planes through the snapshot centre: one facing the ray
    /// origin, one facing the camera and one aligned with axisSys.
    /// </summary>
    public void update(Plane3D workPlane, System3D wpln, string type, System3D sys, EditorState state, HWLayer target)
    {
      this.sys = sys;
      this.workPlane = workPlane;
      this.wpln = wpln;
      if (chg)
      {
        sys0 = sys.clone();
        radii0 = state.obj.sdf.radii;
        chg = false;
      }
      if (sys0 == null)
        sys0 = sys.clone();
      if (state.flip)
      {
        ++gizmoDir;
        gizmoDir %= 3;
        sys0 = sys.clone();
        ray0 = state.ray.clone();
        if (state.obj != null)
          radii0 = state.obj.sdf.radii;
        Console.WriteLine("flip " + gizmoDir.ToString());
      }
      if (state.click || state.globalUp)
      {
        sys0 = sys.clone();
        ray0 = state.ray.clone();
        if (state.obj != null)
          radii0 = state.obj.sdf.radii;
      }
      center = sys0.Pos.Xyz;
      axisSys.copyFrom(sys0);
      if (gizmoDir == 1)
        axisSys.steer(0.0f, 90f, 0.0f);
      if (gizmoDir == 2)
        axisSys.steer(90f, 0.0f, 0.0f);
      axis = axisSys.Dir;
      pRayPlane = new Plane3D(center, (state.ray.pos.Xyz - center).Normalized());
      pCamPlane = new Plane3D(center, state.camSys.Dir);
      pAxisPlane = new Plane3D(axisSys);
      target.color(1f, 0.0f, 0.0f, 1f);
      if (type == "rotate")
        doRotate(state, target);
      if (type == "move")
        doMove(state, target);
      if (type == "scale")
        doScale(state, target);
    }

    /// <summary>
    /// facing is positive when the ray heads toward the ring plane from either side. In that case,
    /// the torus radius shrinks to the ray's hit distance on that plane, capped at 1. circlePos is
    /// the unit direction from the centre to the torus hit, within the ring plane. When facing is
    /// negative, its part along the view direction inside that plane is mirrored.
    /// </summary>
    private void doRotate(EditorState state, HWLayer target)
    {
      float torusRadius = 1f;
      float facing = Vector3.Dot(state.ray.dir, axis) * -Vector3.Dot(state.ray.pos.Xyz - center, axis);
      Vector4 p;
      if ((double) facing > 0.0 && pAxisPlane.rayHit(state.ray, out p))
        torusRadius = Math.Min((p.Xyz - center).Length, torusRadius);
      rTorus.r0 = torusRadius;
      rTorus.sys = axisSys.clone();
      rTorus.dirty = true;
      Vector3 circlePos = getCirclePosProjected(state.ray, center, axis);
      
      if ((double) facing < 0.0)
      {
        Vector3 normalized = projectOnto(state.ray.dir, axis).Normalized();
        float alongView = Vector3.Dot(circlePos, normalized);
        circlePos -= alongView * normalized * 2f;
      }
      if (state.click)
        ps = circlePos;
      target.color(1f, 0.0f, 0.0f, 1f);
      target.drawCircleAligned(axisSys, 1f, 1f, 40f);
      target.drawLine(center + axis, center - axis);
      if (state.lDown)
      {
        drawPoint(target, ps + center);
        drawPoint(target, circlePos + center);
        // Both vectors are unit length, so this is the cosine of the turn. Example: a quarter turn
        // gives 0 and val 90, made negative when the cross product points against the axis. Values
        // of exactly 1 or -1 leave the transform unchanged.
        float cosAngle = Vector3.Dot(ps, circlePos);
        if ((double) cosAngle > -1.0 && (double) cosAngle < 1.0)
        {
          float val = (float) (Math.Acos(cosAngle) / Math.PI * 180.0);
          if ((double) Vector3.Dot(Vector3.Cross(ps, circlePos), axis) < 0.0)
            val *= -1f;
          // Restoring the snapshot first makes val an absolute angle from where the drag began.
          sys.copyFrom(sys0);
          if (gizmoDir == 0)
            sys.steer(0.0f, 0.0f, val);
          if (gizmoDir == 1)
            sys.steer(val, 0.0f, 0.0f);
          if (gizmoDir == 2)
            sys.steer(0.0f, -val, 0.0f);
        }
      }
    }

    /// <summary>
    /// If the press ray, state.ray0, points at the centre, the drag runs along the work plane
    /// normal, measured on pRayPlane. Otherwise, if the press ray hits the work plane, the drag
    /// moves within that plane by the difference between the press hit and the current hit. With no
    /// button down, move1 stays zero and sys returns to the snapshot centre.
    /// </summary>
    private void doMove(EditorState state, HWLayer target)
    {
      float radius = 1f;
      Vector3 currPos;
      currPos = workPlane.surfaceProjection(center).Xyz;
      Vector3 move1;
      move1 = new Vector3();
       bool normalMove = this.rayCompare(state.ray0, this.center);
      // handle angled move cursor
      bool planeMove = false;
      Vector4 p1;
      p1 = new Vector4();
      if (!normalMove && workPlane.rayHit(state.ray0, out p1))
      {
        Vector3.Distance(currPos, p1.Xyz);
        planeMove = true;
      }
      if (planeMove)
        normalMove = false;
      if (state.lDown)
      {
        Vector4 p2;
        if (planeMove && workPlane.rayHit(state.ray, out p2))
          move1 = p2.Xyz - p1.Xyz;
        Vector4 p3;
        // p1 is overwritten here with the press ray's hit on pRayPlane.
        if (normalMove && pRayPlane.rayHit(state.ray0, out p1) && pRayPlane.rayHit(state.ray, out p3))
        {
          Vector3 v = p3.Xyz - p1.Xyz;
          move1 = workPlane.normal * Vector3.Dot(v, workPlane.normal);
        }
      }
      // Draws a circle at the new position's projection on the work plane and a line up to the
      // position; white marks the active mode.
      Vector3 newPos = center + move1;
      Vector3 planePos = workPlane.surfaceProjection(newPos).Xyz;
      System3D circleSys = wpln.clone();
      circleSys.setTo(planePos);
      if (planeMove)
      {
        target.color(1f, 1f, 1f, 1f);
      }
      target.drawCircleAligned(circleSys, radius, radius);
      target.color(1f, 0.0f, 0.0f, 1f);
      if (normalMove)
        target.color(1f, 1f, 1f, 1f);
      target.drawLine(planePos, newPos);
      drawPoint(target, newPos);
      drawPoint(target, planePos);
      sys.setTo(newPos);
    }

    /// <summary>
    /// Each handle sits at the centre plus its axis times the snapshot radius; X uses the negated
    /// Right. For capsule, cylinder, cone and pyramid, X and Z are tied. A changed X is copied to
    /// Z, otherwise a changed Z is copied to X, so X wins if both change.
    /// </summary>
    private void doScale(EditorState state, HWLayer target)
    {
      float x = scaleAxis(-sys0.Right, radii0.X, state, target);
      float y = scaleAxis(sys0.Up, radii0.Y, state, target);
      float z = scaleAxis(sys0.Dir, radii0.Z, state, target);
      sdfType type = state.obj.sdf.type;
      if (type == sdfType.CAPSULE || type == sdfType.CYLINDER || (type == sdfType.CONE || type == sdfType.PYRAMID))
      {
        if ((double) x != (double) radii0.X)
          z = x;
        if ((double) z != (double) radii0.Z)
          x = z;
      }
      state.obj.sdf.radii.X = x;
      state.obj.sdf.radii.Y = y;
      state.obj.sdf.radii.Z = z;
    }

    /// <summary>
    /// Only a drag whose press ray pointed at this handle changes the result. rayDist of the axis
    /// ray against the press and current rays gives two points whose difference moves the handle.
    /// Half of that shift along the axis is added to the radius, and the centre moves by the same
    /// half, so the opposite face stays put. Example: radius 1 dragged 0.4 outward gives shift 0.2,
    /// radius 1.2 and the far face still at -1. A negative radius is flipped to positive.
    /// </summary>
    private float scaleAxis(Vector3 axis, float rad0, EditorState state, HWLayer target)
    {
      float rad = rad0;
      Vector3 newCenter = center;
      Vector3 handlePos = center + axis * rad0;
      bool grabbed = rayCompare(state.ray0, handlePos);
      target.color(1f, 0.0f, 0.0f, 1f);
      if (grabbed)
      {
        if (state.lDown)
        {
          Ray3D ray0 = new Ray3D(center, axis);
          Vector3 startOnAxis = ray0.rayDist(state.ray0).Xyz;
          Vector3 currOnAxis = ray0.rayDist(state.ray).Xyz;
          Vector3 v = handlePos + (currOnAxis - startOnAxis);
          float shift = (Vector3.Dot(v - center, axis) - rad0) * 0.5f;
          rad = rad0 + shift;
          float sign = 1f;
          if ((double) rad < 0.0)
            sign = -1f;
          rad *= sign;
          Vector3 offset = axis * shift;
          newCenter = center + offset;
          drawPoint(target, v);
          state.obj.meshDirty = true;
          sys.setTo(newCenter);
        }
        target.color(1f, 1f, 1f, 1f);
      }
      drawPoint(target, handlePos);
      return rad;
    }

    private void xxrotate(System3D inSys, Ray3D rayMouse, HWLayer target, bool click, bool down, bool globalUp)
    {
    }

    public void move(System3D inSys, Ray3D rayMouse, HWLayer target, bool click, bool down, bool globalUp)
    {
    }

    private void drawPoint(HWLayer target, Vector3 pos, float t = 0.05f)
    {
      target.drawBox(new System3D(pos), t, t, t, target.col);
    }

    /// <summary>
    /// True when the ray direction and the direction to v have a dot product above 1 minus
    /// tolerance; with 0.001, for unit vectors, that is within about 2.6 degrees.
    /// </summary>
    private bool rayCompare(Ray3D ray, Vector3 v, float tolerance = 0.001f)
    {
      Vector3 normalized = (v - ray.pos.Xyz).Normalized();
      return (double) Vector3.Dot(ray.dir, normalized) > 1.0 - (double) tolerance;
    }

    private Vector3 getCirclePosProjected(Ray3D ray, Vector3 origin, Vector3 axis)
    {
      Vector3 xyz = testTorus(rTorus, ray).Xyz;
      Vector3 v = projectOnto(xyz - origin, axis);
      v.Normalize();
      return v;
    }

    /// <summary>
    /// The value from rayDist is multiplied by reach to get the parameter passed to rayAt.
    /// </summary>
    private Vector4 testTorus(sdfTorus torus, Ray3D ray)
    {
      float reach = 100f;
      return ray.rayAt(torus.rayDist(ray, reach) * reach);
    }

    /// <summary>
    /// Removes v's component along planeNormal, which is exact for a unit normal. Example: v
    /// (1,2,3) with normal (0,0,1) gives (1,2,0).
    /// </summary>
    private Vector3 projectOnto(Vector3 v, Vector3 planeNormal)
    {
      float num = Vector3.Dot(v, planeNormal);
      return v - planeNormal * num;
    }
  }
}
