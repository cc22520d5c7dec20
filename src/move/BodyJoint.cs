/*
 * Holds a body point in local coordinates, its transformed global position, and a running sum and
 * count of target positions that BodyPart.updateForces averages into a push.
 */
using OpenTK;
using OTK3.io;

namespace OTK3.move
{
    internal class BodyJoint
    {
        public Vector4 localPos;

        public Vector4 globalPos;

        public Vector3 globalTarget;
        public int numTargets;

        public BodyJoint(float x, float y, float z)
        {
            localPos = new Vector4(x, y, z, 1);
            globalPos = new Vector4(0, 0, 0, 0);
        }

        public BodyJoint(MemStream2 data)
        {
            // Only localPos is read; globalPos stays zero until BodyPart.updateGlobals sets it.
            localPos = data.readVec();
        }

        public void serialize(MemStream2 data)
        {
            data.writeVec(localPos);
        }

        // used to average acceleration..
        public void addTarget(Vector4 globalPos)
        {
            globalTarget += globalPos.Xyz;
            numTargets++;
        }
    }
}
