/*
 * A rigid body part whose pose is kept twice: lSys relative to a parent and tSys in scene space.
 * updateGlobals derives tSys and the joints' global positions from lSys and the parent, and stores
 * the parent's inverse in pInv. Every later change to tSys (pushAt, update, serialize) is written
 * back to lSys as tSys * pInv, so updateGlobals has to run first. Pushes either change tSys at
 * once or accumulate into accelerations that update turns into damped velocities.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OTK3.basic;
using OTK3.io;
using OTK3.sdf;

namespace OTK3.move
{
    internal class BodyPart
    {
        /// <summary>
        /// names and joints hold the same joint objects, and serialize writes joints.Count followed
        /// by the names entries, so both must stay in step; a duplicate name makes Dictionary.Add
        /// throw.
        /// </summary>
        public List<BodyJoint> joints = new List<BodyJoint>(); // joint translations in body-space (two can override the same pos..)

        public Dictionary<string, BodyJoint> names = new Dictionary<string, BodyJoint>();

        public bool fix; // if this body part is fixated on the ground..

        // a body has: sizes and joints..

        public float planeAngle;
        
        public System3D planeSys = new System3D(0, 0, 0); // body pose base.. 

        public System3D lSys;
        public System3D tSys; // dynamic transform for bodypart animation.. (through collisions)
        public Matrix4 tInv;
        public Matrix4 pInv;

        public Vector3 sizes; // ratios..

        public int pivotId;

        /// <summary>
        /// Rotation vectors store axis times angle; the v pair are velocities and the a pair
        /// accelerations, filled by pushAt and interpolateTo and consumed by update.
        /// </summary>
        public Vector3 vrotations;
        public Vector3 vtranslations;
        public Vector3 arotations;
        public Vector3 atranslations;
        
        public BodyPart(float x, float y, float z, float w, float h, float d, bool fix)
        {
            this.fix = fix;
            lSys = new System3D(x, y, z);
            tSys = lSys.clone();
            sizes = new Vector3(w, h, d);
        }

        public BodyPart(MemStream2 data)
        {
            fix = data.readBool();
            lSys = new System3D(0, 0, 0);
            lSys.mat = data.readMat(true);
            lSys.normalize();
            tSys = lSys.clone();
            sizes = data.readVec().Xyz;
            int k = data.readInt();
            for (int i = 0; i < k; i++)
            {
                string name = data.readString();
                BodyJoint joint = new BodyJoint(data);
                joints.Add(joint);
                names.Add(name, joint);
            }

            adjustPlane();
        }

        public void serialize(MemStream2 data)
        {
            data.writeBool(fix);
            // Refreshes lSys from the current global pose so a pose changed through tSys is saved
            // relative to the parent.
            lSys.mat = tSys.mat * pInv;
            data.writeMat(lSys.mat);
            data.writeVec(new Vector4(sizes, 0));
            data.writeInt(joints.Count);
            foreach (KeyValuePair<string, BodyJoint> bJ in names)
            {
                data.writeString(bJ.Key);
                bJ.Value.serialize(data);
            }
        }

        public BodyJoint addJoint(string name, float x, float y, float z)
        {
            BodyJoint bj = new BodyJoint(x, y, z);
            names.Add(name, bj);
            joints.Add(bj);
            return bj;
        }

        public void togglePivot()
        {
            // Cycles through the joints, e.g. with 3 joints pivotId 2 becomes 0; with no joints
            // the modulo throws DivideByZeroException.
            pivotId = (pivotId + 1) % joints.Count;
        }

        public BodyJoint pivot()
        {
            return joints[pivotId % joints.Count];
        }

        public void adjustPlane()
        {
            Vector3 mod = tSys.Pos.Xyz;
            planeSys.identity();

            // Only when the global X offset exceeds 0.01 is the plane aimed at the pivot joint,
            // which needs at least one joint; planeAngle is applied in either case.
            if (Math.Abs(mod.X) > 0.01f)
            {
                // align planeSys to pivot (angular to X)..
                Vector3 p = pivot().localPos.Xyz;
                planeSys.lookAt2(p);
                planeSys.steer(90.0f, 0.0f, 0.0f);
            }

            planeSys.steer(0.0f, planeAngle, 0.0f); // extra angle says how we end up after everything..
        }

        public void pushAt(Vector4 hitPos, Vector3 hitDir, bool rotate, bool translate, bool immediate)
        {
            if (hitDir.Length == 0)
            {
                return;
            }

            // Torque-like axis: lever arm from the part's origin crossed with the push direction (it
            // turns the arm toward the push); its length is used as the angle.
            Vector3 ray = hitPos.Xyz - tSys.Pos.Xyz;
            Vector3 axis = Vector3.Cross(ray, hitDir);
            // The cross product's length is |ray|·|hitDir|·sin of the angle between them, e.g. ray
            // (1,0,0) and hitDir (0,1,0) give axis (0,0,1) and angle 1.
            float angle = axis.Length;
            if (angle > 0 && rotate)
            {
                axis *= 1.0f / angle;

                if (immediate)
                {
                    // Translation is zeroed before the rotation and restored after it, so only
                    // orientation changes and the part keeps its position.
                    var p = tSys.Pos;
                    tSys.mat.Row3.Xyz *= 0;
                    tSys.rotateAxis(axis, angle, true);
                    tSys.mat.Row3 = p;
                    lSys.mat = tSys.mat * pInv;
                }
                else
                {
                    arotations += axis * angle;
                }
            }

            if (translate)
            {
                ray.Normalize();
                // cT is the cosine between lever arm and push: a push along the arm translates by
                // its full length, a push at right angles (cT 0) only rotates.
                float cT = Vector3.Dot(ray, hitDir.Normalized());
                if (immediate)
                {
                    tSys.mat.Row3.Xyz += Math.Abs(cT) * hitDir;
                    lSys.mat = tSys.mat * pInv;
                }
                else
                {
                    atranslations += Math.Abs(cT) * hitDir;
                }
            }
        }
        
        public void interpolateTo(System3D target, float amount)
        {
            // Each axis tip is pushed toward where the target's matching axis tip would be, a
            // tenth of the gap at a time, as rotation only and through the accelerations; the
            // position gap adds a tenth to atranslations.
            Vector3 a = tSys.Pos.Xyz + tSys.Right;
            Vector3 aTo = tSys.Pos.Xyz + target.Right - a;

            pushAt(new Vector4(a, 1), aTo * 0.1f, true, false, false);

            Vector3 u = tSys.Pos.Xyz + tSys.Up;
            Vector3 uTo = tSys.Pos.Xyz + target.Up - u;

            pushAt(new Vector4(u, 1), uTo * 0.1f, true, false, false);

            Vector3 f = tSys.Pos.Xyz + tSys.Dir;
            Vector3 fTo = tSys.Pos.Xyz + target.Dir - f;

            pushAt(new Vector4(f, 1), fTo * 0.1f, true, false, false);

            var l = (target.Pos.Xyz - tSys.Pos.Xyz) * 0.1f;
            atranslations += l;
        }

        // move forward..
        public void update(float acc, float vel, float dim)
        {
            // Accelerations scaled by acc are added to velocities, then velocities scaled by vel
            // move tSys; finally all four vectors are multiplied by dim, e.g. dim 0.9 keeps 90%
            // each step and dim 1 never decays them.
            vrotations += arotations * acc;
            vtranslations += atranslations * acc;
            float vr = vrotations.Length;
            if (vr > 0)
            {
                var p = tSys.Pos;
                tSys.mat.Row3.Xyz *= 0;
                tSys.rotateAxis(vrotations / vr, vr * vel, true);
                tSys.mat.Row3 = p;
            }

            tSys.mat.Row3.Xyz += vtranslations * vel;
            lSys.mat = tSys.mat * pInv;
            arotations *= dim;
            atranslations *= dim;
            vrotations *= dim;
            vtranslations *= dim;
        }

        public void updateGlobals(System3D parentSys)
        {
            pInv = parentSys.mat.Inverted();
            tSys.mat = lSys.mat * parentSys.mat; // local to global scene space transition..
            tInv = tSys.mat.Inverted();

            foreach (BodyJoint j in joints)
            {
                // localPos has w 1, so the joint gets the full transform including translation.
                j.globalPos = tSys.transform(j.localPos);
            }
        }

        // updates the rotational and translative forces of its targets..
        public void updateForces(float amount, bool solveRotations = true, bool solvePositions = true)
        {
            foreach (BodyJoint j in joints)
            {
                if (j.numTargets > 0)
                {
                    // Average of all targets minus the joint's own position, e.g. targets summing
                    // to (2,0,0) over 2 with the joint at the origin give (1,0,0); targets are not
                    // reset here, clearTargets does that.
                    var hitDir = j.globalTarget * 1.0f / j.numTargets - j.globalPos.Xyz;
                    pushAt(j.globalPos, hitDir * amount, solveRotations, solvePositions, true);
                }
            }
        }
    }
}
