/*
 * Builds editable 3D geometry. Polygon is a vertex loop that can be clipped against a plane.
 * PatchGroup clips one square per patch by the bisector planes to every other patch core, welds
 * the resulting corners into baseVerts and records in usedBy which patches share each corner;
 * update must run before getVertex(patch, ...), because that method reads usedBy. QuadWall makes
 * quads from a coordinate system and extrudes them into six walls. BlobMesh lays out a cylinder
 * grid, shrinks it onto a smooth union of ellipsoids, displaces it by a depth image projected from
 * pickCam0, and saves itself to a stream or writes the grid as OBJ.
 */
using System.Collections.Generic;
using System;
namespace OTK3
{

namespace mesh {
	class Polygon {
		
		/// <summary>
		/// Entries are in loop order: cutByPlane and getNormal treat consecutive entries as edges,
		/// and the last entry joins back to the first.
		/// </summary>
		public List<OpenTK.Vector4> verts = new List<OpenTK.Vector4>();
		
		public Polygon(params OpenTK.Vector4[] v) {
			for(int i=0; i<v.Length; i++) {
				verts.Add(v[i]);
			}
		}
		
		public void Add(OpenTK.Vector4 v) {
			verts.Add(v);
		}
		
		/// <summary>
		/// Compares only xyz, within 0.01, and ignores W. The loop never stops early, so the last
		/// matching index wins, and -1 means no match; Remove and move therefore touch one vertex
		/// only.
		/// </summary>
		int find(OpenTK.Vector4 v) {
			int res = -1;
			for(int i=0; i<verts.Count; i++) {
				if(OpenTK.Vector3.Distance(verts[i].Xyz, v.Xyz) < 0.01f) {
					res = i;
				}
			}
			return res;
		}
		
		/// <summary>
		/// Fans triangles out from verts[0] and sums their cross products before normalizing, so
		/// the result follows the winding. For the PatchGroup square, (-s,-s) then (s,-s) then
		/// (s,s) gives cross((2s,0,0),(2s,2s,0)) = (0,0,4s²), which is +Z.
		/// </summary>
		public OpenTK.Vector3 getNormal() {
			if(verts.Count < 3) return new OpenTK.Vector3(0, 1,0);
			OpenTK.Vector3 normie = new OpenTK.Vector3();
			OpenTK.Vector3 v0 = verts[0].Xyz;
			
			
			for(int i=2; i<verts.Count; i++) {
				OpenTK.Vector3 vec1 = verts[i-1].Xyz - v0;
				OpenTK.Vector3 vec2 = verts[i].Xyz - v0;
				normie += OpenTK.Vector3.Cross(vec1, vec2);
			}
			
			
			
			return normie.Normalized();
		}
		
		public void Remove(OpenTK.Vector4 v) {
			int id = find(v);
			if(id != -1) {
				verts.RemoveAt(id);
			}
		}
		
		public void move(OpenTK.Vector4 v, OpenTK.Vector4 way) {
			int id = find(v);
			if(id != -1) {
				verts[id]+=way;
			}
		}
		
