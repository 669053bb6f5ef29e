/*
 * Edits the labels offered in the menu: LoadSettings fills the list box from saved labels merged
 * with those torrents already use, the Add and Remove buttons change it, and SaveSettings writes
 * the items back as strings in their current order. Labels are compared ignoring case throughout.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using sTorrent.Core;
using sTorrent.Forms;

namespace sTorrent.Forms.Settings.Pages
{
    /// <summary>
    /// Метки: вложенность через «\» (Кино\Ужасы).
    /// Здесь редактируется список меток, доступных в меню.
    /// </summary>
    internal sealed class LabelsPage : SettingsPage
    {
        private IContainer components;
        private GroupBox _labelsGroup;
        private ListBox _labels;
        private Button _add;
        private Button _remove;
        private Label _labelsHint;

        #region Конструктор/деструктор

        /// <summary>
        /// Создаёт страницу и раскладывает элементы.
        /// </summary>
        public LabelsPage()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Конструктор/деструктор

        /// <inheritdoc />
        protected override void LoadSettings(AppSettings s)
        {
            // Clearing first stops a repeated load from appending to an earlier one.
            _labels.Items.Clear();

            // Сохранённый список плюс метки, которые уже реально в работе, —
            // без дублей, иначе при сохранении страница «отрезала» бы используемые.
            var all = s.Labels.Concat(Context.LabelsInUse)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(l => l, StringComparer.CurrentCultureIgnoreCase);

            // Distinct keeps the first spelling it meets and saved labels come first, so saved
            // «кино» beats in-use «Кино» and only «кино» loads.
            _labels.Items.AddRange(all.Cast<object>().ToArray());
        }

        /// <inheritdoc />
        public override void SaveSettings(AppSettings s)
        {
            // Every item is a string, since only strings are ever added to the box.
            s.Labels = _labels.Items.Cast<string>().ToList();
        }

        /// <summary>
        /// Нажатие «Добавить…»: нормализуем введённую метку и не добавляем
        /// ту, что уже есть в списке.
        /// </summary>
        private void OnAddClick(object sender, EventArgs e)
        {
            string label = LabelPath.Normalize(InputBox.Show(this, Tr.T("Новая метка"),
                Tr.T("Метка (вложенность через «\\», например Фильмы\\Ужасы):"), "", null));

            // An empty result means the dialog was cancelled or nothing usable was typed. The check
            // ignores case, like the merge on load.
            if (label.Length > 0 && !_labels.Items.Cast<string>().Contains(label, StringComparer.OrdinalIgnoreCase))
            {
                // Appended without re-sorting; the new label moves into sorted place only on the
                // next load.
                _labels.Items.Add(label);
                OnChanged();
            }
        }

        /// <summary>
        /// Нажатие «Удалить»: метку, уже назначенную торренту, удалить нельзя —
        /// иначе настройка разойдётся с фактическим состоянием торрентов.
        /// </summary>
        private void OnRemoveClick(object sender, EventArgs e)
        {
            // With nothing selected, SelectedItem is null, the pattern fails and the click does
            // nothing.
            if (_labels.SelectedItem is not string label)
                return;

            // Same case-insensitive test as on load, so a selected «кино» is blocked while
            // torrents use «Кино».
            if (Context.LabelsInUse.Contains(label, StringComparer.OrdinalIgnoreCase))
            {
                MessageBox.Show(this,
                    Tr.T("Эта метка используется торрентами — сначала снимите её с них."),
                    Tr.T("Настройки"));

                return;
            }

            _labels.Items.Remove(label);
            OnChanged();
        }

        #region Код дизайнера

        /// <summary>
        /// Lays out the group with the list, both buttons and the hint, and wires the buttons to
        /// OnAddClick and OnRemoveClick; GroupWidth comes from SettingsPage.
        /// </summary>
        private void InitializeComponent()
        {
            _labelsGroup = new GroupBox();
            _labels = new ListBox();
            _add = new Button();
            _remove = new Button();
            _labelsHint = new Label();
            _labelsGroup.SuspendLayout();
            SuspendLayout();
            //
            // _labelsGroup
            //
            _labelsGroup.Controls.Add(_labels);
            _labelsGroup.Controls.Add(_add);
            _labelsGroup.Controls.Add(_remove);
            _labelsGroup.Controls.Add(_labelsHint);
            _labelsGroup.Location = new System.Drawing.Point(0, 0);
            _labelsGroup.Name = "_labelsGroup";
            _labelsGroup.Size = new System.Drawing.Size(GroupWidth, 330);
            _labelsGroup.TabIndex = 0;
            _labelsGroup.TabStop = false;
            _labelsGroup.Text = "Список меток";
            //
            // _labels
            //
            _labels.IntegralHeight = false;
            _labels.ItemHeight = 15;
            _labels.Location = new System.Drawing.Point(10, 22);
            _labels.Name = "_labels";
            _labels.Size = new System.Drawing.Size(340, 260);
            _labels.TabIndex = 0;
            //
            // _add
            //
            _add.Location = new System.Drawing.Point(362, 22);
            _add.Name = "_add";
            _add.Size = new System.Drawing.Size(120, 27);
            _add.TabIndex = 1;
            _add.Text = "Добавить…";
            _add.UseVisualStyleBackColor = true;
            _add.Click += new EventHandler(OnAddClick);
            //
            // _remove
            //
            _remove.Location = new System.Drawing.Point(362, 55);
            _remove.Name = "_remove";
            _remove.Size = new System.Drawing.Size(120, 27);
            _remove.TabIndex = 2;
            _remove.Text = "Удалить";
            _remove.UseVisualStyleBackColor = true;
            _remove.Click += new EventHandler(OnRemoveClick);
            //
            // _labelsHint
            //
            _labelsHint.AutoSize = true;
            _labelsHint.ForeColor = System.Drawing.SystemColors.GrayText;
            _labelsHint.Location = new System.Drawing.Point(10, 292);
            _labelsHint.MaximumSize = new System.Drawing.Size(480, 0);
            _labelsHint.Name = "_labelsHint";
            _labelsHint.Size = new System.Drawing.Size(470, 30);
            _labelsHint.TabIndex = 3;
            _labelsHint.Text = "Метки из этого списка доступны в меню даже тогда, когда ни у одного торрента их нет.";
            //
            // LabelsPage
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(_labelsGroup);
            Name = "LabelsPage";
            Size = new System.Drawing.Size(520, 420);
            _labelsGroup.ResumeLayout(false);
            _labelsGroup.PerformLayout();
            ResumeLayout(false);
        }

        #endregion Код дизайнера
    }
}
