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
	using OTK3.move;
	using OTK3.sdf;
	using OTK3.shader;
	using System;

	using static System.Net.Mime.MediaTypeNames;


	class AnimationEditor
	{
		BodySystem body;
		List<String> cycle = new List<string>();
		float ti;
		float frameTime = 0.25f;
		float control = 1.0f;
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
		}

		public void main(BodySystem body,Layout layout,string parent)
		{
			this.body = body;

			layout.divideH(parent, "tools:empty-------|canvas:canvas.|poses:empty-------", 0);
			layout.divideV("tools", "vel:hSlider-|acc:hSlider-|dim:hSlider-|hard:button-|med:button-|soft:button-|.", 4,0f,0f);
			layout.divideV("poses", "pose*10:pose-|.|steering:button-|stride:hSlider-|-|frametime:hSlider-|control:hSlider-|cycle:button-", 4,0f,0f);
		}

		public void handle(Hotspot spot)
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


	}
}