		/// <summary>
		/// Keeps the part of the loop with positive plane distance. Each edge v1 to v2 emits v1 if
		/// it is on the positive side, plus a crossing point when the signs are strictly opposite.
		/// A vertex at exactly zero is neither kept nor treated as a crossing, and an empty polygon
		/// returns empty.
		/// </summary>
		public Polygon cutByPlane(basic.Plane3D plane) {
			Polygon res = new Polygon();
			int count = verts.Count;
			for(int v=0; v<count; v++) {
				OpenTK.Vector4 v1 = verts[v];
				OpenTK.Vector4 v2 = verts[(v+1)%count];
				float dist1 = plane.distance(v1);
				float dist2 = plane.distance(v2);
				
				if(dist1 > 0) {
					res.Add(v1);
				}
				
				if(dist1 > 0 && dist2 < 0 || dist1 < 0 && dist2 > 0) {
					float dist1a = Math.Abs(dist1);
					float dist2a = Math.Abs(dist2);
					float distTotal = dist1a+dist2a;
					
					// Interpolates by the opposite distances. With dist1=2 and dist2=-1 this gives
					// (v1*1+v2*2)/3, which is v1+(2/3)(v2-v1), where the distance falls to zero. W
					// stays 1 when both ends have W=1.
					OpenTK.Vector4 voff = (v1*dist2a + v2*dist1a) / distTotal;
					res.Add(voff);
				}
			}
			
			
			return res;
		}
		
		
	}
}
namespace mesh {
    class PatchGroup
    {
		/// <summary>
		/// The starting square: checkSite clips copies of it and never changes it, because
		/// cutByPlane returns a new polygon.
		/// </summary>
		public Polygon quad;
		public List<OpenTK.Vector4> baseVerts = new List<OpenTK.Vector4>();
		public List<OpenTK.Vector4> dynVerts = new List<OpenTK.Vector4>();
		public List<Patch> patches = new List<Patch>();
		/// <summary>
		/// Maps a welded baseVerts index to the patches whose cell uses that corner. It is rebuilt
		/// only by updateCons.
		/// </summary>
		public Dictionary<int, List<Patch>> usedBy = new Dictionary<int, List<Patch>>();
		
		/// <summary>
		/// A square of half-width size in the z=0 plane, with W=1, wound counterclockwise as seen
		/// from +Z.
		/// </summary>
		public PatchGroup(float size) {
			quad = new Polygon(new OpenTK.Vector4(-size, -size, 0, 1),
			                   new OpenTK.Vector4(size, -size, 0, 1),
			                   new OpenTK.Vector4(size, size, 0, 1),
			                   new OpenTK.Vector4(-size, size, 0, 1)
			                  );
		}
		
		/// <summary>
		/// Stores only the core. The patch gets no cell ids until update runs.
		/// </summary>
		public void Add(OpenTK.Vector4 core) {
			Patch patch = new Patch();
			patch.core = core;
			patches.Add(patch);
		}
		
		/// <summary>
		/// Swaps the target with the last patch and removes the last one, so the patch that was
		/// last takes index id and other indices shift. On an empty list, last is -1 and RemoveAt
		/// throws.
		/// </summary>
		public void kill(int id) {
			int last = patches.Count-1;
			if(id < last) {
				Patch swap = patches[last];
				patches[last] = patches[id];
				patches[id] = swap;
			}
			Console.WriteLine(patches.Count);
			patches.RemoveAt(last);
			Console.WriteLine(patches.Count);
		}
		
		public void clear() {
			baseVerts.Clear();
			dynVerts.Clear();
			patches.Clear();
			usedBy.Clear();
		}
		
		public void reset() {
			for(int i=0; i<patches.Count; i++) {
				// Multiplying by zero clears all four components of the offset.
				patches[i].offset *= 0;
				patches[i].rotation = 0;
			}
		}
		
		public void movePatch(int id, OpenTK.Vector4 dir) {
			if(id>=patches.Count) return;
			// Replaces the offset rather than adding to it, and ignores ids past the end.
			patches[id].offset = dir;
		}
		
		/// <summary>
		/// Welds corners. It returns the last stored vertex within 0.001 in xyz, otherwise it
		/// appends the vertex and returns the new index. This tolerance is tighter than
		/// Polygon.find's 0.01.
		/// </summary>
		int getVertexId(OpenTK.Vector4 vert) {
			int found = -1;
			for(int i=0; i<baseVerts.Count; i++) {
				if((baseVerts[i].Xyz - vert.Xyz).Length < 0.001f) {
					found = i;
				}
			}
			if(found == -1) {
				found = baseVerts.Count;
				baseVerts.Add(vert);
			}
			return found;
		}
		
