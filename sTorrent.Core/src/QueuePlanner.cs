using System;
using System.Collections.Generic;
using System.Linq;

namespace sTorrent.Core;

/// <summary>Одна запись очереди: что запускать и в каком порядке.</summary>
public sealed record QueueEntry<T>(T Item, bool Wanted, bool Force, bool Complete, int QueueIndex,
    bool Frozen = false, bool Paused = false);

/// <summary>Лимиты очереди: сколько записей запускать одновременно и в каком порядке.</summary>
public sealed record QueueLimits(int MaxActive, int MaxDownloads, bool PrioritizeSeeding);

/// <summary>
/// Очередь загрузки. Решает, какие закачки можно запускать:
/// <list type="bullet">
/// <item>обычные включённые записи идут в порядке QueueIndex
/// до MaxActive (всего активных) и MaxDownloads (незавершённых); 0 — без ограничения;</item>
/// <item>принудительные (Force) — добавляются всегда, вне лимитов; в режиме «только раздача» — лишь завершённые;</item>
/// <item>когда PrioritizeSeeding включено, сначала идут завершённые (сиды), иначе обычные закачки.</item>
/// </list>
/// Приостановленные вручную занимают места в лимитах.
/// </summary>
public static class QueuePlanner
{
    /// <summary>
    /// Returns the items allowed to run. In Stopped mode the set is always empty.
    /// </summary>
    public static HashSet<T> PlanRunning<T>(IEnumerable<QueueEntry<T>> entries, QueueLimits limits, TransferMode mode)
    {
        var run = new HashSet<T>();
        if (mode == TransferMode.Stopped) return run;

        // Unwanted and frozen entries never run, even when forced. Lower QueueIndex goes first.
        var eligible = entries.Where(e => e.Wanted && !e.Frozen).OrderBy(e => e.QueueIndex).ToList();
        // Zero or a negative limit means unlimited.
        var maxActive = limits.MaxActive <= 0 ? int.MaxValue : limits.MaxActive;
        var maxDownloads = limits.MaxDownloads <= 0 ? int.MaxValue : limits.MaxDownloads;

        // Приостановленные вручную сидят в очереди — считаем их, чтобы не запустить лишнего, когда их снимут с паузы.
        var paused = entries.Where(e => e.Wanted && e.Paused && !e.Force).ToList();
        // Paused entries use slots first. Example: MaxActive 3 with 2 paused leaves 1 slot.
        var active = paused.Count;
        var downloads = paused.Count(e => !e.Complete);
        // They stay as they are: kept in the set, so the queue does not stop them, and out of the
        // regular entries, so they take no second slot.
        run.UnionWith(paused.Select(e => e.Item));

        // Forced entries are added without touching the counters, so they never use up slots.
        foreach (var e in eligible.Where(e => e.Force))
            if (mode != TransferMode.SeedOnly || e.Complete) run.Add(e.Item);

        var regular = eligible.Where(e => !e.Force && !e.Paused).ToList();
        var seeds = regular.Where(e => e.Complete).ToList();
        // In SeedOnly mode, incomplete regular entries are never started.
        var leeches = mode == TransferMode.SeedOnly ? new List<QueueEntry<T>>()
            : regular.Where(e => !e.Complete).ToList();

        void TakeSeeds()
        {
            foreach (var e in seeds)
            {
                // The list is in queue order, so stopping at the first full slot keeps later
                // entries from jumping ahead.
                if (active >= maxActive) break;
                run.Add(e.Item); active++;
            }
        }
        void TakeDownloads()
        {
            foreach (var e in leeches)
            {
                if (active >= maxActive) break;
                // Hitting the download limit stops only downloads. Seeds may still fill the
                // remaining active slots.
                if (downloads >= maxDownloads) break;
                run.Add(e.Item); active++; downloads++;
            }
        }

        // Order decides which group gets the shared MaxActive slots. Example: MaxActive 2, seeding
        // first, 3 seeds: two seeds run, no downloads.
        if (limits.PrioritizeSeeding) { TakeSeeds(); TakeDownloads(); }
        else { TakeDownloads(); TakeSeeds(); }

        return run;
    }

    /// <summary>
    /// The whole queue in its new order after moving the selected torrents, which keep their
    /// order among themselves: to the top or bottom, or one place up or down past an unselected
    /// neighbour.
    /// </summary>
    public static List<TorrentItem> Move(IEnumerable<TorrentItem> items, IReadOnlyCollection<TorrentItem> selected, QueueMove move)
    {
        var order = items.OrderBy(i => i.Record.QueueIndex).ToList();
        var moved = order.Where(selected.Contains).ToList();
        switch (move)
        {
            case QueueMove.Top:
                return [.. moved, .. order.Except(moved)];
            case QueueMove.Bottom:
                return [.. order.Except(moved), .. moved];
            case QueueMove.Up:
                for (int i = 1; i < order.Count; i++)
                    if (selected.Contains(order[i]) && !selected.Contains(order[i - 1]))
                        (order[i - 1], order[i]) = (order[i], order[i - 1]);
                return order;
            default:
                for (int i = order.Count - 2; i >= 0; i--)
                    if (selected.Contains(order[i]) && !selected.Contains(order[i + 1]))
                        (order[i], order[i + 1]) = (order[i + 1], order[i]);
                return order;
        }
    }

    /// <summary>
    /// Наступила ли цель по сидированию: рейтинг раздачи
    /// (uploaded ÷ downloaded) не ниже заданного и время сидирования не меньше заданного. Порог рейтинга в
    /// процентах, времени — в минутах; 0 — условие не задано. Если не задано ни одно условие — false.
    /// </summary>
    public static bool SeedGoalReached(double ratio, TimeSpan seedingTime, int ratioPercent, int minutes)
    {
        // With no goal set, seeding is never reported as finished.
        if (ratioPercent <= 0 && minutes <= 0) return false;
        // Example: ratio 1.5 meets a 150 percent target.
        var metRatio = ratioPercent <= 0 || ratio * 100 >= ratioPercent;
        var metTime = minutes <= 0 || seedingTime.TotalMinutes >= minutes;
        return metRatio && metTime;
    }
}
