/*
 * Sends JSON requests to a base server address, passes replies to a callback, and converts
 * textures to and from Base64 image data. request uses GET when postData is null and POST
 * otherwise, sends postData serialized as the body, and records in online whether the call
 * succeeded. It closes the reply once the handler returns, so the handler must read it there with
 * readData or readDataAs.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using OTK3.basic;

namespace OTK3.io {
	class WebAPI {
		public string server;
		public bool online;

		public WebAPI(string server){
			this.server = server;
		}

		public delegate void Handler(WebResponse response);
		/// <summary>
		/// Because this is async void, callers cannot await it or catch its errors, and after
		/// ConfigureAwait(false) the handler may run off the calling thread.
		/// </summary>
		public async void request(string api, object postData, Handler handler){
			string url = server + api;
			WebResponse response = null;

			string method = (postData == null) ? "GET" : "POST";
			Console.WriteLine(method + " request started: " + api);

			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.ContentType = "application/json";
				request.Method = method;

				request.Proxy = null;

				if (postData != null){
					using(StreamWriter writer = new StreamWriter(request.GetRequestStream())){
						writer.Write(JsonConvert.SerializeObject(postData));
						writer.Close();
					}
				}

				response = await request.GetResponseAsync().ConfigureAwait(false);
				online = true;
			}
			catch(Exception ex) {
				string err = ex.Message;
				Console.WriteLine(ex.Message);
				online = false;
			}
			// The handler is skipped on failure, so callers see errors only through online and the
			// console.
			if (response != null && handler!=null) {
				handler(response);
			}
			// frees the connection even if the handler left the reply unread (2 per server at a time)
			response?.Close();
		}
		public T readDataAs<T>(WebResponse response){
			return JsonConvert.DeserializeObject<T>(readData(response));
		}
		/// <summary>
		/// Returns an empty string if reading fails, and readDataAs passes that on to the
		/// deserializer.
		/// </summary>
		public string readData(WebResponse response){
			string responseData = "";
			try {
				using(StreamReader reader=new StreamReader(response.GetResponseStream())) {
					responseData = reader.ReadToEnd();
				}
			}
			catch(Exception ex){
				Console.WriteLine(ex.Message);
			}
			return responseData;
		}
		public HWTexture readImage(string imagedata, bool save){
			HWTexture tex = new HWTexture(Convert.FromBase64String(imagedata), 4);
			tex.channels = 3;
			if(save){
				tex.bitmap.Save(Path.Combine(Path.GetTempPath(), "test.png"));
			}
			return tex;
		}
		public string writeImage(HWTexture tex){
			string data="";
			using(MemoryStream ms=new MemoryStream()){
				tex.bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				byte[] bytes = ms.ToArray();
				data = Convert.ToBase64String(bytes);				
			}
			return data;
		}
	}
}