		public OpenTK.Vector4 getVertex(int id) {
			return baseVerts[id];
		}
		
		
		
		/// <summary>
		/// Averages, over every patch sharing this corner, the corner rotated in XY about that
		/// patch's core by rotation*fac degrees and then pushed by offset*fac2. With fac=0 the sine
		/// is 0, the cosine is 1 and fac2 is 0, so the result is the base vertex. usedBy must
		/// contain gid, or the dictionary throws.
		/// </summary>
		public OpenTK.Vector4 getVertex(Patch patch, int id, float fac = 0) {
			OpenTK.Vector4 res;
			
			res = new OpenTK.Vector4();
			int gid = patch.getVertexId(id);
			int count = usedBy[gid].Count;
			OpenTK.Vector4 vert = baseVerts[gid];
			
			
			for(int i=0; i<count; i++) {
				Patch other = usedBy[gid][i];
				
				OpenTK.Vector4 core = other.core;
				OpenTK.Vector4 diff = (other.core + other.offset) - vert;
				float l = diff.Length;
				
				
				// Pushes nearer corners harder: fac2 = 2.5*fac/(l+0.5). With fac=1, l=0 gives 5
				// and l=0.5 gives 2.5.
				float fac2 = (0.5f/(l+0.5f))*5.0f *fac;
				
				float sn = (float)Math.Sin(other.rotation * fac/180.0f * Math.PI);
				float cs = (float)Math.Cos(other.rotation * fac/180.0f * Math.PI);
				
				OpenTK.Vector4 vert2 = vert - core;
				OpenTK.Vector4 vert3 = vert2;
				vert3.X = vert2.X * cs + vert2.Y * sn;
				vert3.Y = vert2.Y * cs - vert2.X * sn;
				// The pivot is the unmoved core; the offset is added only afterwards.
				vert3 += core;
				vert3 += other.offset*fac2;
				
				res += vert3;
			}
			if(count > 0) {
				res *= (1.0f/count);
			}
			
			return res;
		}
		
		/// <summary>
		/// The order matters: welded vertices are rebuilt from scratch as each cell is clipped, and
		/// only then does updateCons read the fresh ids.
		/// </summary>
		public void update() {
			baseVerts.Clear();
			dynVerts.Clear();
			usedBy.Clear();
			for(int i=0; i<patches.Count; i++) {
				checkSite(i);
			}
			updateCons();
		}
		
		/// <summary>
		/// Clips the square by one plane per other patch. Each plane passes through the midpoint
		/// between the cores, with its normal pointing from the other core back toward this one.
		/// With a single patch the cell is the whole square.
		/// </summary>
		void checkSite(int id) {
			Patch patch = patches[id];
			OpenTK.Vector4 core = patch.core;
			
			Polygon final_cut = quad;
			for(int i=0; i<patches.Count; i++) {
				if(i == id) continue;
				// Both cores have W=1, so v has W=0 and middle keeps the core's W.
				OpenTK.Vector4 v = patches[i].core-core;
				OpenTK.Vector4 middle = core + v*0.5f;
				v.Normalize();
				
				basic.Plane3D plane = new basic.Plane3D(middle, -v.Xyz);
				final_cut = final_cut.cutByPlane(plane);
			}
			
			patch.ids.Clear();
			for(int l=0; l<final_cut.verts.Count; l++) {
				int gid = getVertexId(final_cut.verts[l]);
				patch.ids.Add(gid);
			}
			
		}
		
		/// <summary>
		/// A patch is added once for each occurrence of an index in its ids, so a cell holding the
		/// same welded index twice is listed twice.
		/// </summary>
		public void updateCons() {
			usedBy = new Dictionary<int, List<Patch>>();
			for(int i=0; i<patches.Count; i++) {
				Patch patch = patches[i];
				
				for(int j=0; j<patch.ids.Count; j++) {
					int v = patch.ids[j];
					if(!usedBy.ContainsKey(v)) {
						usedBy.Add(v, new List<Patch>());
					}
					usedBy[v].Add(patch);
				}
			}
		}
    }
}
namespace mesh {
	

