/*
 * Skeleton snapshot: joint positions and bone directions, each in list order.
 */
using System.Collections.Generic;
using OpenTK;

namespace OTK3.move
{
  internal class Pose
  {
    public List<Vector4> joints = new List<Vector4>();
    public List<Vector3> directions = new List<Vector3>();
  }
}
