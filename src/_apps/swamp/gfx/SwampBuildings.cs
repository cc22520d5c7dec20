/*
 * Places procedural buildings on grid items. spawnBuilding asks wCity whether an item lies in a
 * city and uses that city cell's seed to choose huts or ruins, so every item in one cell gets the
 * same kind. A hut is a stack of storeys: spawnWoodenHut resets the item's height and heading,
 * then each spawnStorey call draws one box and raises item.sys so the next storey starts higher.
 * Sizes vary with the layer name, and colliders are added only when collider is true.
 */
using OpenTK;
using OTK3.basic;
using OTK3.math;
using OTK3.mesh;
using System;


namespace OTK3._apps.swamp.gfx {
	class SwampBuildings {

		public static bool spawnBuilding(
			RessourceGrid3<GridItem3> layer
			,GridItem3 item

			,bool collider
			,System3D cam
		) {
			uint citySeed;
			// Cubing keeps the same area but sharpens the falloff. True is returned whenever city
			// is positive, even when spawnRuins draws nothing.
			float city=(float)Math.Pow(SwampBase.wCity(item.sys.Pos,out citySeed),3);
			bool hasBuild=city>0;
			if(city>0) {
				float cityType=Noise.fNoise1D((citySeed)*10+123);

				if(cityType<0.5) {
					spawnWoodenHut(layer,item,collider,cam,cityType,city);
				} else {
 					spawnRuins(layer,item,collider,cam,cityType,city);
				}
			}
			return hasBuild;
		}

		public static bool spawnRuins(
			RessourceGrid3<GridItem3> layer
			,GridItem3 item

			,bool collider
			,System3D cam

			,float cityType
			,float city= 1
		) {
			if(Noise.fNoise1D(item.seed+13)<0.7) return false;
			string name=SwampBase.select(Noise.fNoise1D(item.seed+12),
				 "ruins01","ruins02","ruins03","ruins04","ruins05","ruins06","ruins07"
				);

			float wd=8;
			float hi=8;
			if(layer.name=="huts0") {
				wd=12;
				hi=25;
			} else if (layer.name=="huts1") {
				wd=6;
				hi=12;
			} 
			// yawDeg is 1440, so the position noise can spin a ruin several full turns. Roll and
			// pitch of up to ±20 degrees are scaled by lean to ±6.
			float yawDeg=360+3600*0.3f;

			var lean=0.3f;
			float rndYaw=Noise.lookup2D(item.sys.Pos.X,item.sys.Pos.Y,50)*yawDeg;

			float rndRoll=Noise.fNoise1D(item.seed+3)*40-20;
			float rndPitch=Noise.fNoise1D(item.seed+4)*40-20;

			wd*=Noise.fNoise1D(item.seed+1)+1.5f;
			hi*=Noise.fNoise1D(item.seed+2)+1.0f;
			var sys=item.sys.moved().
				rotated(rndRoll*lean,rndYaw,rndPitch*lean);
			// The second wall is 0.7 as tall and stands at a right angle, a quarter of the width
			// along the first. Colliders use 0.7 of the width and a thickness of 0.3.
			var sys2=sys.moved(wd*(0.25f),0,0).rotated(0,90,0);
			SwampBase.drawSprite(name,layer.gfx,sys,wd,hi);
			SwampBase.drawSprite(name,layer.gfx,sys2,wd,hi*0.7f);
			if(collider) {
				layer.addCollider(sys,wd*0.7f,hi,0.3f,"ruins",Colors.grey);
				layer.addCollider(sys2,wd*0.7f,hi*0.7f,0.3f,"ruins",Colors.grey);
			}
			return true;
		}

		public static bool spawnWoodenHut(
			RessourceGrid3<GridItem3> layer
			,GridItem3 item

			,bool collider
			,System3D cam

			,float cityType
			,float city=1
		) {
			float rndYaw=Noise.lookup2D(item.sys.Pos.X,item.sys.Pos.Y,50)*360;
			var surfHeight=2;
			item.sys.mat.Row3.Y=surfHeight;
			item.sys.steer(0,rndYaw,0);
			float msto=layer.name=="huts0" ? 5 : 3;
			if(layer.name=="huts2") msto=3f;
			// Example: huts0 at city 0.5 gives msto 5*1+1=6, so nrSto is floor(n^1.3*6+2), running
			// from 2 to 8 as the seed noise n goes from 0 to 1.
			msto=msto*(city*2)+1;

			int nrSto=(int)Math.Floor(Math.Pow(Noise.fNoise1D(item.seed+100),1.3)*msto+msto/3);
			// Only the bottom storey gets a collider. Stacking depends on spawnStorey raising
			// item.sys, and adding 125 to the seed gives each storey fresh noise.
			for(int nr=0;nr<nrSto;nr++) {
				spawnStorey(layer,item,nr==0 ? collider : false,nrSto,cityType);
				item.seed+=125;
			}
			return true;
		}