	class Tri {
		public int v0, v1, v2;
		public OpenTK.Vector2 uv0 = new OpenTK.Vector2(0, 0);
		public OpenTK.Vector2 uv1 = new OpenTK.Vector2(1, 0);
		public OpenTK.Vector2 uv2 = new OpenTK.Vector2(0, 1);
		public Tri(int v0, int v1, int v2) {
			this.v0 = v0;
			this.v1 = v1;
			this.v2 = v2;
		}
	}
	
	/// <summary>
	/// Corners a, b, c, d run top-left, top-right, bottom-right, bottom-left in the local XY plane
	/// of create's system.
	/// </summary>
	class QuadWall {
		public basic.Vertex a, b, c, d;
		public int matId;
		public int type = 1;
		
		public QuadWall(basic.Vertex a, basic.Vertex b, basic.Vertex c, basic.Vertex d, int matId) {
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
			this.matId = matId;
		}
		
		public static QuadWall create(basic.System3D sys, float rx, float ry, int matId) {
			basic.Vertex a = sys.transform(new basic.Vertex(-rx,  ry, 0.0f, 1.0f));
			basic.Vertex b = sys.transform(new basic.Vertex( rx,  ry, 0.0f, 1.0f));
			basic.Vertex c = sys.transform(new basic.Vertex( rx, -ry, 0.0f, 1.0f));
			basic.Vertex d = sys.transform(new basic.Vertex(-rx, -ry, 0.0f, 1.0f));
			
			return new QuadWall(a, b, c, d, matId);
		}
		
		/// <summary>
		/// Adds the corner cross products at b and at d and then normalizes, so a slightly bent
		/// quad gets an averaged normal. For create's layout, cross(a-b, c-b) =
		/// cross((-2r,0,0),(0,-2r,0)) = (0,0,4r²), which is local +Z.
		/// </summary>
		public OpenTK.Vector3 getNormal() {
			OpenTK.Vector3 n1 = a.pos.Xyz-b.pos.Xyz;
			OpenTK.Vector3 n2 = c.pos.Xyz-b.pos.Xyz;
			OpenTK.Vector3 n = OpenTK.Vector3.Cross(n1, n2);
			
			OpenTK.Vector3 nn1 = c.pos.Xyz-d.pos.Xyz;
			OpenTK.Vector3 nn2 = a.pos.Xyz-d.pos.Xyz;
			OpenTK.Vector3 nn = OpenTK.Vector3.Cross(nn1, nn2);
			n += nn;
			n.Normalize();
			return n;
		}
		
		public OpenTK.Vector4 getCenter() {
			return (a.pos+b.pos+c.pos+d.pos)*0.25f;
		}
		
		/// <summary>
		/// Scales each corner about the average of the four corners by s.
		/// </summary>
		public void scale(float s) {
			OpenTK.Vector4 m = getCenter();
			scaleVector(a, m, s);
			scaleVector(b, m, s);
			scaleVector(c, m, s);
			scaleVector(d, m, s);
			
		}
		
		void scaleVector(basic.Vertex a, OpenTK.Vector4 m, float s) {
			a.pos -= m;
			a.pos *= s;
			a.pos += m;			
		}
		
