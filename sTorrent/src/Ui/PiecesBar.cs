using System.ComponentModel;
using MonoTorrent;

namespace sTorrent.Ui;

/// <summary>
/// The pieces of a torrent as a bar: each pixel column covers a run of pieces and is the darker
/// the more of them are present.
/// </summary>
[DesignerCategory("Code")]
internal sealed class PiecesBar : Control
{
    private static readonly Color Present = Color.FromArgb(60, 140, 220);
    private ReadOnlyBitField? _bits;

    public PiecesBar()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
    }

    /// <summary>Shows these pieces; null (no metadata, no torrent) shows an empty bar.</summary>
    public void SetBits(ReadOnlyBitField? bits)
    {
        _bits = bits;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Color.FromArgb(235, 235, 235));
        int width = Width - 2;
        if (_bits is { Length: > 0 } bits && width > 0)
        {
            using var pen = new Pen(Present);
            for (int x = 0; x < width; x++)
            {
                // Pieces [first, last) fall on this column; a piece wider than a pixel spans several.
                int first = (int)((long)x * bits.Length / width);
                int last = Math.Max(first + 1, (int)((long)(x + 1) * bits.Length / width));
                int have = 0;
                for (int i = first; i < last; i++)
                    if (bits[i]) have++;
                if (have == 0) continue;
                pen.Color = Color.FromArgb(255 * have / (last - first), Present);
                g.DrawLine(pen, x + 1, 1, x + 1, Height - 2);
            }
        }
        using var border = new Pen(Color.FromArgb(180, 180, 180));
        g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
    }
}
