// Stand-in for the content server's stored content: image maps read from a plain text description and encoded the way ImageMapManager reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace ContentServer
{
	public sealed class MapLink
	{
		public float X, Y, Width, Height;
		public byte Type; // 0 = URL, 1 = FCommand
		public string Instructions;
	}

	public sealed class MapDescription
	{
		public string Name;
		public bool BlockInput;
		public float X, Y, Width, Height;
		public List<MapLink> Links = new List<MapLink>();
	}

	public static class ContentDescription
	{
		public const ulong Validator = 3571256498578981ul;
		public const float ScreenWidth = 1024f, ScreenHeight = 768f;

		// Lines: "map NAME", "block true|false", "area X Y W H", "link X Y W H URL|FCommand INSTRUCTIONS";
		// '#' starts a comment line; "block" and "area" and "link" belong to the last "map".
		public static List<MapDescription> Parse(string text)
		{
			List<MapDescription> maps = new List<MapDescription>();
			string[] lines = text.Replace("\r", "").Split('\n');
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				MapDescription map = maps.Count > 0 ? maps[maps.Count - 1] : null;
				string where = "line " + (n + 1) + ": ";
				if (w[0] != "map" && map == null) throw new FormatException(where + "'" + w[0] + "' before any 'map'");
				switch (w[0])
				{
					case "map":
						if (w.Length != 2) throw new FormatException(where + "expected 'map NAME'");
						maps.Add(new MapDescription { Name = w[1] });
						break;
					case "block":
						if (w.Length != 2 || !bool.TryParse(w[1], out map.BlockInput)) throw new FormatException(where + "expected 'block true|false'");
						break;
					case "area":
						if (w.Length != 5) throw new FormatException(where + "expected 'area X Y W H'");
						float[] a = Rect(w, where);
						map.X = a[0]; map.Y = a[1]; map.Width = a[2]; map.Height = a[3];
						break;
					case "link":
						if (w.Length < 7) throw new FormatException(where + "expected 'link X Y W H URL|FCommand INSTRUCTIONS'");
						float[] r = Rect(w, where);
						byte type = w[5] == "URL" ? (byte)0 : w[5] == "FCommand" ? (byte)1 : throw new FormatException(where + "link type must be URL or FCommand");
						string instructions = string.Join(" ", w, 6, w.Length - 6);
						map.Links.Add(new MapLink { X = r[0], Y = r[1], Width = r[2], Height = r[3], Type = type, Instructions = instructions });
						break;
					default:
						throw new FormatException(where + "unknown keyword '" + w[0] + "'");
				}
			}
			foreach (MapDescription m in maps)
				if (m.Width < 1 || m.Height < 1) throw new FormatException("map " + m.Name + " has no 'area'");
			return maps;
		}

		private static float[] Rect(string[] w, string where)
		{
			float[] r = new float[4];
			for (int i = 0; i < 4; i++)
				if (!float.TryParse(w[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out r[i])) throw new FormatException(where + "'" + w[i + 1] + "' is not a number");
			if (r[2] <= 0 || r[3] <= 0 || r[0] < 0 || r[1] < 0 || r[0] + r[2] > ScreenWidth || r[1] + r[3] > ScreenHeight)
				throw new FormatException(where + "rectangle lies outside " + ScreenWidth + "x" + ScreenHeight);
			return r;
		}

		// The content layout: validator, map count, then each map with its placeholder PNG and links.
		public static byte[] Encode(IList<MapDescription> maps)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					bw.Write(Validator);
					bw.Write(maps.Count);
					foreach (MapDescription m in maps)
					{
						bw.Write(m.Name);
						bw.Write(m.BlockInput);
						bw.Write(m.X); bw.Write(m.Y); bw.Write(m.Width); bw.Write(m.Height);
						byte[] png = Png.Blank((int)Math.Round(m.Width), (int)Math.Round(m.Height));
						bw.Write(png.Length);
						bw.Write(png);
						bw.Write(m.Links.Count);
						foreach (MapLink l in m.Links)
						{
							bw.Write(l.X); bw.Write(l.Y); bw.Write(l.Width); bw.Write(l.Height);
							bw.Write(l.Type);
							bw.Write(l.Instructions);
						}
					}
				}
				return ms.ToArray();
			}
		}

		public static byte[] Load(string path)
		{
			return Encode(Parse(File.ReadAllText(path)));
		}

		public static string Hash(byte[] content)
		{
			return Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant();
		}

		// The response body: "true, hash, content" when the client's hash differs, else "false, hash".
		public static byte[] Answer(byte[] content, string clientHash)
		{
			string hash = Hash(content);
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					bw.Write(clientHash != hash);
					bw.Write(hash);
					if (clientHash != hash)
						bw.Write(content);
				}
				return ms.ToArray();
			}
		}
	}
}