		/// <summary>
		/// Moves a copy of the corners along the normal by dist; the offset has W=0, so positions
		/// keep their W. It appends six walls: back reuses the original corners in reversed order
		/// so it faces the other way, front is the moved copy, and four sides join the two. Every
		/// wall gets newMat, and only back inherits this.type. Front is returned so it can be
		/// extruded again.
		/// </summary>
		public QuadWall extrude(float dist, List<QuadWall> walls, int newMat) {
			OpenTK.Vector4 offset = new OpenTK.Vector4(getNormal()*dist, 0.0f);
			basic.Vertex a0 = new basic.Vertex(a.pos+offset);
			
			basic.Vertex b0 = new basic.Vertex(b.pos+offset);
			basic.Vertex c0 = new basic.Vertex(c.pos+offset);
			basic.Vertex d0 = new basic.Vertex(d.pos+offset);
			
			QuadWall back = new QuadWall(b, a, d, c, newMat);
			QuadWall front = new QuadWall(a0, b0, c0, d0, newMat);
			
			
			QuadWall left = new QuadWall(a, a0, d0, d, newMat);
			QuadWall right = new QuadWall(b0, b, c, c0, newMat);
			
			QuadWall top = new QuadWall(a, b, b0, a0, newMat);
			QuadWall bottom = new QuadWall(d0, c0, c, d, newMat);
			
			
			back.type = this.type;
			
			walls.Add(back);
			walls.Add(front);
			walls.Add(left);
			walls.Add(right);
			walls.Add(top);
			walls.Add(bottom);
			return front;
		}
	}
}
namespace mesh {
	class BuildObject {
		
		public OpenTK.Vector4 pos;
		public OpenTK.Vector3 radii;
		public bool hidden;
		public float smoothness = 0f;
		public bool symmetrical = true;
		
		public BuildObject(OpenTK.Vector4 pos, float rad) {
			this.pos = pos;
			radii = new OpenTK.Vector3(rad, rad, rad);
		}
		
		public BuildObject(OpenTK.Vector4 pos, OpenTK.Vector3 radii) {
			this.pos = pos;
			this.radii = radii;
		}
		
		/// <summary>
		/// Reads in the same order that serialize writes. hidden and smoothness are not stored, so
		/// they come back as their defaults.
		/// </summary>
		public BuildObject(io.MemStream2 data) {
			pos = data.readMat(true).Row3;
			radii = data.readVec().Xyz;
			symmetrical = data.readBool();
		}
		
		public void serialize(io.MemStream2 data) {
			data.writeMat(new basic.System3D(pos).mat);
			data.writeVec(new OpenTK.Vector4(radii, 0));
			data.writeBool(symmetrical);
		}
		
		public void dump() {
			System.Console.WriteLine(pos + " " + radii + " " + symmetrical + " ");
		}
	}
	
	class BlobMesh {
		Random rnd = new Random(123);
		
		public basic.System3D pickCam0 = new basic.System3D(0, 0, -3);
		
		public string texfile = paths.ress + "bones/putin01.png";
		public string depthfile = paths.ress + "bones/putin01_d.png";
		string wtexfile = paths.ress + "wht.png";
		public basic.HWTexture texDepth = new basic.HWTexture(paths.ress + "bones/depth/putin01_d.png", 4, false);
		public basic.HWTexture tex;
		public basic.HWTexture wtex = new basic.HWTexture(32 ,32, 4);
		public List<BuildObject> shapes = new List<BuildObject>();
		
		/// <summary>
		/// The unit cylinder grid, held at index i*vres+j so that id() addresses it.
		/// </summary>
		public List<OpenTK.Vector4> tverts = new List<OpenTK.Vector4>();
		/// <summary>
		/// The final surface points, with uverts and nverts in the same order, which lets exportObj
		/// use one index for all three.
		/// </summary>
		public List<OpenTK.Vector4> sverts = new List<OpenTK.Vector4>();
		public List<OpenTK.Vector4> mverts = new List<OpenTK.Vector4>();
		public List<OpenTK.Vector4> uverts = new List<OpenTK.Vector4>();
		public List<OpenTK.Vector3> nverts = new List<OpenTK.Vector3>();
		
		public bool dirty = true;
		
		public OpenTK.Vector4 tubeScale = new OpenTK.Vector4(1, 2, 1, 1);
		
		public float shrinkFac = 1.0f;
		
