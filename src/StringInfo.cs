/*
 * Lays out a string as one sprite per character, obtained from the FontManager and handed back to
 * it when the text is replaced or hidden. Text, Font, MaxLineWidth and ChangeFont start again from
 * the text as set and call ParseText, which releases the old sprites, splits lines on '\n' and
 * '\r', creates sprites, wraps at spaces, then calls MeasureCaption and AlignCharacters in that
 * order. Every character sprite gets the same Position; each one's place within the caption comes
 * from the Origin that AlignCharacters gives it. Appearance setters store the value and push it to
 * the sprites that exist.
 */
using UnityEngine;
using System.Collections;

public class StringInfo : ISprite
{
    /// <summary>
    /// Sizes in unscaled sprite units: OverallSize.x is the widest line and OverallSize.y the sum
    /// of line heights; LineSizes holds one width and height per line.
    /// </summary>
    private struct CaptionMeasurement
    {
        public Vector2 OverallSize;

        public Vector2[] LineSizes;
    }

    /// <summary>
    /// Creates character sprites through CreateCharacter and takes them back through ReleaseSprite;
    /// this class holds each sprite until it releases it.
    /// </summary>
    protected FontManager m_parent;

    /// <summary>
    /// ParseText reads this; Visible re-parses it as it stands, while Text, Font, MaxLineWidth and
    /// ChangeFont first reset it from m_unwrapped_text.
    /// </summary>
    protected string m_text = string.Empty;

    /// <summary>
    /// The text as set; m_text also holds the line breaks that wrapping inserted.
    /// </summary>
    private string m_unwrapped_text = string.Empty;

    /// <summary>
    /// Starts as TextAnchor.UpperLeft, the enum's zero value.
    /// </summary>
    private TextAnchor m_anchor;

    /// <summary>
    /// Zero or less turns wrapping off; otherwise it is compared with the scaled width of the line
    /// built so far.
    /// </summary>
    protected int maxLineWidth;

    /// <summary>
    /// Font id passed to CreateCharacter for each non-space character.
    /// </summary>
    protected int m_font;

    private Vector2 position = Vector2.zero;

    /// <summary>
    /// Width of one space: added unscaled when measuring and aligning, multiplied by scale.x when
    /// wrapping.
    /// </summary>
    private float m_space_size = 5f;

    /// <summary>
    /// x is added after every character, the last one included; y is added to each character's
    /// height when finding a line's height.
    /// </summary>
    private Vector2 m_char_spacing = new Vector2(2f, 0f);

    private int order;

    private int layer;

    private Color color = Color.white;

    private Vector2 scale = new Vector2(1f, 1f);

    private float rotation;

    /// <summary>
    /// One array per line and one entry per character; spaces are null entries with no sprite. The
    /// whole field is null after ReleaseCharacters and for empty text.
    /// </summary>
    protected SpriteData[][] m_lines;

    /// <summary>
    /// Kept in step with m_lines by ParseText and the spacing setters; AlignCharacters reads it
    /// rather than measuring again.
    /// </summary>
    private CaptionMeasurement m_caption_size;

    private bool visible = true;

    /// <summary>
    /// A null value is stored as empty; assigning the current text does nothing, and empty text
    /// releases every sprite.
    /// </summary>
    public string Text
    {
        get
        {
            return m_unwrapped_text;
        }
        set
        {
            if (value == null)
            {
                value = string.Empty;
            }
            if (value != m_unwrapped_text)
            {
                m_text = m_unwrapped_text = value;
                ParseText();
            }
        }
    }

    public float SpaceSize
    {
        get
        {
            return m_space_size;
        }
        set
        {
            m_space_size = value;
            // Re-measures and re-aligns; the sprites and the wrapping stay until the next parse.
            if (m_lines != null)
            {
                m_caption_size = MeasureCaption();
            }
            AlignCharacters();
        }
    }

    public Vector2 Spacing
    {
        get
        {
            return m_char_spacing;
        }
        set
        {
            // As with SpaceSize, re-measures and re-aligns without re-wrapping; with no sprites
            // only the value is stored.
            m_char_spacing = value;
            if (m_lines != null)
            {
                m_caption_size = MeasureCaption();
            }
            AlignCharacters();
        }
    }

    public TextAnchor Anchor
    {
        get
        {
            return m_anchor;
        }
        set
        {
            // Only re-aligns; no sprites are created or released and the stored caption size is
            // reused.
            if (m_anchor != value)
            {
                m_anchor = value;
                AlignCharacters();
            }
        }
    }

