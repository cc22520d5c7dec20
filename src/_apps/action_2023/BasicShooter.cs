/*
 * Holds the state of a small shooter built on an entity-component world. Physics hulls, dynamic
 * objects and bullets are component lists registered with ECSWorld, and sdf unions hold the
 * geometry used by both hulls and ray tests. init creates the player hull, a static hull for
 * sdfSolids and a non-solid reporting hull for triggers. Each frame, callers steer with physSteer
 * or freeCam and may call tryShoot. Then run tests all hulls, turns collisions against dynamic
 * hulls into enter, touching and leave messages, updates the world and places the camera on the
 * player.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.logics;
using OTK3.math;
using OTK3.move;
using OTK3.sdf;
using OTK3.shader;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace OTK3._apps.action_2023
{
    class BasicShooter
    {
        public ECSWorld world;
        public ECSPhysLoop physLoop;
        public ComponentList<DynObject> dynamics;
        public ComponentList<Bullet> bullets;
        public uint playerId;
        /// <summary>
        /// Shot results and collision messages are appended here during tryShoot and run; nothing
        /// in this class removes them.
        /// </summary>
        public List<Message> messages;

        public sdfUnion sdfSolids;          //physical solid walls etc
        public sdfUnion sdfIllusionals;     //illusionary things, e.g. a glass door
        public sdfUnion sdfDynamics;        //player & other entities, mostly solids
        public sdfUnion triggers;
      
        public sdfUnion all;                //sdfSolids|sdfDynamics, e.g. trace

        //cam / hand position
        public System3D cam;
        /// <summary>
        /// Taken from the player hull's sys in init and physSteer; run copies it into cam every
        /// step.
        /// </summary>
        public System3D playerSys;

        public Steer steer;


        public BasicShooter()
        {
            init();
        }

        private double ti = 0;

        /// <summary>
        /// The component lists must exist before ECSWorld is built from them. all is created after
        /// the unions it combines.
        /// </summary>
        public void init()
        {
            //some gamecomponents
            physLoop = new ECSPhysLoop();
            dynamics = new ComponentList<DynObject>("");
            bullets = new ComponentList<Bullet>("");

            //world, messaging
            world = new ECSWorld(
                new cList[] { physLoop.hulls, dynamics, bullets }
                );
            messages = new List<Message>();

            //grids of sdfs aka simple static worldspace for the tracer
            sdfSolids = new sdfUnion();
            sdfIllusionals = new sdfUnion();
            sdfDynamics = new sdfUnion();
            triggers = new sdfUnion();
            cam = new System3D();
            steer = new Steer(InputType.SIXDOF);


            //player
            playerId = world.newEntity();

            PhysComponent ph;
            // The player hull starts at (1000, 0, 1000) with radius 0.6, reports collisions, uses
            // sweep testing and has gFac 2, where full-physics dynamics get 1.
            ph = new PhysComponent(new System3D(1000, 0, 1000), 0.6f, true);
            ph.report = true;
            ph.gFac = 2;
            ph.sweepTest = true;
            physLoop.hulls.addFor(playerId, ph);

            DynObject dyn;
            dyn = new DynObject("player");
            dynamics.addFor(playerId, dyn);
            

            playerSys = ph.sys;

            //static compounds for raytracing etc
            all = new sdfUnion(new SDF[] { sdfSolids, sdfDynamics });

            uint id;

            //solids
            id = world.newEntity();
            ph = new PhysComponent(new System3D(0, 0, 0), -1);
            // The level hull takes its shape from the sdfSolids union, not from a radius.
            ph.sdfStatic = sdfSolids;
            sdfSolids.key = "level solids";
            ph.rigidity = 0.7f;
            physLoop.hulls.addFor(id, ph);

            //triggers
            id = world.newEntity();
            ph = new PhysComponent(new System3D(0, 0, 0), -1);
            ph.sdfStatic = triggers;
            triggers.key = "triggers";
            // The triggers hull is set non-solid with reporting on.
            ph.solid = false;
            ph.report = true;
            physLoop.hulls.addFor(id, ph);
        }

        //push an object into the system
        public DynObject addDynamic(string name, System3D sys, float rad, sdfPrimitive sdf, bool report, bool fullPhysics)
        {
            // Creates a new entity carrying both a physics hull, shaped by sdf, and a DynObject,
            // and returns the DynObject.
            uint id = world.newEntity();
            PhysComponent ph = new PhysComponent(sys, rad, true);
            ph.sdfStatic = sdf;
            DynObject dyn = new DynObject(name);

            // Both branches set solid to true and report from the caller; only gravity, dynamics, sweep
            // testing and life differ.
            if (fullPhysics)
            {
                ph.solid = true;
                ph.report = report;
                ph.gFac = 1;
                ph.sweepTest = true;
            }
            else
            {
                ph.solid = true;
                ph.report = report;
                ph.gravity = false;
                ph.dynamic = false;
                ph.sweepTest = false;
                // Non-physics entries get life -1 instead of the default 1.
                dyn.life = -1;
            }

            physLoop.hulls.addFor(id, ph);
            dynamics.addFor(id, dyn);
            return dyn;

        }

        /// <summary>
        /// Casts a 1000-unit ray from cam along its direction against all, with the end point at
        /// ray.rayAt(t*range). Only a hull whose sdfStatic is the very object hit, compared by
        /// reference, yields an entity id and event. If several hulls match, the last one wins.
        /// Without a match, hitEntity stays 0 and the event stays null.
        /// </summary>
        public string tryShoot(PhysComponent sender, out OpenTK.Vector3 hitPos, out uint hitEntity)
        {

            Ray3D ray = new Ray3D(cam.Pos, cam.Dir);
            float range = 1000;
            float t;
            SDF hit = testRay(ray, range, out t);

            //prepare a sample collision event representing the shot as a trigger
            CollisionEvent ev = null;
            string hitName = hit != null ? hit.key : "air";
            var hitPosPlus = ray.rayAt(t * range);

            hitEntity = 0;

            if (hit != null)
            {
                for (int i =0; i<physLoop.hulls.components.Count; i++)
                {
                    PhysComponent comp = physLoop.hulls.components[i];
                    if (hit == comp.sdfStatic)
                    {
                        uint oppId = physLoop.hulls.entities[i];
                        hitEntity = oppId;
                        ev = new CollisionEvent(playerId, "player", oppId, hit.key, ray.dir);
                    }
                }
            }
            

            // The "shot" message carries the hit key, or "air" on a miss, and an event that is
            // null unless a hull matched.
            Message mess = new Message("shot", hitName, ev);

            //message to self
            messages.Add(mess);

            hitPos = hitPosPlus.Xyz;

            return hitName;
        }

        //shorthand
        public SDF testRay(Ray3D ray, float maxRange, out float t, float rad = 0, SDF excl = null)
        {
            //all being worldspace tracer grid atm
            return all.sdfPickExclude(ray, maxRange, rad, out t, excl);
        }

        //shorthand
        public SDF testVisLine(Vector4 a, Vector4 b, out float t, float rad = 0, SDF excl = null)
        {
            // The ray range is limited to the distance between the points, so only hits between
            // them count; for example a = (0,0,0) and b = (3,4,0) give a range of 5.
            var ray = Ray3D.fromPositions(a, b);
            float dist = Vector3.Distance(a.Xyz, b.Xyz);
            return testRay(ray, dist, out t, rad, excl);
        }


        //steer the player (or any physObject) by controls.
        public void physSteer(PhysComponent phys, InputData input, bool mouseLocked)
        {
            // Input is read only while focused: FPS mode when the mouse is locked, airplane mode
            // otherwise. Rotations are applied at half strength. The move vector is passed through
            // deltaTransform, and its X and Z times speed 4 replace the hull's horizontal
            // velocity, leaving the Y velocity untouched.
            ti = input.time;

            float speed = 4;
            if (input.focus)
            {
                steer.update(input, mouseLocked ? InputType.FPS : InputType.AIRPLANE, 1, 1);

                phys.sys.steer(steer.rotations * 0.5f);
                var newBufVel = phys.sys.deltaTransform(steer.moves.Xyz);
                phys.velocity.Xz = newBufVel.Xz * speed;


            }
            // Uprighting, and the pitch correction below while no mouse button is held, run even
            // without focus. The pitch steer is 5 times the dot of Dir with +Y; a view 30 degrees
            // up gives 0.5 and a steer of 2.5.
            phys.sys.upright(Vector3.UnitY, 20);


            if (!input.mDown)
            {
                var verticality = Vector3.Dot(phys.sys.Dir, Vector3.UnitY);

                phys.sys.steer(verticality * 5, 0, 0);
            }





            playerSys = phys.sys;

            // Steer values are damped after use, scaled by tfac_1.
            steer.dim(0.1f, 0.7f, input.tfac_1);
        }


        /// <summary>
        /// Flies cam directly with six-degree input, moving at 10% and turning it upright toward
        /// +Y. run copies playerSys into cam, so a freeCam move is replaced on the next run.
        /// </summary>
        public void freeCam(InputData input)
        {
            steer.update(input, InputType.SIXDOF, 1, 1);
            cam.steer(steer.rotations);
            cam.move(steer.moves * 0.1f);
            steer.dim(0.5f, 0.5f, 1);
            cam.upright(Vector3.UnitY, 10);
        }

        //bring game to next timestep
        public float run()
        {

            ////// collisions //////
            physLoop.testAll(physLoop.hulls);

            // Set to 1 if any collision entered this step against a dynamic hull; run returns it
            // to the caller.
            float warn = 0;

            //check for dynamic object triggers
            foreach (var pair in physLoop.collisions)
            {
                var ev = pair.Value;

                PhysComponent physOpp;
                // Only collisions whose candidate entity has a dynamic hull become messages, with
                // the opponent's key as the text.
                if (physLoop.hulls.tryGetFor(ev.eCandidate, out physOpp) && physOpp.dynamic)
                {
                    //create message
                    string str = ev.keyOpponent;
                    if (ev.state == CollisionState.Enter)
                    {
                        warn = 1;
                        messages.Add(new Message("enter", str, ev));
                    }
                    if (ev.state == CollisionState.Touching)
                    {
                        messages.Add(new Message("touching", str, ev));
                    }
                    if (ev.state == CollisionState.Leave)
                    {
                        messages.Add(new Message("leave", str, ev));
                    }
                }
            }
            

            ////// logic loops //////
            world.update(); //<--decrease life e.g. stateTimeouts

            //camera follows the current player vessel
            cam.copyFrom(playerSys);
            // Raises the translation row's Y, placing the camera 0.5 above the player.
            cam.mat.Row3.Y += 0.5f;

            return warn;
        }

    }
}