		public float smooth;
		public float inset;
		public float depthfac;
		public int hres = 40;
		public int vres = 40;
		public float scale = 1.0f;
		public OpenTK.Vector3 maxW;
		public OpenTK.Vector3 minW;
		
		/// <summary>
		/// field holds every ellipsoid. field2 swaps each hidden one for a zero-radius sphere so
		/// that member positions still line up. updateMesh casts only into field.
		/// </summary>
		public sdf.sdfUnion field = new sdf.sdfUnion();
		public sdf.sdfUnion field2 = new sdf.sdfUnion();
		
		
		/// <summary>
		/// An empty texfile selects the white texture file. generateMesh runs last, when shapes is
		/// still empty.
		/// </summary>
		public BlobMesh(int hres, int vres, string texfile = "") {
			
			Console.WriteLine(">>>>>>>>>>> " + texDepth.getPixel(new OpenTK.Vector2(0.5f, 0.5f)));
			this.hres = hres;
			this.vres = vres;
			
			pickCam0.steer(0, -40, 0);
			if(texfile == "")
				texfile = wtexfile;
			
			tex = new basic.HWTexture(this.texfile = texfile, 4, false);
			wtex = new basic.HWTexture(wtexfile, 4, false);
			wtex.fill(new OpenTK.Vector4(1, 1, 1, 1));
			generateMesh();
		}

		/// <summary>
		/// The field order must match serialize exactly.
		/// </summary>
		public BlobMesh(io.MemStream2 data) {
			texfile = data.readString();
			
			pickCam0.mat = data.readMat(true);
			
			tubeScale = data.readVec();
			shrinkFac = data.readFloat();
			smooth = data.readFloat();
			inset = data.readFloat();
			scale = data.readFloat();
			
			hres = data.readInt();
			vres = data.readInt();
			int tlen = data.readInt();
			for(int i=0; i<tlen; i++) {
				shapes.Add(new BuildObject(data));
			}
			Console.WriteLine(tlen+"");
			// A file saved before the depth was kept ends here; reading on gives 0 and "", and the
			// default depth image stays.
			depthfac = data.readFloat();
			string dfile = data.readString();
			if(dfile != "")
				changeDepth(dfile);
			
			if(texfile == "")
				texfile = wtexfile;
			
			tex = new basic.HWTexture(texfile, 4, false);
			wtex.fill(new OpenTK.Vector4(1, 1, 1, 1));
			
			generateMesh();
		}
		
		/// <summary>
		/// depthfile is written even if it was never changed, so the default depth path
		/// round-trips.
		/// </summary>
		public void serialize(io.MemStream2 data) {
			data.writeString(texfile);
			data.writeMat(pickCam0.mat);
			data.writeVec(tubeScale);
			data.writeFloat(shrinkFac);
			
			data.writeFloat(smooth);
			data.writeFloat(inset);
			data.writeFloat(scale);
			
			data.writeInt(hres);
			data.writeInt(vres);
			data.writeInt(shapes.Count);

			for(int i=0; i<shapes.Count; i++) {
				shapes[i].serialize(data);
			}
			data.writeFloat(depthfac);
			data.writeString(depthfile);
		}
		
