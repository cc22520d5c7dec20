/*
 * Builds a binary record by appending bytes to a list, and reads it back through an array snapshot
 * and the cursor pos. Writers append to data and clear readable; readers call open when needed,
 * which copies data into byteData, and then advance pos by the size of the value. Strings, nested
 * arrays and raw bytes carry an int length prefix, and a chunk pairs a name string with a nested
 * array, so reads must follow the same order as the writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using OpenTK;

namespace OTK3.io {
	class ByteArray {
		byte[] byteData;
		public int pos=0;
		/// <summary>
		/// False whenever data has changed since the last snapshot, so the next read or save takes
		/// a fresh one.
		/// </summary>
		bool readable = false;

		internal List<byte> data=new List<byte>();
		UnicodeEncoding enc = new UnicodeEncoding();
		public string name="";

		public ByteArray(){
		}
		public ByteArray(string name){
			this.name = name;
		}
		/// <summary>
		/// Measured against data, not against the snapshot.
		/// </summary>
		public bool EOF{
			get{return pos>=data.Count;}
		}
		public void save(string fileName){
			if(!readable){open();}
			// create a file and write bytes to it
			using(BinaryWriter writer=new BinaryWriter(File.Open(fileName, FileMode.Create))){
				writer.Write(byteData);
			}
		}
		public static ByteArray load(string fileName){
			ByteArray bytes = new ByteArray();
			// The file stream is closed after reading, and a single Read is relied on to fill the
			// array.
			using(FileStream fs=File.Open(fileName, FileMode.Open)){
				int fLen = (int)fs.Length;
				byte[] data=new byte[fLen];
				fs.Read(data, 0, fLen);
				bytes.data.AddRange(data);
			}
			return bytes;
		}

		public void writeInt(int val){
			byte[] bytes = BitConverter.GetBytes(val);
			data.AddRange(bytes);
			readable = false;
		}
		public void writeFloat(float val){
			byte[] bytes = BitConverter.GetBytes(val);
			data.AddRange(bytes);
			readable = false;
		}
		public void writeDouble(double val){
			byte[] bytes = BitConverter.GetBytes(val);
			data.AddRange(bytes);
			readable = false;
		}
		public void writeVertex(Vector3 v){
			writeFloat(v.X);
			writeFloat(v.Y);
			writeFloat(v.Z);
		}
		public void writeVector(Vector4 v){
			writeFloat(v.X);
			writeFloat(v.Y);
			writeFloat(v.Z);
			writeFloat(v.W);
		}	
		public void writeString(string str){
			// These are UTF-16 bytes, so the prefix counts bytes: "ab" is stored as 4, then 4
			// bytes.
			byte[] bytes = enc.GetBytes(str);
			writeInt(bytes.Length);
			data.AddRange(bytes);
			readable = false;
		}
		public void writeByteArray(ByteArray bytes){
			writeInt(bytes.data.Count);
			data.AddRange(bytes.data);
			readable = false;
		}
		public void writeRawBytes(byte[] bytes){
			writeInt(bytes.Length);
			data.AddRange(bytes);
			readable = false;
		}
		public void writeChunk(ByteArray bytes) {
			writeString(bytes.name);
			writeByteArray(bytes);
		}
		/// <summary>
		/// Writes made after this call are seen by reads only after the next snapshot.
		/// </summary>
		public void open(){
			byteData=data.ToArray();
			readable = true;		
		}
		public int readInt(){
			if(!readable)open();
			int res=BitConverter.ToInt32(byteData, pos);
			pos+=4;
			return res;	
		}
		public int readShort(){
			if(!readable)open();
			short res=BitConverter.ToInt16(byteData, pos);
			pos+=2;
			return res;	
		}
		public double readDouble(){
			if(!readable)open();
			double res=BitConverter.ToDouble(byteData, pos);
			pos+=8;
			return res;	
		}
		public float readFloat(){
			if(!readable)open();
			float res=BitConverter.ToSingle(byteData, pos);
			pos+=4;
			return res;			
		}
		public Vector3 readVertex(){
			if(!readable)open();
			float x = readFloat();
			float y = readFloat();
			float z = readFloat();
			return new Vector3(x, y, z);
		}
		public Vector4 readVector(){
			if(!readable)open();
			float x = readFloat();
			float y = readFloat();
			float z = readFloat();
			float w = readFloat();
			return new Vector4(x, y, z, w);
		}
		public string readString(){
			if(!readable)open();
			int len = readInt();
			string str = enc.GetString(byteData, pos, len);
			pos+=len;
			return str;
		}
		public ByteArray readByteArray(){
			if(!readable)open();
			int len = readInt();
			ByteArray bytes=new ByteArray();
			for(int i=0; i<len; i++){
				// Copies from data rather than byteData, then moves pos past the copied bytes.
				bytes.data.Add(data[pos+i]);
			}
			pos+=len;
			return bytes;
		}
		/// <summary>
		/// Reverse of writeChunk: reads a name string, then a length-prefixed nested array, and
		/// gives that name back to the array.
		/// </summary>
		public ByteArray readChunk(){
			if(!readable)open();
			string name = readString();
			ByteArray result = readByteArray();
			result.name = name;
			return result;
		}
	}
}
