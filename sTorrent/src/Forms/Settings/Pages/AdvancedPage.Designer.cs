namespace sTorrent.Forms.Settings.Pages;

// Дополнительно: кэширование и запуск программы — на отдельных страницах-подразделах;
// здесь — пояснение, где что найти.
internal sealed partial class AdvancedPage
{
    private System.ComponentModel.IContainer? components = null;
    private GroupBox _advancedGroup = null!;
    private Label _advancedHint = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components is not null)) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _advancedGroup = new GroupBox();
        _advancedHint = new Label();
        _advancedGroup.SuspendLayout();
        SuspendLayout();
        // 
        // _advancedGroup
        // 
        _advancedGroup.Controls.Add(_advancedHint);
        _advancedGroup.Location = new Point(0, 0);
        _advancedGroup.Name = "_advancedGroup";
        _advancedGroup.Size = new Size(GroupWidth, 48);
        _advancedGroup.TabIndex = 0;
        _advancedGroup.TabStop = false;
        _advancedGroup.Text = "Дополнительно";
        // 
        // _advancedHint
        // 
        _advancedHint.AutoSize = true;
        _advancedHint.ForeColor = SystemColors.GrayText;
        _advancedHint.Location = new Point(10, 22);
        _advancedHint.Name = "_advancedHint";
        _advancedHint.Size = new Size(380, 15);
        _advancedHint.TabIndex = 0;
        _advancedHint.Text = "Выберите подраздел слева: «Кэширование» или «Запуск программы».";
        // 
        // AdvancedPage
        // 
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(_advancedGroup);
        Name = "AdvancedPage";
        Size = new Size(520, 420);
        _advancedGroup.ResumeLayout(false);
        _advancedGroup.PerformLayout();
        ResumeLayout(false);
    }
}
