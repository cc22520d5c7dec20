using OTK3.basic;
using System;
using System.Collections.Generic;

namespace OTK3._apps.animate
{
	using OpenTK;
	using OTK3._main;
	using OTK3.basic;
	using OTK3.io;
	using OTK3.layout;
	using OTK3.math;
	using OTK3.mesh;
	using OTK3.move;
	using OTK3.sdf;
	using OTK3.shader;
	using System;

	using static System.Net.Mime.MediaTypeNames;


	/// <summary>
	/// As a Workspace it hosts itself: it gives main a walker body and shows that body in the canvas,
	/// turned about the pivot by dragging there.
	/// </summary>
	class AnimationEditor : Workspace
	{
		public BodySystem body = walker();
		View3D view = new View3D(60);
		FlyCam cam = new FlyCam(-2.5f, 1.9f, -2.5f);
		HWLayer gfx = new HWLayer(FillMode.Lines);
		GridPlane grid = new GridPlane();
		List<String> cycle = new List<string>();
		float ti;
		float frameTime = 0.25f;
		float control = 1.0f;
		// what BodyPart.update takes of the pose's pull into speed (acc), of the speed into motion (vel), and keeps for the next step (dim)
		float acc = 1, vel = 1, dim = 0.5f;
		bool play,pause;
		int cyclePose;
		Steer steer = new Steer(InputType.XZCURSORS);
		bool steering;
		float stride=0.025f;
		string currentCyclePose = "";

		public AnimationEditor()
		{
			cycle.Add("pose1");
			cycle.Add("pose2");
			cycle.Add("pose3");
			cycle.Add("pose4");
			cam.sys.steer(15, 45, 0);
			cam.pivot = new Vector4(0, 0.9f, 0, 1);
		}

		/// <summary>
		/// Torso, arms and two-part legs joined at shoulders, hips and knees (autoConnect). pose0
		/// stands, pose1..pose4 walk; it is left standing.
		/// </summary>
		static BodySystem walker()
		{
			BodySystem b = new BodySystem();
			b.addBone("torso", 0, 1.3f, 0, 0.4f, 0.6f, 0.2f);
			b.addJoint("torso", "hipL", -0.1f, -0.3f, 0);
			b.addJoint("torso", "hipR", 0.1f, -0.3f, 0);
			b.addJoint("torso", "shoulderL", -0.27f, 0.25f, 0);
			b.addJoint("torso", "shoulderR", 0.27f, 0.25f, 0);
			foreach (string n in new[] { "armL", "armR", "thighL", "thighR", "shinL", "shinR" })
			{
				b.addBone(n, 0, 0, 0, 0.12f, 0.5f, 0.12f);
				b.addJoint(n, "top", 0, 0.25f, 0);
				b.addJoint(n, "end", 0, -0.25f, 0);
			}
			pose(b, "pose1", -25, -10, 20, 45);
			pose(b, "pose2", 0, 0, -20, 30);
			pose(b, "pose3", 20, 45, -25, -10);
			pose(b, "pose4", -20, 30, 0, 0);
			pose(b, "pose0", 0, 0, 0, 0);
			b.autoConnect();
			return b;
		}

		/// stores thigh and shin pitches (degrees, negative = forward) as pose name; arms swing against the legs
		static void pose(BodySystem b, string name, float thighL, float shinL, float thighR, float shinR)
		{
			place(b, "shinL", place(b, "thighL", new Vector3(-0.1f, 1, 0), thighL), shinL);
			place(b, "shinR", place(b, "thighR", new Vector3(0.1f, 1, 0), thighR), shinR);
			place(b, "armL", new Vector3(-0.27f, 1.55f, 0), thighR);
			place(b, "armR", new Vector3(0.27f, 1.55f, 0), thighL);
			b.storePose(name);
		}

		/// hangs limb n from top, pitched by a; returns its lower end
		static Vector3 place(BodySystem b, string n, Vector3 top, float a)
		{
			System3D s = new System3D(top, a);
			s.move(0, -0.25f, 0);
			b.parts[n].lSys = s;
			return s.transform(new Vector3(0, -0.25f, 0));
		}

		public void main(BodySystem body,Layout layout,string parent)
		{
			this.body = body;

			layout.divideH(parent, "tools:empty-------|canvas:canvas.|poses:empty-------", 0);
			layout.divideV("tools", "vel:hSlider-|acc:hSlider-|dim:hSlider-|hard:button-|med:button-|soft:button-|.", 4,0f,0f);
			layout.divideV("poses", "pose*10:pose-|.|steering:button-|stride:hSlider-|-|frametime:hSlider-|control:hSlider-|cycle:button-", 4,0f,0f);
		}