		/// <summary>
		/// Writes one v, vt and vn line per grid point, then one quad per cell with the same
		/// 1-based index for all three. Columns wrap through id(). Rows clamp, so with vres=40 the
		/// cell at j=39 and i=39 gives the corners 1600, 40, 40, 1600.
		/// </summary>
		public void exportObj(string filename) {
			System.IO.StreamWriter file;
			file = new System.IO.StreamWriter(filename);
			
			file.WriteLine("# Exported from Facehugger v0.1");
			
			file.WriteLine("o Mesh1");
			file.WriteLine("#");
			
			for(int i=0; i<sverts.Count; i++) {
				file.WriteLine("v " +toStr3(sverts[i].Xyz)+"");
			}
			for(int i=0; i<uverts.Count; i++) {
				file.WriteLine("vt " +toStr2(uverts[i].Xy)+"");
			}
			for(int i=0; i<nverts.Count; i++) {
				file.WriteLine("vn " +toStr3(nverts[i])+"");
			}
			file.WriteLine("g Mesh1_default");
			file.WriteLine("usemtl default");
			file.WriteLine("s 1");
			for(int i=0; i<hres; i++)
			for(int j=0; j<vres; j++) {
				int id00 = 1+id(i+0, j+0);
				int id10 = 1+id(i+1, j+0);
				int id11 = 1+id(i+1, j+1);
				int id01 = 1+id(i+0, j+1);
				
				string tri1 = id00.ToString()+"/"+id00.ToString()+"/"+id00.ToString();
				string tri2 = id10+"/"+id10+"/"+id10;
				string tri3 = id11+"/"+id11+"/"+id11;
				string tri4 = id01+"/"+id01+"/"+id01;
				
				file.WriteLine("f "+tri1+ " "+tri2+"  "+tri3+" "+tri4);
			}
			
			file.WriteLine("#");
			
			
			file.Close();
		}
		
		/// <summary>
		/// ToString follows the current culture, so decimal commas are turned into dots to keep the
		/// numbers valid.
		/// </summary>
		string toStr3(OpenTK.Vector3 v) {
			string res = v.X.ToString() + " " + v.Y.ToString() + " " + v.Z.ToString();
			return string.Join(".", res.Split(new char[] {','}));
		}
		
		string toStr2(OpenTK.Vector2 v) {
			// Writes the V coordinate negated.
			string res = v.X.ToString() + " " + (-v.Y).ToString();
			return string.Join(".", res.Split(new char[] {','}));
		}
		
		public void changeTex(string filename) {
			texfile = filename;
			tex = new basic.HWTexture(texfile, 4, false);
		}
		
		/// <summary>
		/// Only swaps the image; dirty is not set, so the surface changes on the next rebuild that
		/// something else triggers.
		/// </summary>
		public void changeDepth(string filename) {
			depthfile = filename;
			texDepth = new basic.HWTexture(depthfile, 4, false);
		}
		
		public void dumpShapes() {
			Console.WriteLine("OUT");
			for(int i=0; i<shapes.Count; i++) {
				shapes[i].dump();
			}
		}
		
		void generateMesh() {
			tverts.Clear();
			float rx = 1;
			float ry = 1;
			
			for(int i=0; i<hres; i++) {
				// Column i sits at angle 2πi/hres around Y on the unit circle.
				float ax = (float)(Math.Sin(i/(float)hres*Math.PI*2));
				float az = (float)(Math.Cos(i/(float)hres*Math.PI*2));
				for(int j=0; j<vres; j++) {
					// Rows run from -1 up to 1-2/vres; with vres=40 the top row is at 0.95.
					float ay = j/(float)vres*2-1;
					float ry2 = 1f;
					
					OpenTK.Vector4 v0 = new OpenTK.Vector4(ax*rx*ry2, ay*ry, az*rx*ry2, 1);
					tverts.Add(v0);
					
				}
			}
			
			dirty = true;
			updateMesh();
		}
		
		
		
		/// <summary>
		/// px must be non-negative, because C# % keeps the sign. py is clamped: with hres=vres=40,
		/// id(40,41) = 0*40+39 = 39.
		/// </summary>
		public int id(int px, int py) {
			px = px%(hres);
			if(py < 0) py = 0;
			if(py >= vres) py = vres-1;
			return px*vres+py;
		}
		
		public void surfaceFromRay() {
			
		}
		