    public int MaxLineWidth
    {
        get
        {
            return maxLineWidth;
        }
        set
        {
            // Always re-parses, even for the same value, because wrapping depends on it; the
            // wrapping starts again from the text as set.
            maxLineWidth = value;
            m_text = m_unwrapped_text;
            ParseText();
        }
    }

    public int Font
    {
        get
        {
            return m_font;
        }
        set
        {
            // Re-parses only on a real change, starting from the text as set.
            if (m_font != value)
            {
                m_font = value;
                m_text = m_unwrapped_text;
                ParseText();
            }
        }
    }

    /// <summary>
    /// Sets text and font with a single parse, and parses even when neither changed.
    /// </summary>
    public void ChangeFont(string text, int font)
    {
        m_text = m_unwrapped_text = text;
        m_font = font;
        ParseText();
    }

    /// <summary>
    /// Stores the color and pushes it to every existing character sprite, skipping spaces;
    /// ParseText gives new sprites the stored color too.
    /// </summary>
    public Color Color
    {
        get
        {
            return color;
        }
        set
        {
            color = value;
            if (m_lines != null)
            {
                for (int i = 0; i < m_lines.Length; i++)
                {
                    for (int j = 0; j < m_lines[i].Length; j++)
                    {
                        if (m_lines[i][j] != null)
                        {
                            m_lines[i][j].Color = color;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// All character sprites share this one position; their placement within the caption is carried
    /// by the Origin values from AlignCharacters, so moving the caption needs no re-layout.
    /// </summary>
    public Vector2 Position
    {
        get
        {
            return position;
        }
        set
        {
            position = value;
            if (m_lines != null)
            {
                for (int i = 0; i < m_lines.Length; i++)
                {
                    for (int j = 0; j < m_lines[i].Length; j++)
                    {
                        if (m_lines[i][j] != null)
                        {
                            m_lines[i][j].Position = position;
                        }
                    }
                }
            }
        }
    }

    public int Order
    {
        get
        {
            return order;
        }
        set
        {
            order = value;
            if (m_lines != null)
            {
                for (int i = 0; i < m_lines.Length; i++)
                {
                    for (int j = 0; j < m_lines[i].Length; j++)
                    {
                        if (m_lines[i][j] != null)
                        {
                            m_lines[i][j].Order = order;
                        }
                    }
                }
            }
        }
    }

    public int Layer
    {
        get
        {
            return layer;
        }
        set
        {
            layer = value;
            if (m_lines != null)
            {
                for (int i = 0; i < m_lines.Length; i++)
                {
                    for (int j = 0; j < m_lines[i].Length; j++)
                    {
                        if (m_lines[i][j] != null)
                        {
                            // Sets the layer of each character sprite's gObject.
                            m_lines[i][j].gObject.layer = layer;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pushed to every sprite and applied to sprites from later parses, but it does not re-wrap or
    /// re-measure: MeasureCaption and AlignCharacters use unscaled BaseSize, while wrapping
    /// multiplies by scale.x at parse time.
    /// </summary>
    public Vector2 Scale
    {
        get
        {
            return scale;
        }
        set
        {
            scale = value;
            if (m_lines != null)
            {
                for (int i = 0; i < m_lines.Length; i++)
                {
                    for (int j = 0; j < m_lines[i].Length; j++)
                    {
                        if (m_lines[i][j] != null)
                        {
                            m_lines[i][j].Scale = scale;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets both axes to s and goes through Scale so the sprites are updated.
    /// </summary>
    public void SetScale(float s)
    {
        scale.x = scale.y = s;
        Scale = scale;
    }

    /// <summary>
    /// Fixed at zero; setting it only logs an error and stores nothing, while each character
    /// sprite's own Origin is set by AlignCharacters.
    /// </summary>
    public Vector2 Origin
    {
        get
        {
            return Vector2.zero;
        }
        set
        {
            Debug.LogError("StringInfo does not implement the Origin property!");
        }
    }

    public float Rotation
    {
        get
        {
            return rotation;
        }
        set
        {
            // Pushed to existing sprites and applied to new ones in ParseText.
            rotation = value;
            if (m_lines != null)
            {
                for (int i = 0; i < m_lines.Length; i++)
                {
                    for (int j = 0; j < m_lines[i].Length; j++)
                    {
                        if (m_lines[i][j] != null)
                        {
                            m_lines[i][j].Rotation = rotation;
                        }
                    }
                }
            }
        }
    }

    public bool Visible
    {
        get
        {
            return visible;
        }
        set
        {
            // Hiding releases every sprite back to the FontManager; showing again re-parses
            // m_text, which keeps earlier wrap breaks. Text set while hidden is still parsed,
            // creating sprites with Visible false.
            if (visible != value)
            {
                visible = value;
                if (visible)
                {
                    ParseText();
                }
                else
                {
                    ReleaseCharacters();
                }
            }
        }
    }

    /// <summary>
    /// No sprites are created until text is set.
    /// </summary>
    public StringInfo(FontManager parent)
    {
        m_parent = parent;
    }

    /// <summary>
    /// Requires m_lines to be non-null. Example with character BaseSize 4 by 8, spacing (2, 0) and
    /// space size 5: line "ab c" measures 4+2+4+2+5+4+2 = 23 wide and 8 high; an empty second line
    /// adds 0 to the height, since only characters raise it.
    /// </summary>
    private CaptionMeasurement MeasureCaption()
    {
        CaptionMeasurement result = default(CaptionMeasurement);
        result.LineSizes = new Vector2[m_lines.Length];
        for (int i = 0; i < m_lines.Length; i++)
        {
            for (int j = 0; j < m_lines[i].Length; j++)
            {
                if (m_lines[i][j] == null)
                {
                    result.LineSizes[i].x += m_space_size;
                    continue;
                }
                result.LineSizes[i].x += m_lines[i][j].BaseSize.x + m_char_spacing.x;
                result.LineSizes[i].y = Mathf.Max(result.LineSizes[i].y, m_lines[i][j].BaseSize.y + m_char_spacing.y);
            }
            result.OverallSize.x = Mathf.Max(result.OverallSize.x, result.LineSizes[i].x);
            result.OverallSize.y += result.LineSizes[i].y;
        }
        return result;
    }

    /// <summary>
    /// Places every character by its Origin, starting each line at x = 0 for Left, half the line
    /// width for Center or the full line width for Right, and the first line at y = 0 for Upper,
    /// half the overall height for Middle or the full height for Lower; x then steps down by each
    /// character's width plus spacing.x (or the space size) and y by each line's height. Example,
    /// MiddleCenter with two 12-wide, 10-high lines: origins start at (6, 10) for line one and (6,
    /// 0) for line two.
    /// </summary>
    private void AlignCharacters()
    {
        if (m_lines == null || m_lines.Length == 0)
        {
            return;
        }
        switch (m_anchor)
        {
            case TextAnchor.UpperLeft:
                {
                    Vector2 offset = Vector2.zero;
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.MiddleLeft:
                {
                    Vector2 offset = new Vector2(0f, m_caption_size.OverallSize.y * 0.5f);
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.LowerLeft:
                {
                    Vector2 offset = new Vector2(0f, m_caption_size.OverallSize.y);
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.UpperCenter:
                {
                    Vector2 offset = Vector2.zero;
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        offset.x = m_caption_size.LineSizes[i].x * 0.5f;
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.MiddleCenter:
                {
                    Vector2 offset = new Vector2(0f, m_caption_size.OverallSize.y * 0.5f);
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        offset.x = m_caption_size.LineSizes[i].x * 0.5f;
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.LowerCenter:
                {
                    Vector2 offset = new Vector2(0f, m_caption_size.OverallSize.y);
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        offset.x = m_caption_size.LineSizes[i].x * 0.5f;
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.UpperRight:
                {
                    Vector2 offset = Vector2.zero;
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        offset.x = m_caption_size.LineSizes[i].x;
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.MiddleRight:
                {
                    Vector2 offset = new Vector2(0f, m_caption_size.OverallSize.y * 0.5f);
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        offset.x = m_caption_size.LineSizes[i].x;
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            case TextAnchor.LowerRight:
                {
                    Vector2 offset = new Vector2(0f, m_caption_size.OverallSize.y);
                    for (int i = 0; i < m_lines.Length; i++)
                    {
                        offset.x = m_caption_size.LineSizes[i].x;
                        for (int j = 0; j < m_lines[i].Length; j++)
                        {
                            if (m_lines[i][j] == null)
                            {
                                offset.x -= m_space_size;
                                continue;
                            }
                            m_lines[i][j].Origin = offset;
                            offset.x -= m_lines[i][j].BaseSize.x + m_char_spacing.x;
                        }
                        offset.y -= m_caption_size.LineSizes[i].y;
                        offset.x = 0f;
                    }
                    break;
                }
            default:
                // All nine TextAnchor values have cases, so only a value outside the enum gets
                // here, and no origins are set.
                Debug.LogError("Text alignment mode not implemented.");
                break;
        }
    }

    /// <summary>
    /// Hands every character sprite back to the FontManager and drops m_lines. Lines can be null
    /// when a wrap restarts ParseText partway through building m_lines, so they are skipped.
    /// </summary>
    private void ReleaseCharacters()
    {
        if (m_lines != null)
        {
            for (int i = 0; i < m_lines.Length; i++)
            {
                if (m_lines[i] == null) continue;
                for (int j = 0; j < m_lines[i].Length; j++)
                {
                    if (m_lines[i][j] != null)
                    {
                        m_parent.ReleaseSprite(m_lines[i][j]);
                    }
                }
            }
            m_lines = null;
        }
    }

    /// <summary>
    /// Releases the current sprites first, so each call rebuilds from nothing; empty m_text leaves
    /// m_lines null and skips measuring and alignment.
    /// </summary>
    private void ParseText()
    {
        ReleaseCharacters();
        if (m_text != string.Empty)
        {
            ArrayList lines = new ArrayList();
            ArrayList currentLine = new ArrayList();
            for (int i = 0; i < m_text.Length; i++)
            {
                char c = m_text[i];
                // Each '\n' or '\r' closes a line, so "\r\n" makes an extra empty line; an empty
                // final line is dropped but empty inner lines are kept.
                if (c == '\n' || c == '\r')
                {
                    lines.Add(currentLine);
                    currentLine = new ArrayList();
                }
                else
                {
                    currentLine.Add(c);
                }
            }
            // Counts spaces across the whole text, not per line, so it is the index of the latest
            // space among all spaces in m_text; only '\n' and '\r' were stripped, which keeps that
            // count aligned with m_text.
            int spaceIndex = -1;
            if (currentLine.Count > 0)
            {
                lines.Add(currentLine);
            }
            m_lines = new SpriteData[lines.Count][];
            for (int j = 0; j < m_lines.Length; j++)
            {
                ArrayList lineChars = (ArrayList)lines[j];
                m_lines[j] = new SpriteData[lineChars.Count];
                float lineWidth = 0f;
                // Per line: a line with no space is never wrapped, however wide.
                bool hasSpace = false;
                for (int k = 0; k < m_lines[j].Length; k++)
                {
                    char ch = (char)lineChars[k];
                    if (ch == ' ')
                    {
                        m_lines[j][k] = null;
                        lineWidth += m_space_size * scale.x;
                        hasSpace = true;
                        spaceIndex++;
                        continue;
                    }
                    m_lines[j][k] = m_parent.CreateCharacter(m_font, ch);
                    m_lines[j][k].Scale = scale;
                    m_lines[j][k].Position = position;
                    m_lines[j][k].Rotation = rotation;
                    m_lines[j][k].Color = color;
                    m_lines[j][k].Visible = visible;
                    // With wrapping off, sprites are still made but character widths are not
                    // tracked.
                    if (maxLineWidth <= 0)
                    {
                        continue;
                    }
                    // Example: limit 20, scale 1, spacing.x 2, space 5, characters 4 wide: in "ab
                    // cd", a and b reach 12, the space 17, c 23 > 20, so the space becomes '\n'
                    // and the text re-parses as "ab" and "cd".
                    lineWidth += (m_lines[j][k].BaseSize.x + m_char_spacing.x) * scale.x;
                    // Wraps only once a character pushes the line over the limit; trailing spaces
                    // never trigger it.
                    if (!(lineWidth > maxLineWidth) || !hasSpace)
                    {
                        continue;
                    }
                    // Replaces the most recent space in m_text with a newline and re-parses from
                    // scratch; each recursion removes one space, so it ends. Text keeps the text
                    // as set.
                    int spaceCount = 0;
                    for (int l = 0; l < m_text.Length; l++)
                    {
                        if (m_text[l] == ' ')
                        {
                            if (spaceCount == spaceIndex)
                            {
                                char[] chars = m_text.ToCharArray();
                                chars[l] = '\n';
                                m_text = new string(chars);
                                ParseText();
                                return;
                            }
                            spaceCount++;
                        }
                    }
                }
            }
            // Reached only by the call that finished without wrapping; calls that recursed have
            // already returned, so measuring precedes aligning once per rebuild.
            m_caption_size = MeasureCaption();
            AlignCharacters();
        }
    }
}
