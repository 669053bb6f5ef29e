using System;

namespace sTorrent.Core;

/// <summary>
/// Расписание скорости: 168 ячеек — день недели × час.
/// Ячейка — символ '0'–'3', цифра которого задаёт ScheduleMode.
/// </summary>
public static class Scheduler
{
    /// <summary>
    /// 7 days × 24 hours. CellIndex maps Monday 00:00 to 0 and Sunday 23:00 to 6×24+23 = 167.
    /// </summary>
    public const int Cells = 168;

    /// <summary>Индекс ячейки: неделя начинается с понедельника.</summary>
    public static int CellIndex(DayOfWeek day, int hour) => ((int)day + 6) % 7 * 24 + hour;

    /// <summary>Режим расписания для заданного момента.</summary>
    public static ScheduleMode ModeAt(string schedule, DateTime time)
        => (ScheduleMode)(Normalize(schedule)[CellIndex(time.DayOfWeek, time.Hour)] - '0');

    /// <summary>Приводит расписание к 168 символам '0'–'3'; недостающие и недопустимые ячейки становятся '0'.</summary>
    public static string Normalize(string schedule)
    {
        var chars = new char[Cells];
        for (int i = 0; i < Cells; i++)
        {
            // A null or short schedule is padded with '0'. Characters past 168 are ignored.
            var c = schedule is not null && i < schedule.Length ? schedule[i] : '0';
            // Because every cell is '0'–'3', ModeAt's subtraction always yields 0–3.
            chars[i] = c is >= '0' and <= '3' ? c : '0';
        }
        return new string(chars);
    }
}
