using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent.Forms;

/// <summary>Модальный запрос одной строки текста (например, имени новой метки).</summary>
internal static class InputBox
{
    /// <summary>Shows the prompt and returns the typed text, or "" when the user cancels.</summary>
    /// <param name="validate">Returns why the text cannot be accepted, or null when it can. On a
    /// message the dialog shows it and stays open; null accepts any text.</param>
    public static string Show(IWin32Window owner, string title, string prompt, string defaultValue = "",
                              Func<string, string?>? validate = null)
    {
        using var form = new Form
        {
            Text = title,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            ShowInTaskbar = false,
            StartPosition = FormStartPosition.CenterParent,
            AutoScaleDimensions = new SizeF(96F, 96F),
            AutoScaleMode = AutoScaleMode.Dpi,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(10)
        };
        var label = new Label { Text = prompt, AutoSize = true, MaximumSize = new Size(380, 0), Margin = new Padding(0, 0, 0, 6) };
        var text = new TextBox { Text = defaultValue, Width = 380, Margin = new Padding(0, 0, 0, 10) };
        var ok = new Button { Text = Tr.T("ОК"), DialogResult = DialogResult.OK, Size = new Size(95, 27) };
        var cancel = new Button { Text = Tr.T("Отмена"), DialogResult = DialogResult.Cancel, Size = new Size(95, 27) };
        // Right-to-left flow puts Cancel at the right edge with OK to its left.
        var buttons = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.RightToLeft,
            AutoSize = true,
            Dock = DockStyle.Fill,
            Margin = Padding.Empty
        };
        buttons.Controls.AddRange([cancel, ok]);
        var table = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Fill };
        table.Controls.Add(label, 0, 0);
        table.Controls.Add(text, 0, 1);
        table.Controls.Add(buttons, 0, 2);
        form.Controls.Add(table);
        form.AcceptButton = ok;
        form.CancelButton = cancel;

        // Only OK is checked; Cancel and the close box always close the dialog.
        form.FormClosing += (_, e) =>
        {
            if (form.DialogResult == DialogResult.OK && validate?.Invoke(text.Text) is { } problem)
            {
                MessageBox.Show(form, problem, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        };
        // The caret goes to the end, so a prefilled "parent\" only needs the last segment typed.
        form.Shown += (_, _) =>
        {
            text.Focus();
            text.Select(text.TextLength, 0);
        };
        FormSetup.Apply(form);
        return form.ShowDialog(owner) == DialogResult.OK ? text.Text : "";
    }
}
