/*
 * Moves a camera transform from six-axis steering input and mouse data, with modes for orbiting a
 * pivot or turning an object in front of it.
 */
using OpenTK;
using OpenTK.Input;
using OTK3._main;
using OTK3.basic;

namespace OTK3.move
{
  internal class FlyCam
  {
    public bool panWithSpace;
    private bool seekPivot;
    public OTK3.basic.System3D sys;
    public Steer steer = new Steer(InputType.SIXDOF);
    public Vector4 pivot;
    public float pivotDist = 20f;

    public FlyCam(float x, float y, float z)
    {
      sys = new OTK3.basic.System3D(x, y, z);
    }

    /// <summary>
    /// Speed is scaled by elapsed times 60, so elapsed 1/30 doubles the step. Moving by d along
    /// local Z before steering and back by -d afterwards makes the rotation pivot about a point d
    /// ahead.
    /// </summary>
    public void update(bool focus, InputData input, float speed = 0.1f, float d = 0f)
    {
      speed *= (float) input.elapsed * 60f;
      steer.dim(0.5f, 0.5f, 1f);
      if (focus)
        steer.update(input, InputType.SIXDOF);
      sys.move(0.0f, 0.0f, d);
      if (focus)
      {
        if (!panWithSpace || input.keys[Key.Space])
          sys.uprightSteer(steer.rotations.X, steer.rotations.Y);
        steer.moves.Z += input.mWheel * 3f;
      }
      sys.move(steer.moves * speed);
      sys.move(0.0f, 0.0f, -d);
    }
    public void objDolly(bool focus, InputData input, OTK3.basic.System3D objSys)
    {
      objSys.rotateAxis(sys.Right, input.mSpeed.Y * 0.01f, true);
      objSys.rotateAxis(sys.Up, input.mSpeed.X * 0.01f, true);
      sys.move(0.0f, 0.0f, input.mWheel);
    }

    /// <summary>
    /// Keeps the offset from the pivot, steers at the pivot, and scales the offset by 0.1 per wheel
    /// unit. It then turns the offset by the old inverse times the new matrix and sets the camera
    /// at the pivot plus that offset. A double click turns pivot seeking on; a click turns it off.
    /// </summary>
    public void dolly(bool focus, InputData input)
    {
      if (input.mClick)
        seekPivot = false;
      if (input.mNumClicks == 2)
        seekPivot = true;
      Vector4 vector4 = sys.Pos - pivot;
      vector4.W = 0.0f;
      if (seekPivot)
        sys.seek(pivot, 15f, true);
      Matrix4 matrix4 = sys.mat.Inverted();
      sys.setTo(pivot.Xyz);
      update(focus, input, 0.1f);
      vector4 -= vector4 * (0.1f * input.mWheel);
      vector4 = vector4 * matrix4 * sys.mat;
      sys.setTo(pivot.Xyz + vector4.Xyz);
    }
  }
}