		public static bool spawnStorey(
			 RessourceGrid3<GridItem3> layer
			,GridItem3 item

			,bool collider

			,int fullHeight
			,float cityType
		) {

			float surfHeight=2;
			float width=Noise.fNoise1D(item.seed+10)*6+2.5f;
			float dth=Noise.fNoise1D(item.seed+12)*4+3.5f;
			float hgt=Noise.fNoise1D(item.seed+11)*1.5f+2.8f;

			if(layer.name=="huts0") {
				width*=1.5f;
				dth*=1.5f;
			} else if(layer.name=="huts1") {
				width*=1.2f;
				dth*=1.2f;
			}

			// A storey counts as first while the height is still at most the surfHeight that
			// spawnWoodenHut set. The first storey stays upright, while upper storeys roll by up
			// to ±5 degrees.
			bool isFirst=item.sys.mat.Row3.Y<=surfHeight;
			float rndPushX=Noise.fNoise1D(item.seed+13)*2-1;
			float rndPushZ=Noise.fNoise1D(item.seed+14)*2-1;
			float rndYaw=Noise.fNoise1D(item.seed+15)*40-20;
			float rndRoll=isFirst ? 0 : Noise.fNoise1D(item.seed+16)*10-5;
			float surfRnd=Noise.fNoise1D(item.seed+17);
			float rnd=Noise.fNoise1D(item.seed+18);

			var sys=item.sys.moved(rndPushX,0,rndPushZ);
			sys.steer(rndRoll,rndYaw,0);
			string hitem;
			// A first storey becomes a store when rnd is under 0.1. On huts1, with more than one
			// storey, it can instead become a 16-by-2 bridge, which gets no floor face and no
			// collider. Otherwise a hut texture is picked from surfRnd.
			if(isFirst&&rnd<0.1) {
				hitem="store01";
			}else if(layer.name=="huts1"&&isFirst && rnd>0.3f && fullHeight>1){
				hitem="bridge01"; width=16;  dth=2.0f; 
			} else {
				hitem=SwampBase.select(surfRnd,"hut01","hut02","hut04","hut05","hut06","hut07");
			}

			if(isFirst) {
				float sc=0.7f;
				// The first storey stands on a base box 0.7 times its size that reaches surfHeight
				// down. Its vInset of 0 makes drawBox use 0.9.
				SwampBase.drawBox("bridge02","","",layer.gfx,sys.moved(0,-surfHeight,0),width*sc,surfHeight,dth*sc,0.9f,0);
			}	
			string top="darkwood";
			SwampBase.drawBox(
				 hitem
				,hitem=="bridge01" ? "" : top
				,top
				,layer.gfx,sys,width,hgt,dth,0.7f,0.9f);

			if(collider && hitem!="bridge01") {
				layer.addCollider(sys,width*0.9f,hgt,dth*0.9f,
					layer.name+" "+hitem+" "+item.key,Colors.purple);
			}

			item.sys.mat.Row3.Y+=hgt*0.7f;
			return true;
		}

		public static bool spawnChar(
			RessourceGrid3<GridItem3> layer
			,System3D sys
			,GridItem3 item

			,bool collider

		) {
			SwampBase.drawSprite("char01",layer.gfx,sys,1,2);
			return true;
		}

		public static bool spawnTower(
			RessourceGrid3<GridItem3> layer
			,GridItem3 item

			,bool collider
			,System3D cam
		) {
			// Towers appear only where wDepth is under 0.6. Their height runs from 90 to 110, Y is
			// set to half the height minus 2, and four 10-wide colliders sit at the (±8, ±8)
			// corners.
			bool hasTower=SwampBase.wDepth(item.sys.Pos)<0.6f;
			if(hasTower) {
				float towerRndYaw=Noise.fNoise1D(item.seed)*360;
				float towerRndHeight=Noise.fNoise1D(item.seed+1)*20+90;
				float dd=8;
				float towerBaseSize=10;
				var sys=item.sys;
				sys.steer(0,towerRndYaw,0);
				sys.mat.Row3.Y=towerRndHeight/2-2;
				if(collider) {
					layer.addCollider(sys.moved( dd,0, dd),towerBaseSize,towerRndHeight,towerBaseSize,"wall",Colors.white);
					layer.addCollider(sys.moved(-dd,0, dd),towerBaseSize,towerRndHeight,towerBaseSize,"wall",Colors.white);
					layer.addCollider(sys.moved( dd,0,-dd),towerBaseSize,towerRndHeight,towerBaseSize,"wall",Colors.white);
					layer.addCollider(sys.moved(-dd,0,-dd),towerBaseSize,towerRndHeight,towerBaseSize,"wall",Colors.white);
				}
				// Draws the four faces by walking around the centre: +dd draws one face, -2dd
				// draws the opposite face, +dd returns to the centre, and a 90-degree turn repeats
				// this for the other two faces.
				sys.move(0,0,dd);
				SwampBase.drawSprite("tower",layer.gfx,sys,30,towerRndHeight);
				sys.move(0,0,-dd*2);
				SwampBase.drawSprite("tower",layer.gfx,sys,30,towerRndHeight);
				sys.move(0,0,dd);
				sys.steer(0,90,0);
				sys.move(0,0,dd);
				SwampBase.drawSprite("tower",layer.gfx,sys,30,towerRndHeight);
				sys.move(0,0,-dd*2);
				SwampBase.drawSprite("tower",layer.gfx,sys,30,towerRndHeight);
			}
			return hasTower;
		}

	}

}
