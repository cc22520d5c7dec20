/*
 * Wraps one file stream with a BinaryWriter and a BinaryReader that share its position, so reads
 * and writes move the same cursor; resetPos and lastPos jump to the start or the end. Vectors are
 * stored as three floats. Images are stored as width, height, bytes per pixel and a byte count,
 * followed by the raw bytes. kill closes the stream and both wrappers, and the finalizer calls it
 * while stream is set.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using OTK3.basic;
using OpenTK;



namespace OTK3.io {
	class MemStream{
		FileStream stream;
		BinaryWriter writer;
		BinaryReader reader;
		UnicodeEncoding	enc = new UnicodeEncoding();

		public bool busy;
		public string name = "unknown";
		public string fileName="";

		/// <summary>
		/// unused is not read. OpenOrCreate keeps existing content, so writes from position 0 overwrite
		/// in place without truncating.
		/// </summary>
		public MemStream(int unused, string fileName) {
			this.fileName = fileName;
			stream = new FileStream(fileName, FileMode.OpenOrCreate);
			writer = new BinaryWriter(stream);
			reader = new BinaryReader(stream);
		}
		~MemStream() {
			if (stream != null) kill();
		}
		public void kill() {
			stream.Close();
			writer.Dispose();
			reader.Dispose();
			stream.Dispose();
			Console.WriteLine("MemStream " + name + " disposed.");
		}

		public void resetPos(){
			stream.Position = 0;
		}
		public void lastPos(){
			stream.Position = stream.Length;
		}
		
		public void writeBytes(byte[] data){
			writer.Write(data);
		}
		public byte[] readBytes(int count){
			return reader.ReadBytes(count);
		}

		public void writeInt(int val){
			writer.Write(val);
		}
		public int readInt(){
			return reader.ReadInt32();
		}
		public void writeBool(bool val){
			writer.Write(val);
		}
		public bool readBool(){
			return reader.ReadBoolean();
		}
		public void writeFloat(float val){
			writer.Write(val);
		}
		public float readFloat(){
			return reader.ReadSingle();
		}
		public void writeString(string text){
			// BinaryWriter puts a 7-bit encoded length before the string, so only readString can
			// read it back.
			writer.Write(text);
		}
		public string readString(){
			return reader.ReadString();
		}
		/// <summary>
		/// W is not written; readVec4 sets it to 1 on the way back.
		/// </summary>
		public void writeVec(Vector4 v) {
			writer.Write(v.X);
			writer.Write(v.Y);
			writer.Write(v.Z);
		}
		public Vector4 readVec4() {
			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			float z = reader.ReadSingle();
			return new Vector4(x, y, z, 1);
		}
		public void writeVec(Vector3 v) {
			writer.Write(v.X);
			writer.Write(v.Y);
			writer.Write(v.Z);
		}
		public Vector3 readVec3() {
			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			float z = reader.ReadSingle();
			return new Vector3(x, y, z);
		}
		/// <summary>
		/// A 2×2 RGBA image is written as 2, 2, 4, 16 and then its 16 bytes.
		/// </summary>
		public void writeRawImage(int w, int h, int bpp, byte[] data) {
			writer.Write(w);
			writer.Write(h);
			writer.Write(bpp);
			writer.Write(data.Length);
			writer.Write(data);
		}
		public byte[] readRawImage(out int w, out int h, out int bpp) {
			w=reader.ReadInt32();
			h=reader.ReadInt32();
			bpp=reader.ReadInt32();
			int cnt = reader.ReadInt32();
			return reader.ReadBytes(cnt);
		}
		public void writeTexture(HWTexture tex){
			// The bytes per pixel value is written as 4 here, and readTexture ignores the stored
			// value and builds a 4-channel texture.
			writeRawImage(tex.tw, tex.th, 4, tex.getByteArray());
		}
		public HWTexture readTexture(){
			int w, h, bpp;
			byte[] bytes=readRawImage(out w, out h, out bpp);
			HWTexture tex = new HWTexture(w, h, 4);
			tex.setByteArray(bytes, 4, true);
			return tex;
		}
		/// <summary>
		/// The stored width and height are read but not checked against tex.
		/// </summary>
		public void readTextureTo(HWTexture tex) {
			int w, h, bpp;
			byte[] bytes = readRawImage(out w, out h, out bpp);
			tex.setByteArray(bytes, 4, true);
		}
	}
}
