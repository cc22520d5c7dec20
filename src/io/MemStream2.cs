/*
 * Builds and reads a binary record in an in-memory stream that can be loaded from a whole file or
 * saved to one. Reads and writes share one position, so reset must be called after writing before
 * reading from the start. Ints, floats and bools use BitConverter bytes, strings use a char count
 * followed by two bytes per char, and matrices use four rows of four floats.
 */
using System;
using System.IO;
using OpenTK;
using OTK3.basic;

namespace OTK3.io {
	class MemStream2 {
		MemoryStream data=new MemoryStream();
		/// <summary>
		/// On failure the previous stream is kept and false is returned; loadNew ignores that
		/// result, so a missing file yields an empty stream.
		/// </summary>
		public bool load(string filename){
			try {
				byte[] bytes = File.ReadAllBytes(filename);
				data = new MemoryStream(bytes);
				return true;
			}
			catch {
				Console.WriteLine(filename + " not found.");
				return false;	
			}
		}
		public static MemStream2 loadNew(string filename){
			MemStream2 ms = new MemStream2();
			ms.load(filename);
			return ms;
		}
		public void save(string filename){
			FileStream file = File.Create(filename);
			byte[] bytes = data.ToArray();
			file.Write(bytes, 0, bytes.Length);
			file.Close();
			Console.WriteLine(filename + " saved.");
		}

		public void reset(){
			data.Position = 0;
		}
		public void writeInt(int val){
			byte[] bytes = BitConverter.GetBytes(val);
			data.Write(bytes, 0, bytes.Length);
		}
		public int readInt(){
			byte[] bytes=new byte[4];
			data.Read(bytes, 0, 4);
			return BitConverter.ToInt32(bytes, 0);
		}
		public void writeFloat(float val){
			byte[] bytes = BitConverter.GetBytes(val);
			data.Write(bytes, 0, bytes.Length);
		}
		public float readFloat(){
			byte[] bytes = new byte[4];
			data.Read(bytes, 0, 4);
			return BitConverter.ToSingle(bytes, 0);
		}
		public void writeBool(bool val){
			byte[] bytes = BitConverter.GetBytes(val);
			data.Write(bytes, 0, bytes.Length);
		}
		public bool readBool(){
			byte[] bytes = new byte[1];
			data.Read(bytes, 0, 1);
			return BitConverter.ToBoolean(bytes, 0);
		}
		public void writeString(string str){
			// The prefix counts chars, not bytes: "abc" writes 3, then 6 bytes.
			writeInt(str.Length);
			foreach (char ch in str.ToCharArray()){
				 data.Write( BitConverter.GetBytes(ch), 0, 2);
			}
		}
		public string readString(){
			int len = readInt();
			string str = "";
			for(int i=0; i<len; i++){
				byte[] bytes = new byte[2];
				data.Read(bytes, 0, 2);
				str += BitConverter.ToChar(bytes, 0).ToString();
			}
			return str;
		}
		public void writeVec(Vector4 v){
			writeFloat(v.X);
			writeFloat(v.Y);
			writeFloat(v.Z);
			writeFloat(v.W);
		}
		public Vector4 readVec(){
			return new Vector4(readFloat(), readFloat(), readFloat(), readFloat());
		}
		public void writeMat(Matrix4 mat){
			writeVec(mat.Row0);
			writeVec(mat.Row1);
			writeVec(mat.Row2);
			writeVec(mat.Row3);
		}
		public Matrix4 readMat(bool normalize=true){
			Matrix4 mat = new Matrix4(readVec(), readVec(), readVec(), readVec());
			// Rebuilds the first three xyz rows as orthonormal axes through cross products,
			// starting from rows 1 and 2; the W components and Row3 stay as read.
			if(normalize){
				mat.Row0.Xyz = Vector3.Cross(mat.Row1.Xyz, mat.Row2.Xyz).Normalized();
				mat.Row1.Xyz = Vector3.Cross(mat.Row2.Xyz, mat.Row0.Xyz).Normalized();
				mat.Row2.Xyz = Vector3.Cross(mat.Row0.Xyz, mat.Row1.Xyz).Normalized();
			}
			return mat;
		}
	}
}
