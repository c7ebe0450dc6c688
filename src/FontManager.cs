using UnityEngine;
using System.IO;

/// <summary>
/// Manage all the fonts used by the game.
/// </summary>
public class FontManager : SpriteManager 
{
    public TextAsset CharacterMap;
	
    /// <summary>
    /// Indexed by font then by character code minus 33.
    /// </summary>
    protected Rect[][] m_character_locations;
	
    protected override void Initialize()
    {
        base.Initialize(); // This loads in our sprites.
		
        // Layout: font count, then for each font a character count followed by four 32-bit
        // integers per character.
        using (MemoryStream memstream = new MemoryStream(this.CharacterMap.bytes))
		using (BinaryReader reader = new BinaryReader(memstream)) // Read all the file contents
		{
			int count = reader.ReadInt32(); // Font count
			this.m_character_locations = new Rect[count][];
			for (int i = 0; i < count; ++i) // For each font
			{
				int char_count = reader.ReadInt32(); // Character count for font
				this.m_character_locations[i] = new Rect[char_count];
				for (int j = 0; j < char_count; ++j) // For each character
				{
					this.m_character_locations[i][j] = new Rect(
						(float) reader.ReadInt32(),
						(float) reader.ReadInt32(), 
						(float) reader.ReadInt32(), 
						(float) reader.ReadInt32());
				}
			}
		}
        
        this.CharacterMap = null; // Cleanup – it's worthless now.
    }
	
    public StringInfo CreateString(string text, int font, TextAnchor anchor)
    {
        return new StringInfo(this)
        {
            Font = font,
            Anchor = anchor,
            Text = text
        };
    }
	
    public SpriteData CreateCharacter(int font, char c)
    {
        // Index 0 is character code 33, so space and codes below it are out of range.
        return this.GetSprite(this.m_character_locations[font][c - 33]);
    }
}
