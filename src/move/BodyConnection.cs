/*
 * Pairs two joints so each pulls toward the other: clearTargets resets both accumulators, then
 * activateTargets adds each joint's global position to the other's target sum and count.
 */
using OpenTK;

namespace OTK3.move
{
    internal class BodyConnection
    {
        public BodyJoint a;
        public BodyJoint b;

        public BodyConnection(BodyJoint a, BodyJoint b)
        {
            this.a = a;
            this.b = b;
        }

        public void clearTargets()
        {
            a.globalTarget = new Vector3();
            a.numTargets = 0;
            b.globalTarget = new Vector3();
            b.numTargets = 0;
        }

        public void activateTargets()
        {
            a.addTarget(b.globalPos);
            b.addTarget(a.globalPos);
        }
    }
}
