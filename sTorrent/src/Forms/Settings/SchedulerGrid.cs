/*
 * Edits a week of hourly bandwidth modes, stored as one digit character per hour and indexed day *
 * 24 + hour, where each digit is a ScheduleMode value. The Schedule setter normalizes the input
 * and repaints. The mouse handlers turn clicks and drags into writes through SetCell, which raises
 * ScheduleChanged once per cell that actually changes. A press picks the paint mode, moves apply
 * it, and release ends the stroke, so _paint is non-null only between press and release.
 */
using System.ComponentModel;
using sTorrent.Core;

namespace sTorrent.Forms.Settings;

/// <summary>
/// 7x24 grid of the bandwidth schedule. Drawn by hand; a click cycles the hour through modes,
/// dragging with the left button down paints the starting mode over every passed cell.
/// </summary>
[DesignerCategory("Code")]
internal sealed class SchedulerGrid : Control
{
    /// <summary>
    /// Routes DPI scaling through the shared form helper instead of the base Control method it
    /// hides.
    /// </summary>
    private new int LogicalToDeviceUnits(int value) => Ui.FormSetup.LogicalToDeviceUnits(this, value);

    private static readonly string[] Days =
        [Tr.T("Пн"), Tr.T("Вт"), Tr.T("Ср"), Tr.T("Чт"), Tr.T("Пт"), Tr.T("Сб"), Tr.T("Вс")];

    /// <summary>
    /// Indexed by the cell digit, so the order must match the numeric ScheduleMode values 0 to 3
    /// that the grid stores.
    /// </summary>
    public static readonly string[] ModeNames =
        [Tr.T("Полный"), Tr.T("Ограничение"), Tr.T("Стоп"), Tr.T("Только раздача")];

    /// <summary>
    /// The discard arm gives the fourth mode, and any other value, the same light gray.
    /// </summary>
    public static Color ModeColor(ScheduleMode mode) => mode switch
    {
        ScheduleMode.Full => Color.FromArgb(0x3C, 0x3C, 0x3C),
        ScheduleMode.Limited => Color.FromArgb(0x96, 0x96, 0x96),
        ScheduleMode.Stop => Color.White,
        _ => Color.FromArgb(0xD7, 0xD7, 0xD7)
    };

    public event Action? ScheduleChanged;

    /// <summary>
    /// Holds the digit characters '0' to '3'. Painting reads indices up to 167, so Normalize has to
    /// yield at least 7 × 24 of them.
    /// </summary>
    private char[] _cells = Scheduler.Normalize("").ToCharArray();
    /// <summary>
    /// Mode being painted during a left-button drag; null when no stroke is active.
    /// </summary>
    private char? _paint;
    private readonly ToolTip _tip = new();
    /// <summary>
    /// Cell whose tooltip is shown, or -1. It is compared on each move so the tooltip is rebuilt
    /// only when the pointer enters another cell.
    /// </summary>
    private int _lastHover = -1;

    public SchedulerGrid()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        Size = new Size(430, 170);
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Schedule
    {
        get => new(_cells);
        set
        {
            _cells = Scheduler.Normalize(value).ToCharArray();
            Invalidate();
        }
    }

    /// <summary>
    /// The day label column is at least 26 logical units wide, widened to the longest translated
    /// day name plus 4 units of padding.
    /// </summary>
    private int LabelWidth => Math.Max(LogicalToDeviceUnits(26), Days.Max(d => TextRenderer.MeasureText(d, Font).Width) + LogicalToDeviceUnits(4));

    /// <summary>
    /// The pixel taken off width and height keeps the last grid line inside the client area.
    /// </summary>
    private float CellWidth => (Width - LabelWidth - 1) / 24f;

    private float CellHeight => (Height - 1) / 7f;

    private int CellAt(Point p)
    {
        // Example: LabelWidth 30, Width 271 and Height 141 give 10 × 20 pixel cells, and point
        // (55, 45) maps to hour 2, day 2, cell 50.
        if (p.X < LabelWidth || p.X >= Width - 1 || p.Y < 0 || p.Y >= Height - 1)
            return -1;
        var hour = (int)((p.X - LabelWidth) / CellWidth);
        var day = (int)(p.Y / CellHeight);
        // Float rounding can still push an edge point to index 7 or 24, so the result is
        // range-checked again.
        if (day is < 0 or >= 7 || hour is < 0 or >= 24)
            return -1;
        return day * 24 + hour;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Parent?.BackColor ?? SystemColors.Control);

        using var gridPen = new Pen(Color.FromArgb(0x6E, 0x6E, 0x6E));
        for (var day = 0; day < 7; day++)
        {
            var y = day * CellHeight;
            TextRenderer.DrawText(g, Days[day], Font,
                new Rectangle(0, (int)y, LabelWidth, (int)CellHeight), Color.Gray,
                TextFormatFlags.VerticalCenter);

            for (var hour = 0; hour < 24; hour++)
            {
                var rect = new RectangleF(LabelWidth + hour * CellWidth, y, CellWidth, CellHeight);
                var mode = (ScheduleMode)(_cells[day * 24 + hour] - '0');
                using var brush = new SolidBrush(ModeColor(mode));
                g.FillRectangle(brush, rect);
                g.DrawRectangle(gridPen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        var cell = CellAt(e.Location);
        if (cell < 0 || e.Button != MouseButtons.Left)
            return;
        // Takes the next mode in the cycle from the clicked cell, so 0 becomes 1 and 3 wraps to 0.
        // The whole drag then paints this one value.
        _paint = (char)('0' + ((_cells[cell] - '0') + 1) % 4);
        SetCell(cell);
        // Capture keeps move and up events arriving when the pointer leaves the control, so the
        // stroke ends in OnMouseUp. Points outside the grid map to -1 and are skipped.
        Capture = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var cell = CellAt(e.Location);
        if (_paint is not null && cell >= 0)
            SetCell(cell);
        if (cell != _lastHover)
        {
            _lastHover = cell;
            if (cell >= 0)
                _tip.SetToolTip(this, $"{Days[cell / 24]} {cell % 24:00}:00–{cell % 24 + 1:00}:00 — {ModeNames[_cells[cell] - '0']}");
            else
                _tip.SetToolTip(this, null);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _paint = null;
        Capture = false;
    }

    private void SetCell(int cell)
    {
        // Cells already in the paint mode are skipped, so dragging over them raises no event.
        if (_paint is not { } mode || _cells[cell] == mode)
            return;
        _cells[cell] = mode;
        Invalidate();
        // Forces the next move to rebuild the tooltip, because the mode name it shows has just
        // changed.
        _lastHover = -1;
        ScheduleChanged?.Invoke();
    }

    protected override void Dispose(bool disposing)
    {
        // The tooltip is created and owned by this control, so it is released here.
        if (disposing)
            _tip.Dispose();
        base.Dispose(disposing);
    }
}
