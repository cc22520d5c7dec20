/*
 * Per-entity gameplay record kept in BasicShooter's dynamics list beside each physics hull. Only
 * the name comes from the constructor; the rest starts at defaults such as life 1, state "idle"
 * and tDist float.MaxValue until other code changes them.
 */
using OpenTK;
using OTK3.basic;
using OTK3.math;
using OTK3.move;
using OTK3.sdf;

namespace OTK3._apps.action_2023
{
    class DynObject
    {
        public string name = "";

        public float life = 1; //expires
        public float speed = 1;
        public float rotate = 1;

        //hacky strategy simulation
        public string state = "idle";
        public float stateTimeout = 0;
        public float stateTime = 0;
        public Vector3 targetPos;
        public float tDist = float.MaxValue;
        public Vector3 targetDir;
        public Vector3 basePos;
        public float endSearch = 0;
        public Vector3 color = new Vector3(1, 1, 1);
        public float reload;

        public DynObject(string name)
        {
            this.name = name;
        }
    }
}
