// Stand-in for the content server's art: blank placeholder images encoded as real PNG files.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ContentServer
{
	public static class Png
	{
		private static readonly uint[] CrcTable = MakeCrcTable();

		// A blank, opaque image of one grey (8-bit RGB, no interlace).
		public static byte[] Blank(int width, int height, byte grey = 0x80)
		{
			if (width < 1 || height < 1) throw new ArgumentOutOfRangeException(nameof(width), "image size must be at least 1x1");
			byte[] raw = new byte[height * (1 + width * 3)];
			for (int y = 0, i = 0; y < height; y++)
			{
				raw[i++] = 0; // filter: none
				for (int x = 0; x < width * 3; x++) raw[i++] = grey;
			}
			byte[] ihdr = new byte[13];
			WriteBigEndian(ihdr, 0, (uint)width);
			WriteBigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8; // bit depth
			ihdr[9] = 2; // colour type: RGB
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", Deflate(raw));
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static byte[] Deflate(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(data, 0, data.Length);
				return ms.ToArray();
			}
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			uint crc = 0xFFFFFFFFu;
			crc = Crc(crc, head, 4, 4);
			crc = Crc(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			WriteBigEndian(tail, 0, crc);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			s.Write(tail, 0, 4);
		}

		private static uint Crc(uint crc, byte[] data, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
				crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		private static void WriteBigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}
	}
}
