/*
 * A bone keeps the distance between two physics components and carries its own frame. rebuildBone
 * records the rest length from the current end positions. adjustBone then pulls the dynamic ends
 * toward that length and rebuilds sys: its Y axis runs along the bone, its Z axis comes from fd
 * and its origin is the midpoint.
 */
using OpenTK;
using OTK3.basic;

namespace OTK3.move
{
  internal class Bone
  {
    public OTK3.basic.System3D sys = new OTK3.basic.System3D(0f, 0f, 0f);
    public Vector4 r0;
    public Vector4 r1;
    public Vector3 initialDir;
    public Vector3 fd = new Vector3(1f, 0f, 0f);
    public PhysComponent v0;
    public PhysComponent v1;
    public float width = 0.5f;
    public float dist;
    public float oversize = 1f;

    public Bone(PhysComponent v0, PhysComponent v1)
    {
      this.v0 = v0;
      this.v1 = v1;
      rebuildBone();
    }

    public void rerollBone()
    {
      fd = sys.mat.Row2.Xyz;
    }

    public void rebuildBone()
    {
      fd = sys.mat.Row2.Xyz;
      r0 = v0.sys.mat.Row3;
      r1 = v1.sys.mat.Row3;
      initialDir = (r1 - r0).Xyz;
      dist = initialDir.Length;
      initialDir *= 1f / dist;
      adjustBone(1f);
    }

    /// <summary>
    /// Each dynamic end moves by half the length error times stiffness. Example: rest 2, current 3,
    /// stiffness 1 moves each end 0.5 inward, which restores length 2. Two cross products make fd
    /// square to the bone direction, keeping the frame orthogonal.
    /// </summary>
    public void adjustBone(float stiffness)
    {
      Vector3 vector3_1 = (v1.sys.mat.Row3 - v0.sys.mat.Row3).Xyz;
      float length = vector3_1.Length;
      vector3_1 *= 1f / length;
      Vector3 boneDir = vector3_1;
      float num = length - dist;
      vector3_1 *= num * stiffness * 0.5f;
      if (v0.dynamic)
        v0.sys.mat.Row3.Xyz += vector3_1;
      if (v1.dynamic)
        v1.sys.mat.Row3.Xyz -= vector3_1;
      fd.Normalize();
      Vector3 vector3_2 = Vector3.Cross(boneDir, fd);
      fd = Vector3.Cross(vector3_2, boneDir);
      sys.mat.Row0.Xyz = vector3_2;
      sys.mat.Row1.Xyz = boneDir;
      sys.mat.Row2.Xyz = fd;
      sys.mat.Row3 = (v0.sys.mat.Row3 + v1.sys.mat.Row3) * 0.5f;
    }
  }
}