		public void updateMesh() {
			if(!dirty) return;
			dirty = false;
			field.Clear();
			field2.Clear();
			maxW*=0;
			minW*=0;
			// Removing the translation leaves only the camera's orientation, so toUV rotates world
			// points into the camera frame, and eye is the camera position in that frame.
			basic.System3D dcam = pickCam0.clone();
			dcam.mat.Row3 = new OpenTK.Vector4(0, 0, 0, 1);
			OpenTK.Matrix4 toUV = dcam.mat.Inverted();
			
			OpenTK.Vector4 eye = pickCam0.mat.Row3 * toUV;


			basic.Plane3D plane = new basic.Plane3D(new OpenTK.Vector4(0, 0, 0, 1), new OpenTK.Vector3(0, 0, -1));
			
			
			for(int i=0; i<shapes.Count; i++) {
				sdf.sdfEllipsoid e = new sdf.sdfEllipsoid(shapes[i].pos, shapes[i].radii);
				e.smoothness = shapes[i].smoothness;
				field.members.Add(e);
				if(!shapes[i].hidden) {
					field2.members.Add(e);
				} else {
					field2.members.Add(new sdf.sdfSphere(shapes[i].pos, 0));
				}
			}
			
			field.smooth = smooth;
			field2.smooth = smooth;
			
			sverts.Clear();
			uverts.Clear();
			nverts.Clear();
			for(int i=0; i<tverts.Count; i++) {
				OpenTK.Vector4 v = tverts[i]* tubeScale;
				
				// Component-wise product: the target lies on the Y axis at 0.3 times the point's
				// height.
				OpenTK.Vector4 target = v * new OpenTK.Vector4(0, 0.3f, 0,1);
				target.W = 1;
				float l = field.castRay(v, target, inset);
				// Moves v toward target by l*shrinkFac times the segment's length.
				v += (target-v)*l * shrinkFac;
				
				OpenTK.Vector4 vu = v;
				// Mirroring X makes both halves of the body sample the same side of the image.
				if(vu.X < 0) vu.X *= -1;
				vu *= toUV;
				
				vu = pickRay(plane, eye, vu);
				
				// The red channel is centered on 0.5: with red 0.75 and depthfac 0.2, h=0.05 moves
				// the point along the negated gradient.
				float h = (texDepth.getPixel(vu.Xy).X-0.5f)*depthfac;
				
				OpenTK.Vector3 grad = field.getGradient(v)*-1;
				
				OpenTK.Vector4 voff = v + new OpenTK.Vector4(grad, 0)*h;
				
				sverts.Add(voff);
				uverts.Add(vu);
				
				nverts.Add(grad);
				if(i>0) {
					minW.X = Math.Min(minW.X, v.X);
					minW.Y = Math.Min(minW.Y, v.Y);
					minW.Z = Math.Min(minW.Z, v.Z);
					
					maxW.X = Math.Max(maxW.X, v.X);
					maxW.Y = Math.Max(maxW.Y, v.Y);
					maxW.Z = Math.Max(maxW.Z, v.Z);
				} else {
					// The first point sets both bounds and later points widen them. The bounds use
					// the shrunk point before the depth offset.
					minW = maxW = v.Xyz;
				}
				
			}
			
			
		}
		
		
		/// <summary>
		/// Casts a ray from eye through v onto the plane and maps the hit X and Y from -1..1 to
		/// 0..1 with Y flipped: (0,0) gives (0.5,0.5) and (1,-1) gives (1,1). A miss leaves pos as
		/// the zero vector.
		/// </summary>
		public OpenTK.Vector4 pickRay(basic.Plane3D plane, OpenTK.Vector4 eye, OpenTK.Vector4 v) {
			OpenTK.Vector4 pos = new OpenTK.Vector4();
			basic.Ray3D camRay = basic.Ray3D.fromPositions(eye, v);
			if(plane.rayHit(camRay, out pos)) {
				pos = new OpenTK.Vector4(pos.X*0.5f+0.5f, -pos.Y*0.5f+0.5f, 0, 0);
			}
			return pos;
		}
		
	}
}
}
