/*
 * Keeps a set of named body parts joined at their joints, plus named poses that record each part's
 * local transform. Each part is held twice. The bones list gives solve and autoConnect their
 * order, and the parts dictionary gives lookup by name for connect, poses and serialization. The
 * stream constructor and serialize share one layout: a part count and name-plus-part records, then
 * a connection count with four names per connection, then each pose as a name, an entry count and
 * name-matrix pairs. solve repeatedly refreshes global positions against the root sys, rebuilds
 * connection targets and then updates the free parts.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.io;

namespace OTK3.move
{
  internal class BodySystem
  {
    /// <summary>
    /// Ordered list of parts. addBone and the stream constructor add every part both here and to
    /// parts, so both collections hold the same objects.
    /// </summary>
    public List<BodyPart> bones = new List<BodyPart>();
    /// <summary>
    /// Connections hold the two joint objects themselves rather than names; serialize gets the
    /// names back through findJointNames.
    /// </summary>
    public List<BodyConnection> connections = new List<BodyConnection>();
    public Dictionary<string, BodyPart> parts = new Dictionary<string, BodyPart>();
    /// <summary>
    /// Root transform passed to every part's updateGlobals and appended to stored poses in
    /// recreatePose; resetPosePivot folds it into a pose and then sets it to identity.
    /// </summary>
    public System3D sys = new System3D(0f, 0f, 0f);
    public BodyPart over;
    /// <summary>
    /// solve does not update this part, just as it does not update parts marked fix.
    /// </summary>
    public BodyPart sel;
    /// <summary>
    /// Maps a pose name to a map from part name to a stored local transform; filled by storePose or
    /// the stream constructor.
    /// </summary>
    public Dictionary<string, Dictionary<string, System3D>> poses = new Dictionary<string, Dictionary<string, System3D>>();

    public BodySystem()
    {
    }

    /// <summary>
    /// Reverse lookup by reference: scans every joint of every part for this exact object and
    /// reports its part and joint names. The casts to object make the comparison a reference check.
    /// With no match both outputs stay empty; if the object appears under several names, the last
    /// one scanned wins.
    /// </summary>
    private void findJointNames(BodyJoint joint, out string partName, out string jointName)
    {
      partName = "";
      jointName = "";
      foreach (KeyValuePair<string, BodyPart> keyValuePair in parts)
      {
        foreach (KeyValuePair<string, BodyJoint> name in keyValuePair.Value.names)
        {
          if ((object) joint == (object) name.Value)
          {
            partName = keyValuePair.Key;
            jointName = name.Key;
          }
        }
      }
    }

    /// <summary>
    /// Reads fields in the same order serialize writes them. Connections are resolved by name
    /// through connect, which works because all parts are read first. A duplicate part or pose name
    /// throws from Dictionary.Add, and a connection naming an unknown part or joint throws
    /// KeyNotFoundException inside connect.
    /// </summary>
    public BodySystem(MemStream2 data)
    {
      
      sys = new System3D(0f,0f,0f);
      int num = data.readInt();
      Console.WriteLine("bones: " + num.ToString());
      for (int index = 0; index < num; ++index)
      {
        // Each part record is its name followed by that part's own serialized data.
        string str = data.readString();
        Console.WriteLine(str);
        BodyPart item = new BodyPart(data);
        bones.Add(item);
        parts.Add(str, item);
      }
      int num2 = data.readInt();
      Console.WriteLine("connections: " + num2.ToString());
      for (int index = 0; index < num2; ++index)
      {
        string partName1 = data.readString();
        string jointName1 = data.readString();
        string partName2 = data.readString();
        string jointName2 = data.readString();
        connect(partName1, jointName1, partName2, jointName2);
      }
      int num3 = data.readInt();
      Console.WriteLine("poses: " + num3.ToString());
      for (int index1 = 0; index1 < num3; ++index1)
      {
        string key = data.readString();
        int num4 = data.readInt();
        Dictionary<string, System3D> dictionary = new Dictionary<string, System3D>();
        for (int index2 = 0; index2 < num4; ++index2)
        {
          string key2 = data.readString();
          System3D system3D = new System3D(0f, 0f, 0f);
          // Pose matrices are normalized as they are read; serialize writes the stored matrix
          // unchanged.
          system3D.mat = data.readMat();
          system3D.normalize();
          dictionary.Add(key2, system3D);
        }
        poses.Add(key, dictionary);
      }
    }

    /// <summary>
    /// Writes bones.Count as the part count but writes the records by iterating parts, so the
    /// stream only reads back if both collections hold the same entries. Joints are written as part
    /// and joint names, looked up from the joint objects.
    /// </summary>
    public void serialize(MemStream2 data)
    {
      data.writeInt(bones.Count);
      foreach (KeyValuePair<string, BodyPart> part in parts)
      {
        data.writeString(part.Key);
        part.Value.serialize(data);
      }
      data.writeInt(connections.Count);
      foreach (BodyConnection connection in connections)
      {
        string partName;
        string jointName;
        // Each lookup scans all parts and joints, so writing costs one full scan for each end of
        // each connection.
        findJointNames(connection.a, out partName, out jointName);
        data.writeString(partName);
        data.writeString(jointName);
        findJointNames(connection.b, out partName, out jointName);
        data.writeString(partName);
        data.writeString(jointName);
      }
      data.writeInt(poses.Count);
      foreach (KeyValuePair<string, Dictionary<string, System3D>> pose in poses)
      {
        data.writeString(pose.Key);
        data.writeInt(pose.Value.Count);
        foreach (KeyValuePair<string, System3D> keyValuePair in pose.Value)
        {
          data.writeString(keyValuePair.Key);
          data.writeMat(keyValuePair.Value.mat);
        }
      }
    }

    /// <summary>
    /// Rebuilds all connections from geometry. It refreshes global positions, then compares every
    /// joint of every part with every joint of every other part, and connects pairs that lie closer
    /// than 0.001. Each pair of parts is visited in both orders, so both key orders are recorded
    /// and each joint pair is connected once. Example: arm|wrist|hand|wrist is connected on the
    /// first visit, and its reverse key blocks the second.
    /// </summary>
    public void autoConnect()
    {
      connections.Clear();
      Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
      foreach (BodyPart bone in bones)
        bone.updateGlobals(sys);
      foreach (KeyValuePair<string, BodyPart> part1 in parts)
      {
        foreach (KeyValuePair<string, BodyPart> part2 in parts)
        {
          if (part1.Key != part2.Key)
          {
            BodyPart bodyPart1 = part1.Value;
            BodyPart bodyPart2 = part2.Value;
            foreach (KeyValuePair<string, BodyJoint> name1 in bodyPart1.names)
            {
              foreach (KeyValuePair<string, BodyJoint> name2 in bodyPart2.names)
              {
                Vector3 xyz = name1.Value.globalPos.Xyz - name2.Value.globalPos.Xyz;
                string key1 = part1.Key + "|" + name1.Key + "|" + part2.Key + "|" + name2.Key;
                string key2 = part2.Key + "|" + name2.Key + "|" + part1.Key + "|" + name1.Key;
                // Only the xyz difference is measured, so the w components of the global positions
                // play no part.
                if ((double) xyz.Length < 1.0 / 1000.0 && !dictionary.ContainsKey(key1) && !dictionary.ContainsKey(key2))
                {
                  dictionary.Add(key1, true);
                  dictionary.Add(key2, true);
                  Console.WriteLine(key1);
                  connect(part1.Key, name1.Key, part2.Key, name2.Key);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Empties the part and connection collections only; poses, sys, over and sel are left as they
    /// are.
    /// </summary>
    public void clear()
    {
      bones.Clear();
      connections.Clear();
      parts.Clear();
    }

    /// <summary>
    /// Adds to parts before bones, so a duplicate name throws before the list changes and the two
    /// collections stay in step.
    /// </summary>
    public BodyPart addBone(
      string partName,
      float x,
      float y,
      float z,
      float w,
      float h,
      float d,
      bool fix = false)
    {
      BodyPart part = new BodyPart(x, y, z, w, h, d, fix);
      parts.Add(partName, part);
      bones.Add(part);
      return part;
    }

    /// <summary>
    /// An unknown name is ignored.
    /// </summary>
    public void adjustBone(string name)
    {
      BodyPart bodyPart;
      if (!parts.TryGetValue(name, out bodyPart))
        return;
      bodyPart.adjustPlane();
    }

    /// <summary>
    /// Adds a joint to a named part; an unknown part name is ignored. With testConnections it only
    /// prints the joints whose current globalPos exactly equals the given coordinates and creates
    /// no connection. Exact float equality means that only identical values match.
    /// </summary>
    public void addJoint(string partName, string jointName, float x, float y, float z, bool testConnections = false)
    {
      BodyPart bodyPart;
      if (!parts.TryGetValue(partName, out bodyPart))
        return;
      bodyPart.addJoint(jointName, x, y, z);
      
      // determine candidates for connection
      if (testConnections)
      {
      foreach (BodyPart bone in bones)
      {
        foreach (KeyValuePair<string, BodyJoint> name in bone.names)
        {
          BodyJoint bodyJoint = name.Value;
          Console.WriteLine(bodyJoint.globalPos.X.ToString() + " " + x.ToString());
          if ((double) bodyJoint.globalPos.X == (double) x && (double) bodyJoint.globalPos.Y == (double) y && (double) bodyJoint.globalPos.Z == (double) z)
            Console.WriteLine("found connection " + name.Key);
        }
      }
      }
    }

    /// <summary>
    /// Uses the dictionary indexers, so an unknown part or joint name throws KeyNotFoundException.
    /// There is no duplicate check, so connecting the same pair twice stores two connections.
    /// </summary>
    public void connect(string part1, string joint1, string part2, string joint2)
    {
      connections.Add(new BodyConnection(parts[part1].names[joint1], parts[part2].names[joint2]));
    }

    /// <summary>
    /// With steps of zero it refreshes globals and targets without updating any part; a negative
    /// count does nothing at all. In each step every connection's targets are cleared before any
    /// connection activates its own, and only then do the parts update at the given speed.
    /// </summary>
    public void solve(int steps, float speed)
    {
      if (steps == 0)
      {
        foreach (BodyPart bone in bones)
          bone.updateGlobals(sys);
        foreach (BodyConnection connection in connections)
          connection.clearTargets();
        foreach (BodyConnection connection in connections)
          connection.activateTargets();
      }
      for (int index = 0; index < steps; ++index)
      {
        foreach (BodyPart bone in bones)
          bone.updateGlobals(sys);
        foreach (BodyConnection connection in connections)
          connection.clearTargets();
        foreach (BodyConnection connection in connections)
          connection.activateTargets();
        foreach (BodyPart bone in bones)
        {
          // The selected part and fixed parts are skipped, so only the other parts are updated.
          if (bone != sel && !bone.fix)
            bone.updateForces(speed);
        }
      }
    }

    /// <summary>
    /// Reuses an existing pose of the same name by clearing it, or else creates a new one, and then
    /// stores a clone of each part's lSys under the part's name.
    /// </summary>
    public void storePose(string name)
    {
      Dictionary<string, System3D> dictionary;
      if (poses.TryGetValue(name, out dictionary))
        dictionary.Clear();
      else
      {
        dictionary = new Dictionary<string, System3D>();
        poses.Add(name, dictionary);
      }
      foreach (KeyValuePair<string, BodyPart> part in parts)
        dictionary.Add(part.Key, part.Value.lSys.clone());
    }

    /// <summary>
    /// Pose entries whose part no longer exists are skipped, and so is an unknown pose name. For
    /// each other entry, a clone of the stored transform has the root sys appended and is passed to
    /// the part's interpolateTo with amount.
    /// </summary>
    public void recreatePose(string name, float amount)
    {
      Dictionary<string, System3D> dictionary;
      if (!poses.TryGetValue(name, out dictionary))
        return;
      foreach (KeyValuePair<string, System3D> keyValuePair in dictionary)
      {
        if (parts.ContainsKey(keyValuePair.Key))
        {
          // The local sys hides the field, so the next line uses this.sys for the root transform;
          // append works on the clone, not on the stored entry.
          System3D sys = keyValuePair.Value.clone();
          sys.append(this.sys);
          parts[keyValuePair.Key].interpolateTo(sys, amount);
        }
      }
    }

    /// <summary>
    /// Multiplies each matrix of the named pose on the right by the current root matrix, then
    /// resets the root to identity, which moves the root offset into the pose's own matrices.
    /// </summary>
    public void resetPosePivot(string name)
    {
      Dictionary<string, System3D> dictionary;
      if (!poses.TryGetValue(name, out dictionary))
        return;
      Matrix4 mat = sys.mat;
      foreach (KeyValuePair<string, System3D> keyValuePair in dictionary)
        keyValuePair.Value.mat *= mat;
      sys.identity();
    }
  }
}
