/*
 * Gives the three daily battle start times, 10:00, 15:00 and 20:00, recomputed from today's local
 * midnight on every read.
 */
using System;

namespace Evreren.KassenNotifier.Define;

/// <summary>
/// 今日の合戦の各部の開始時刻
/// </summary>
public static class Time
{
    public static DateTime Jin1Start => DateTime.Today.AddHours(10);

    public static DateTime Jin2Start => DateTime.Today.AddHours(15);

    public static DateTime Jin3Start => DateTime.Today.AddHours(20);
}
