using System.Text;
using UnityEngine;

/// <summary>
/// A text-mode overlay: a grid of cols x rows character cells, each with a foreground and a
/// background palette colour (TerminalColorID). Printing writes into the grid with the current
/// colours. It holds the grid for the renderer, with the font material and the place on the
/// screen (SetDimensions); nothing here draws it. GetLine and ToString read the grid back as text.
/// </summary>
public class Terminal
{
    private const uint colorMask = 15;
    private const uint normalForeground = TerminalColorID.BLACK;
    private const uint normalBackground = 1;
    private const uint errorForeground = TerminalColorID.YELLOW;
    private const uint errorBackground = TerminalColorID.RED;

    private readonly Material material;
    private readonly BitmapFontProperties font;
    private readonly int cols;
    private readonly int rows;
    private readonly char[] chars;
    private readonly byte[] foreground;
    private readonly byte[] background;

    private uint currentForeground = normalForeground;
    private uint currentBackground = normalBackground;
    private bool isEnabled;
    private Vector2 screenPosition = Vector2.zero;
    private Vector2 screenSize = Vector2.one;

    public int width { get { return cols; } }
    public int height { get { return rows; } }
    public bool enabled { get { return isEnabled; } }

    public Terminal(Material material, BitmapFontProperties font, int cols, int rows)
    {
        this.material = material;
        this.font = font;
        this.cols = Mathf.Max(cols, 1);
        this.rows = Mathf.Max(rows, 1);
        chars = new char[this.cols * this.rows];
        foreground = new byte[chars.Length];
        background = new byte[chars.Length];
        Clear();
    }

    public void Enable()
    {
        isEnabled = true;
    }

    public void Disable()
    {
        isEnabled = false;
    }

    public void SetDimensions(Vector2 position, Vector2 size)
    {
        screenPosition = position;
        screenSize = size;
    }

    public void SetColor(uint fg, uint bg)
    {
        currentForeground = fg & colorMask;
        currentBackground = bg & colorMask;
    }

    public void SetNormalColor()
    {
        SetColor(normalForeground, normalBackground);
    }

    public void SetErrorColor()
    {
        SetColor(errorForeground, errorBackground);
    }

    /// <summary>
    /// Blanks every cell with the given colours; the current print colours are kept.
    /// </summary>
    public void Clear(uint fgColor = TerminalColorID.BLACK, uint color = TerminalColorID.LIGHTGRAY)
    {
        Fill(0, 0, cols, rows, fgColor, color);
    }

    /// <summary>
    /// Blanks a rectangle with the given colours; the parts outside the grid are skipped.
    /// </summary>
    public void DrawBox(int x, int y, int w, int h, uint fg, uint bg)
    {
        Fill(x, y, w, h, fg, bg);
    }

    /// <summary>
    /// Column at which text of the given length is centred.
    /// </summary>
    public int GetCenteredOffset(int length)
    {
        return Mathf.Max((cols - length) / 2, 0);
    }

    /// <summary>
    /// Prints from (x, y) in the current colours. A newline continues at column x of the next row;
    /// text past the right or bottom edge is cut.
    /// </summary>
    public void PrintAt(int x, int y, string text)
    {
        if (text == null)
        {
            return;
        }
        int cx = x;
        for (int i = 0; i < text.Length; i++)
        {
            if (!PrintChar(x, ref cx, ref y, text[i]))
            {
                return;
            }
        }
    }

    public void PrintAt(int x, int y, MutableString text)
    {
        if (text == null)
        {
            return;
        }
        int cx = x;
        for (int i = 0, n = text.Length; i < n; i++)
        {
            if (!PrintChar(x, ref cx, ref y, text[i]))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Lays the lines of text out in columns colWidth wide, rowCount lines per column, starting at
    /// (x, y). Each line is cut or padded to colWidth - 1 characters, leaving one blank between
    /// columns.
    /// </summary>
    public void PrintColumns(int x, int y, int colWidth, int rowCount, MutableString text)
    {
        if (text == null || colWidth <= 0 || rowCount <= 0)
        {
            return;
        }
        int lineWidth = Mathf.Max(colWidth - 1, 1);
        int line = 0;
        int column = 0;
        for (int i = 0, n = text.Length; i <= n; i++)
        {
            bool endOfLine = i == n || text[i] == '\n';
            if (endOfLine)
            {
                int lineX = x + (line / rowCount) * colWidth;
                int lineY = y + line % rowCount;
                // The rest of the line is blanked so shorter text leaves no old characters.
                for (int c = column; c < lineWidth; c++)
                {
                    Put(lineX + c, lineY, ' ');
                }
                line++;
                column = 0;
                continue;
            }
            if (column < lineWidth)
            {
                Put(x + (line / rowCount) * colWidth + column, y + line % rowCount, text[i]);
            }
            column++;
        }
    }

    /// <summary>
    /// The characters of row y, cols long.
    /// </summary>
    public string GetLine(int y)
    {
        if (y < 0 || y >= rows)
        {
            return string.Empty;
        }
        return new string(chars, y * cols, cols);
    }

    public void GetColorAt(int x, int y, out uint fg, out uint bg)
    {
        fg = 0;
        bg = 0;
        if (x < 0 || y < 0 || x >= cols || y >= rows)
        {
            return;
        }
        fg = foreground[y * cols + x];
        bg = background[y * cols + x];
    }

    /// <summary>
    /// All rows, trailing blanks removed, joined with newlines.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder(chars.Length + rows);
        for (int y = 0; y < rows; y++)
        {
            if (y > 0)
            {
                sb.Append('\n');
            }
            sb.Append(GetLine(y).TrimEnd(' '));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Puts c at (cx, y) and moves on; a newline continues at column x of the next row. False once
    /// that row is past the bottom.
    /// </summary>
    private bool PrintChar(int x, ref int cx, ref int y, char c)
    {
        if (c == '\n')
        {
            y++;
            cx = x;
            return y < rows;
        }
        Put(cx++, y, c);
        return true;
    }

    private void Put(int x, int y, char c)
    {
        if (x < 0 || y < 0 || x >= cols || y >= rows)
        {
            return;
        }
        if (c == '\t')
        {
            c = ' ';
        }
        // Characters the font atlas has no glyph for are shown as '?'.
        if (font != null && !font.HasGlyph(c))
        {
            c = '?';
        }
        int idx = y * cols + x;
        chars[idx] = c;
        foreground[idx] = (byte)currentForeground;
        background[idx] = (byte)currentBackground;
    }

    private void Fill(int x, int y, int w, int h, uint fg, uint bg)
    {
        int x0 = Mathf.Max(x, 0);
        int y0 = Mathf.Max(y, 0);
        int x1 = Mathf.Min(x + w, cols);
        int y1 = Mathf.Min(y + h, rows);
        for (int cy = y0; cy < y1; cy++)
        {
            for (int cx = x0; cx < x1; cx++)
            {
                int idx = cy * cols + cx;
                chars[idx] = ' ';
                foreground[idx] = (byte)(fg & colorMask);
                background[idx] = (byte)(bg & colorMask);
            }
        }
    }
}
