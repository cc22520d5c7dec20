/*
 * Opens an ABR brush file and walks its headers and brush records, printing a few values to the
 * console and keeping none of them. Integers in the file are read big-endian: on little-endian
 * hosts a BinaryReader subclass reverses the bytes of each multi-byte integer. The file's leading
 * Int16 selects the parser. Version 6 loops over brush records: it reads each record's bounds,
 * then skips its pixel data and trailing bytes. Version 1 reads nothing, and any other version is
 * ignored.
 */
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
	/// Reverses the bytes of 16, 32 and 64-bit signed reads and 32-bit unsigned reads, so they
	/// decode big-endian data on a little-endian host; ReadByte and ReadString keep the base
	/// behaviour.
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
			byte[] bytes = ReadBytes(4);
			Array.Reverse(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}

		public override short ReadInt16()
		{
			byte[] bytes = ReadBytes(2);
			Array.Reverse(bytes);
			return BitConverter.ToInt16(bytes, 0);
		}

		public override long ReadInt64()
		{
			byte[] bytes = ReadBytes(8);
			Array.Reverse(bytes);
			return BitConverter.ToInt64(bytes, 0);
		}

		public override uint ReadUInt32()
		{
			byte[] bytes = ReadBytes(4);
			Array.Reverse(bytes);
			return BitConverter.ToUInt32(bytes, 0);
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
			// A big-endian host already reads the file's byte order natively, so only
			// little-endian hosts need the swapping reader.
			if (false != BitConverter.IsLittleEndian) {
				reader = new BinaryReader2(fileStream);
			} else {
				reader = new BinaryReader(fileStream);
			}
            
            int version = reader.ReadInt16();
			Console.WriteLine(version);

            switch (version)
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


		/// <summary>
		/// Each byte becomes exactly one char with no text decoding, so n bytes always yield an
		/// n-character string.
		/// </summary>
		private string readChars(BinaryReader ebr, int n)
		{
			byte[] chars = ebr.ReadBytes(n);
			string text = "";
			for (int i=0; i<chars.Length; i++) 
				text += ((char)chars[i]).ToString();

			return text;
		}

		private void readVer12(BinaryReader reader)
		{
		}

		private void readVer6(BinaryReader ebr)
		{
			int width = 0;
			int height = 0;

			int subVersion = ebr.ReadInt16();
			string brshID = readChars(ebr, 4);
			Console.WriteLine(brshID);
			string sectionKey = readChars(ebr, 4);
			Console.WriteLine(sectionKey);
			
			int sectionLength = ebr.ReadInt32();
			// The loop compares this value against the absolute stream position; for example,
			// sectionLength 1000 lets records be read while Position is below 1011.
			int brshTotalLen = sectionLength + 12;

			int sampleCnt = 0;
			while (ebr.BaseStream.Position < brshTotalLen - 1)
			{
				// info of the brush node.
				int nextPos = ebr.ReadInt32();
				// cntLen is the number of bytes needed to round nextPos up to a multiple of 4; for
				// example, nextPos 1001 gives roundpos 1004 and cntLen 3. That count is skipped at
				// the end of the record.
				int roundpos = nextPos;
				while (roundpos % 4 != 0) roundpos++;
				int cntLen = roundpos - nextPos;
				// BinaryReader.ReadString expects a 7-bit-encoded length prefix before the
				// characters.
				string name = ebr.ReadString();
				
				// info for computed the data of brush
				switch (subVersion) 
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
							// width ends up holding right minus left and height bottom minus
							// top. Only the first four Int32
							// values differ between sub-versions.
							width = ebr.ReadInt32() - boundLeft;
							height = boundBottom - boundTop;

							break;
						}
					case 0x2:
						{
							// Sub-version 2 places 264 bytes before the bounds, and they are
							// discarded here.
							byte[] skipped = ebr.ReadBytes(264);

							int boundTop = ebr.ReadInt32();
							int boundLeft = ebr.ReadInt32();
							int boundBottom = ebr.ReadInt32();
							width = ebr.ReadInt32() - boundLeft;
							height = boundBottom - boundTop;

							break;
						}
					// For other sub-versions, width and height keep the values from the previous
					// record, or 0 for the first record.
					default:
						{
							break;
						}
				}


				int brushSizeDesc = ebr.ReadInt16();
				byte brushCompression = ebr.ReadByte();
				// Uncompressed data is width times height bytes. Compressed data starts with one
				// Int16 byte count per row, and their sum is skipped; for example, rows of 10, 12
				// and 8 bytes skip 30 bytes.
				if (brushCompression == 0)
				{
					byte[] skipped = ebr.ReadBytes(height * width);
				}
				else
				{
					int sumLen = 0;
					for (int i=0; i < height; i++)
                    {
						sumLen += ebr.ReadInt16();
					}

					byte[] skipped = ebr.ReadBytes(sumLen);
				}

				sampleCnt++;

				// Sub-versions other than 1 and 2 skip no trailing bytes.
				switch (subVersion) 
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
