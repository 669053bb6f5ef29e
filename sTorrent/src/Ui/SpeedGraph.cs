using System.ComponentModel;
using System.Drawing.Drawing2D;
using sTorrent.Core;

namespace sTorrent.Ui;

/// <summary>
/// The Speed tab: download and upload rates over the last 300 samples. The main window's refresh
/// is to call <see cref="Add"/> once per tick with the rates to show.
/// </summary>
[DesignerCategory("Code")]
internal sealed class SpeedGraph : Control
{
    private const int Capacity = 300;
    private static readonly Color DownColor = Color.FromArgb(60, 140, 220), UpColor = Color.FromArgb(80, 185, 70);
    private readonly Queue<(long Down, long Up)> _samples = new();

    public SpeedGraph()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
        BackColor = SystemColors.Window;
    }

    /// <summary>Adds one sample of rates in bytes/s; the oldest falls off after 300.</summary>
    public void Add(long download, long upload)
    {
        _samples.Enqueue((download, upload));
        if (_samples.Count > Capacity) _samples.Dequeue();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        // Sizes follow the font, so they scale with DPI (Mono lacks LogicalToDeviceUnits).
        int pad = Font.Height / 2;
        var plot = Rectangle.FromLTRB(pad, pad + Font.Height, Width - pad, Height - pad);
        if (plot.Width < 2 || plot.Height < 2) return;
        using (var grid = new Pen(Color.FromArgb(220, 220, 220)))
            g.DrawRectangle(grid, plot);
        long max = Math.Max(1024, _samples.Select(s => Math.Max(s.Down, s.Up)).DefaultIfEmpty().Max());
        // Along the top: the scale (the highest rate shown), then the legend.
        int x = pad;
        foreach (var (text, color) in new[] { (Format.SpeedAlways(max), ForeColor), ("■ " + Tr.T("Загрузка"), DownColor), ("■ " + Tr.T("Отдача"), UpColor) })
        {
            TextRenderer.DrawText(g, text, Font, new Point(x, pad / 2), color);
            x += TextRenderer.MeasureText(text, Font).Width + 2 * pad;
        }
        g.SmoothingMode = SmoothingMode.AntiAlias;
        Plot(g, plot, max, DownColor, s => s.Down);
        Plot(g, plot, max, UpColor, s => s.Up);
    }

    /// <summary>The newest sample sits at the right edge; the line runs back as far as there is history.</summary>
    private void Plot(Graphics g, Rectangle plot, long max, Color color, Func<(long Down, long Up), long> rate)
    {
        if (_samples.Count < 2) return;
        var points = _samples.Select((s, i) => new PointF(
            plot.Right - (float)(_samples.Count - 1 - i) * plot.Width / (Capacity - 1),
            plot.Bottom - (float)rate(s) * plot.Height / max)).ToArray();
        using var pen = new Pen(color, Math.Max(1, Font.Height / 8f));
        g.DrawLines(pen, points);
    }
}
