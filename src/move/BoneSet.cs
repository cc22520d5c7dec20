/*
 * Drives a skeleton of point joints linked by bones with a simple velocity and constraint loop,
 * and blends it toward stored poses. Joints and bones are addressed by list index. A Pose stores
 * one position per joint and one direction per bone in that same order, so a pose matches only
 * while both lists keep the order they had when it was stored. updateCycle steps through a named
 * list of pose indices and runToPose adds velocity toward the current pose. update then moves the
 * joints, damps their velocity by lazyness and enforces bone lengths.
 */
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.io;

namespace OTK3.move
{
  internal class BoneSet
  {
    public System3D sys = new System3D(0f, 0f, 0f);
    public List<PhysComponent> joints = new List<PhysComponent>();
    public List<Bone> bones = new List<Bone>();
    public List<Pose> poses = new List<Pose>();
    public float lazyness = 0.9f;
    public float boneStiffness = 1f;
    public float transitionSpeed = 0.1f;
    public Dictionary<string, List<int>> cycles = new Dictionary<string, List<int>>();
    public List<int> currentCycle;
    public List<int> cycle;
    public float framesPerPose = 10f;
    public int currentPose = -1;
    private float t;

    /// <summary>
    /// Returns the new joint's index; killJoint shifts the index of every later joint down by one.
    /// </summary>
    public int addJoint(Vector4 p)
    {
      joints.Add(new PhysComponent(new System3D(p), 0.1f));
      return joints.Count - 1;
    }

    public Vector4 getPos(int id)
    {
      if (id >= 0 && id < joints.Count)
        return joints[id].sys.Pos;
      return new Vector4();
    }

    public void setPos(int id, Vector4 newPos)
    {
      if (id < 0 || id >= joints.Count)
        return;
      joints[id].sys.mat.Row3 = newPos;
    }

    /// <summary>
    /// Collects the affected bones first and removes them afterwards, so the bones list is not
    /// changed during the scan.
    /// </summary>
    public void killJoint(int id)
    {
      if (id < 0)
        return;
      List<Bone> boneList = new List<Bone>();
      PhysComponent joint = joints[id];
      for (int index = 0; index < bones.Count; ++index)
      {
        if (bones[index].v0 == joint || bones[index].v1 == joint)
          boneList.Add(bones[index]);
      }
      for (int index = 0; index < boneList.Count; ++index)
        bones.Remove(boneList[index]);
      joints.Remove(joint);
    }

    /// <summary>
    /// Adds either end to the joint list if it is missing.
    /// </summary>
    public void addBone(PhysComponent v0, PhysComponent v1)
    {
      if (!joints.Contains(v0))
        joints.Add(v0);
      if (!joints.Contains(v1))
        joints.Add(v1);
      bones.Add(new Bone(v0, v1));
    }

    /// <summary>
    /// Out-of-range indices are ignored.
    /// </summary>
    public void addBone(int id0, int id1)
    {
      int count = joints.Count;
      if (id0 <= -1 || id1 <= -1 || (id0 >= count || id1 >= count))
        return;
      PhysComponent v0 = joints[id0];
      PhysComponent v1 = joints[id1];
      bones.Add(new Bone(v0, v1));
    }

    public void killBone(Bone bone)
    {
      bones.Remove(bone);
    }

    /// <summary>
    /// Joint positions, rest lengths and stored pose positions are scaled by the same factor; bone
    /// directions and stored pose directions are left as they are.
    /// </summary>
    public void scale(float s)
    {
      for (int index = 0; index < joints.Count; ++index)
        joints[index].sys.mat.Row3.Xyz *= s;
      for (int index = 0; index < bones.Count; ++index)
        bones[index].dist *= s;
      for (int index1 = 0; index1 < poses.Count; ++index1)
      {
        for (int index2 = 0; index2 < poses[index1].joints.Count; ++index2)
          poses[index1].joints[index2] *= s;
      }
    }

    /// <summary>
    /// Stiffness is halved here and halved again inside adjustBone. With boneStiffness 1, each
    /// dynamic end therefore moves a quarter of the length error per call.
    /// </summary>
    public void update()
    {
      for (int index = 0; index < joints.Count; ++index)
      {
        PhysComponent joint = joints[index];
        if (joint.dynamic)
        {
          joint.sys.mat.Row3.Xyz += joint.velocity;
          joint.velocity *= lazyness;
        }
      }
      for (int index = 0; index < bones.Count; ++index)
        bones[index].adjustBone(boneStiffness * 0.5f);
    }

    /// <summary>
    /// The velocity gain is transitionSpeed times 0.1. With the default 0.1, each call adds 1
    /// percent of the remaining offset to the velocity, and bone directions blend 5 percent toward
    /// the pose. The pose lists are read by the current joint and bone indices.
    /// </summary>
    public void runToPose(Pose pose)
    {
      if (pose == null)
        return;
      for (int index = 0; index < joints.Count; ++index)
      {
        PhysComponent joint = joints[index];
        Vector3 v = (pose.joints[index] - joint.sys.mat.Row3).Xyz;
        v *= transitionSpeed * 0.1f;
        joint.velocity += v;
      }
      for (int index = 0; index < bones.Count; ++index)
        bones[index].fd = bones[index].fd * 0.95f + 0.05f * pose.directions[index];
    }

    public Pose storePose()
    {
      Pose pose = new Pose();
      for (int index = 0; index < joints.Count; ++index)
        pose.joints.Add(joints[index].sys.mat.Row3);
      for (int index = 0; index < bones.Count; ++index)
        pose.directions.Add(bones[index].fd);
      return pose;
    }

    /// <summary>
    /// Resets currentPose; an unknown name sets cycle to null, which stops updateCycle.
    /// </summary>
    public void setCycle(string name)
    {
      currentPose = -1;
      List<int> intList;
      if (cycles.TryGetValue(name, out intList))
        cycle = intList;
      else
        cycle = null;
    }

    /// <summary>
    /// Counts frames in t, wraps t at framesPerPose times the cycle length and uses entry t /
    /// framesPerPose. Example: with 10 frames per pose and 3 entries, t wraps at 30, and at t 25
    /// entry 2 is used. Switching cycles sets t to 0, and the same call then raises it to 1.
    /// </summary>
    public void updateCycle()
    {
      if (cycle != currentCycle)
        t = 0.0f;
      currentCycle = cycle;
      if (currentCycle == null)
        return;
      int count = cycle.Count;
      ++t;
      t %= framesPerPose * count;
      int index = (int) (t / framesPerPose);
      currentPose = cycle[index];
      if (index <= -1)
        return;
      runToPose(poses[currentPose]);
    }
  }
}
