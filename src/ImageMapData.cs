using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One downloaded image map: a picture drawn over the screen with tappable link areas.
/// </summary>
[Serializable]
public class ImageMapData
{
	public enum ImageMapState
	{
		Hidden,
		Showing,
		Visible,
		Hiding
	}

	public enum ImageLinkType
	{
		URL,
		FCommand
	}

	[Serializable]
	public class ImageLink
	{
		public Rect LinkArea;
		public ImageLinkType Type;
		public string Instructions;
	}

	public string Name;
	public ImageMapState State;
	public Color CurrentColor;
	/// <summary>
	/// GUI space, y down.
	/// </summary>
	public Rect ImageArea;
	public Texture2D MapTexture;
	public bool BlockInput;
	public ImageLink[] Links;

	/// <summary>
	/// Layout: name, block-input flag, image area (x, y, width, height), image length and PNG
	/// bytes, link count, then each link's area, type byte and instructions.
	/// </summary>
	public static ImageMapData Decode(BinaryReader r)
	{
		ImageMapData map = new ImageMapData();
		map.Name = r.ReadString();
		map.BlockInput = r.ReadBoolean();
		map.ImageArea = ReadRect(r);
		map.MapTexture = new Texture2D(2, 2);
		map.MapTexture.LoadImage(r.ReadBytes(r.ReadInt32()));
		map.Links = new ImageLink[r.ReadInt32()];
		for (int i = 0; i < map.Links.Length; i++)
		{
			map.Links[i] = new ImageLink();
			map.Links[i].LinkArea = ReadRect(r);
			map.Links[i].Type = (ImageLinkType)r.ReadByte();
			map.Links[i].Instructions = r.ReadString();
		}
		map.State = ImageMapState.Hidden;
		return map;
	}

	private static Rect ReadRect(BinaryReader r)
	{
		return new Rect(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	}
}
