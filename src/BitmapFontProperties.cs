/// <summary>
/// Layout of a bitmap font atlas: glyph size in pixels, glyphs per atlas row and column, and the
/// character code of the first glyph. (64, 133, 16, 6, 32) holds 96 glyphs, codes 32 to 127.
/// </summary>
public class BitmapFontProperties
{
    public readonly int glyphWidth;
    public readonly int glyphHeight;
    public readonly int columns;
    public readonly int rows;
    public readonly int firstChar;

    public int glyphCount { get { return columns * rows; } }

    public BitmapFontProperties(int glyphWidth, int glyphHeight, int columns, int rows, int firstChar)
    {
        this.glyphWidth = glyphWidth;
        this.glyphHeight = glyphHeight;
        this.columns = columns;
        this.rows = rows;
        this.firstChar = firstChar;
    }

    /// <summary>
    /// True when the atlas has a glyph for c.
    /// </summary>
    public bool HasGlyph(char c)
    {
        return c >= firstChar && c < firstChar + glyphCount;
    }
}
