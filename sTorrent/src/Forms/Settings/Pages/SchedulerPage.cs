/*
 * Binds the scheduler fields of AppSettings to a weekly hour grid and two KB/s spinners. The
 * constructor must call InitializeComponent first, because the controls it then links and colors
 * are created there.
 */
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

/// <summary>
/// Вкладка «Планировщик»: расписание на неделю по часам и ограничения КБ/с.
/// </summary>
internal sealed partial class SchedulerPage : SettingsPage
{
	public SchedulerPage()
	{
		InitializeComponent();
		EnableWhen(_enabled, _graphGroup, _limitsGroup);
		// The legend swatches take their colors from the grid, replacing the designer's values, so
		// the legend always matches the cells.
		_fullSwatch.BackColor = SchedulerGrid.ModeColor(ScheduleMode.Full);
		_limitedSwatch.BackColor = SchedulerGrid.ModeColor(ScheduleMode.Limited);
		_stopSwatch.BackColor = SchedulerGrid.ModeColor(ScheduleMode.Stop);
		_seedOnlySwatch.BackColor = SchedulerGrid.ModeColor(ScheduleMode.SeedOnly);
	}

	protected override void LoadSettings(AppSettings s)
	{
		_enabled.Checked = s.SchedulerEnabled;
		_grid.Schedule = s.Schedule;
		// NumericUpDown throws on a Value outside its Minimum and Maximum, which is why the stored
		// number goes through Clamp with the control.
		_upload.Value = Clamp(_upload, s.SchedulerUploadKBps);
		_download.Value = Clamp(_download, s.SchedulerDownloadKBps);
	}

	public override void SaveSettings(AppSettings s)
	{
		s.SchedulerEnabled = _enabled.Checked;
		s.Schedule = Scheduler.Normalize(_grid.Schedule);
		s.SchedulerUploadKBps = (int)_upload.Value;
		s.SchedulerDownloadKBps = (int)_download.Value;
	}

	private void OnScheduleChanged() => OnChanged();
}