		public override void layoutUi(Layout layout, string parent)
		{
			main(body, layout, parent);
		}

		public override void handle(Hotspot spot)
		{
			if (body == null) return;

			if(spot.type=="pose")
			{
				if (spot.down) pause = true;

				if(play && spot.name==currentCyclePose)spot.check=true;

				if (!body.poses.ContainsKey(spot.name)) spot.greyed = true; 

				if (spot.down)
					body.recreatePose(spot.name, 0.1f);
				spot.renderType = "button";
			}

			if (spot.name =="stride")
				stride=spot.hSlider(stride, 0,0.2f, "stride: " + (Math.Floor(stride*1000)/1000).ToString(),0);

			if (spot.name == "steering")
				steering = spot.checkbox(steering, "button");

			if (spot.name=="frametime")
				frameTime=spot.hSlider(frameTime,0.1f,1f,"frametime: "+Math.Floor(frameTime*1000).ToString()+"ms",0 );

			if (spot.name=="control")
				control=spot.hSlider(control,0.1f,1f,"control: "+Math.Floor(control*100).ToString()+"%",0 );

			if (spot.name == "cycle")
				play = spot.checkbox(play, "button");		

			if (spot.name == "vel")
				vel = spot.hSlider(vel, 0, 1, "vel: " + (Math.Floor(vel * 100) / 100).ToString(), 0);

			if (spot.name == "acc")
				acc = spot.hSlider(acc, 0, 1, "acc: " + (Math.Floor(acc * 100) / 100).ToString(), 0);

			if (spot.name == "dim")
				dim = spot.hSlider(dim, 0, 1, "dim: " + (Math.Floor(dim * 100) / 100).ToString(), 0);

			// hard takes the whole pull at once and keeps little; soft takes a quarter and lets it linger
			if (spot.name == "hard" && spot.click) { acc = vel = 1; dim = 0.25f; }
			if (spot.name == "med" && spot.click) { acc = vel = 1; dim = 0.5f; }
			if (spot.name == "soft" && spot.click) { acc = vel = 0.25f; dim = 0.75f; }

			// the canvas: camera, then one step of the body
			if (spot.name == "canvas")
			{
				view.resize(spot.rect, cam.sys);
				if (handleCanvas(spot, cam.sys, view.screenRay(spot.input.mpos)) == "dolly")
					cam.dolly(spot.down, spot.input);
				body.solve(1, 0.5f);
				foreach (BodyPart b in body.bones)
					b.update(acc, vel, dim);
			}

		}

		public string handleCanvas(Hotspot spot,System3D cam,Ray3D ray)
		{
			string rv = "dolly";

			if (body == null) return rv;
			currentCyclePose = "";

			//do cycling
			if (play && !pause)
			{
				ti -= (float)spot.input.elapsed;
				if(ti<0)
				{
					cyclePose=(cyclePose+1)%cycle.Count;
					ti=frameTime;
				}

				//sometimes show current pose instead of previous pose (controled by control 0..1
				if (ti/frameTime<control)
					currentCyclePose = cycle[cyclePose];

				//if steering and 0 speed -> keep current pose and start different cycle 
				if (steering &&  steer.moves.Z<0.001) 
				{
					currentCyclePose = "pose0";
					cyclePose=1;
				}

				body.recreatePose(currentCyclePose, 0.1f);
			}
			pause = false;

			//steering 
			if (steering)
			{
				steer.update(spot.input, 1, 1);
				body.sys.steer(steer.rotations);
				body.sys.move(steer.moves * stride);
				steer.dim(0.5f, 0.5f, 1.0f);
			}

			return rv;
		}

		/// the body's parts as boxes over a ground grid
		public override void renderTo(HWRenderer renderer)
		{
			gfx.clear();
			foreach (BodyPart b in body.bones)
				gfx.drawBox(b.tSys, b.sizes.X, b.sizes.Y, b.sizes.Z, Vector4.One);
			renderer.setViewport(view);
			renderer.clearScreen(0.3f);
			grid.renderTo(cam.sys, renderer, new System3D(0, 0, 0, 90, 0, 0));
			gfx.renderTo(renderer);
		}


	}
}
