using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using OpenTK.Graphics.OpenGL;

using OTK3.basic;

namespace OTK3._apps
{
	/// <summary>
	/// Reverses each value's bytes, so integers in the file are read as big-endian on a
	/// little-endian host. ReadString and ReadByte are not overridden and keep the base behaviour.
	/// </summary>
	class BinaryReader2: BinaryReader
	{
		public BinaryReader2(Stream stream):base(stream)
        {
        }

        public BinaryReader2(Stream stream, Encoding encoding):base(stream, encoding)
        {
        }

        /// <summary>Reads a 4-byte signed integer from the current stream.</summary>
        /// <returns>A 4-byte signed integer read from the current stream.</returns>
        /// <exception cref="T:System.ObjectDisposedException">The current stream is closed.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
        public override int ReadInt32()
		{
			byte[] scan0 = ReadBytes(4);
			Array.Reverse(scan0);
			int scan1 = BitConverter.ToInt32(scan0, 0);
			return scan1;
		}

		public override short ReadInt16()
		{
			byte[] scan0 = ReadBytes(2);
			Array.Reverse(scan0);
			int scan1 = BitConverter.ToInt16(scan0, 0);
			return (short)scan1;
		}

		public override long ReadInt64()
		{
			byte[] scan0 = ReadBytes(8);
			Array.Reverse(scan0);
			long scan1 = BitConverter.ToInt64(scan0, 0);
			return scan1;
		}

		public override uint ReadUInt32()
		{
			byte[] scan0 = ReadBytes(4);
			Array.Reverse(scan0);
			uint scan1 = BitConverter.ToUInt32(scan0, 0);
			return scan1;
		}
	}
	
	class App07b_ABRBrushes: App
    {
		private string fileName = paths.ress + "brushes.abr";

        public App07b_ABRBrushes()
        {
            // read binary file
            FileStream fileStream = File.Open(fileName, System.IO.FileMode.Open);

			BinaryReader reader;
			// On a big-endian host the plain reader already yields big-endian values.
			if (false != BitConverter.IsLittleEndian) {
				reader = new BinaryReader2(fileStream);
			} else {
				reader = new BinaryReader(fileStream);
			}
            
            int check5 = reader.ReadInt16();
			Console.WriteLine(check5);

            // Only versions 1 and 6 are handled; any other value reads nothing further.
            switch (check5)
            {
				case 1:
					readVer12(reader);
					break;

				case 6:
					readVer6(reader);
					break;

				default:
					break;

			}
			fileStream.Close();

		}


		private string readChars(BinaryReader ebr, int n)
		{
			byte[] chars = ebr.ReadBytes(n);
			string scan0 = "";
			for (int i=0; i<chars.Length; i++) 
				scan0 += ((char)chars[i]).ToString();

			return scan0;
		}

		private void readVer12(BinaryReader reader)
		{
		}

		private void readVer6(BinaryReader ebr)
		{
			int boundsLeft = 0;
			int boundsTop = 0;

			int fileVersion = ebr.ReadInt16();
			string brshID = readChars(ebr, 4);
			Console.WriteLine(brshID);
			string ccsat = readChars(ebr, 4);
			Console.WriteLine(ccsat);
			
			int ctshInt = ebr.ReadInt32();
			// Upper bound for the sample loop, taken as an absolute stream position.
			int brshTotalLen = ctshInt + 12;

			int sampleCnt = 0;
			while (ebr.BaseStream.Position < brshTotalLen - 1)
			{
				// info of the brush node.
				int nextPos = ebr.ReadInt32();
				// Rounds the node length up to a multiple of 4, e.g. 13 becomes 16, so cntLen is 3
				// padding bytes that are skipped after the sample.
				int roundpos = nextPos;
				while (roundpos % 4 != 0) roundpos++;
				int cntLen = roundpos - nextPos;
				// Uses BinaryReader's length-prefixed string format.
				string name = ebr.ReadString();
				
				// info for computed the data of brush
				switch (fileVersion) 
                {
					case 0x1:
						{
							int brushSampleCategory = ebr.ReadInt16();
							int brushSamplesInCategory = ebr.ReadInt16();
							int brushSize = ebr.ReadInt16();
							int brushAntiAlias = ebr.ReadInt16();
							int unknownBrushInt = ebr.ReadInt16();

							int boundTop = ebr.ReadInt32();
							int boundLeft = ebr.ReadInt32();
							int boundBottom = ebr.ReadInt32();
							// boundsLeft ends up holding the width (right minus left) and
							// boundsTop the height (bottom minus top). Only the first four Int32
							// values differ between sub-versions.
							boundsLeft = ebr.ReadInt32() - boundLeft;
							boundsTop = boundBottom - boundTop;

							break;
						}
					case 0x2:
						{
							// Sub-version 2 has 264 bytes before the bounds that are not parsed.
							byte[] scan0 = ebr.ReadBytes(264);

							int boundTop = ebr.ReadInt32();
							int boundLeft = ebr.ReadInt32();
							int boundBottom = ebr.ReadInt32();
							boundsLeft = ebr.ReadInt32() - boundLeft;
							boundsTop = boundBottom - boundTop;

							break;
						}
					default:
						{
							break;
						}
				}


				int brushSizeDesc = ebr.ReadInt16();
				byte brushCompression = ebr.ReadByte();
				// Uncompressed samples are width*height raw bytes. Compressed ones start with one
				// Int16 byte count per row, e.g. rows of 10, 12 and 8 bytes give 30 bytes to skip.
				if (brushCompression == 0)
				{
					byte[] scan0 = ebr.ReadBytes(boundsTop * boundsLeft);
				}
				else
				{
					int sumLen = 0;
					for (int i=0; i < boundsTop; i++)
                    {
						sumLen += ebr.ReadInt16();
					}

					byte[] scan0 = ebr.ReadBytes(sumLen);
				}

				sampleCnt++;

				// An unknown sub-version skips no trailer, which leaves the stream misaligned for
				// the next node.
				switch (fileVersion) 
                {
					case 0x1:
						{
							ebr.ReadBytes(cntLen);
							break;
						}
					case 0x2:
						{
							ebr.ReadBytes(8);
							ebr.ReadBytes(cntLen);
							break;
						}
				}
			}
		}
	}
}
