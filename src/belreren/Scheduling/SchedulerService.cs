using System;
using System.Collections.Generic;

namespace belreren.Scheduling;
/// <summary>
/// Pending recording steps, asked by the player's schedule timer which step is due.
/// </summary>
public static class SchedulerService
{
    private static readonly object sync = new object();
    private static readonly List<(DateTime Time, ScheduledAction Action)> entries = new List<(DateTime Time, ScheduledAction Action)>();

    public static void ScheduleRecording(DateTime start, DateTime? end)
    {
        lock (sync)
        {
            entries.Add((start, ScheduledAction.StartRecording));
            if (end.HasValue)
                entries.Add((end.Value, ScheduledAction.StopRecording));
        }
    }

    /// <summary>
    /// Returns the earliest due step once and drops it; None when nothing is due.
    /// </summary>
    public static ScheduledAction CheckSchedules()
    {
        lock (sync)
        {
            var i = IndexOfNext();
            if (i < 0 || entries[i].Time > DateTime.Now)
                return ScheduledAction.None;
            var action = entries[i].Action;
            entries.RemoveAt(i);
            return action;
        }
    }

    public static bool HasScheduledTasks()
    {
        lock (sync)
            return entries.Count > 0;
    }

    public static void ClearSchedules()
    {
        lock (sync)
            entries.Clear();
    }

    public static void RemoveAction(ScheduledAction action)
    {
        lock (sync)
            entries.RemoveAll(x => x.Action == action);
    }

    /// <summary>
    /// The time of the next pending step, or null when none is left.
    /// </summary>
    public static DateTime? GetNextEntry()
    {
        lock (sync)
        {
            var i = IndexOfNext();
            return i < 0 ? null : entries[i].Time;
        }
    }

    private static int IndexOfNext()
    {
        var next = -1;
        for (var i = 0; i < entries.Count; i++)
            if (next < 0 || entries[i].Time < entries[next].Time)
                next = i;
        return next;
    }
}
