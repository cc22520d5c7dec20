/*
 * Static helpers that turn split text tokens into numbers and vectors, and turn backslashes in
 * paths into forward slashes.
 */
using System;
using System.Globalization;
using OpenTK;
using OTK3.basic;

namespace OTK3.io {
	class TextParser {
		/// <summary>
		/// Unparsable input, such as null or "1.5", returns 0 instead of throwing.
		/// </summary>
		public static int getInt(string id){
			int i;
			if(Int32.TryParse(id, out i)){
				return i;
			}
			else
				return 0;
		}
		public static Vector2 getVector2(string[] arr){
			// Index 0 is skipped, so arr[1..] hold the values, read with '.' as decimal separator.
			float x = float.Parse(arr[1], CultureInfo.InvariantCulture);
			float y = float.Parse(arr[2], CultureInfo.InvariantCulture);
			return new Vector2(x, y);
		}
		public static Vector3 getVector3(string[] arr){
			float x = float.Parse(arr[1], CultureInfo.InvariantCulture);
			float y = float.Parse(arr[2], CultureInfo.InvariantCulture);
			float z = float.Parse(arr[3], CultureInfo.InvariantCulture);
			return new Vector3(x, y, z);			
		}
		/// <summary>
		/// Scales each component before appending W 1: tokens 1, 2, 3 with scale (2, 2, 2) give (2,
		/// 4, 6, 1).
		/// </summary>
		public static Vector4 getVector4(string[] arr, Vector3 scale){
			return new Vector4(getVector3(arr) * scale, 1);
		}
		public static Vector4 getVector4(string[] arr){
			return new Vector4(getVector3(arr), 1);
		}
		/// <summary>
		/// For example, a\b\c.png becomes a/b/c.png.
		/// </summary>
		public static string flattenPath(string filename){
			return String.Join("/", filename.Split('\\'));
		}
	}
}
