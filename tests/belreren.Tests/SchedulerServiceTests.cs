/*
 * Checks the static SchedulerService queue of recording start and stop actions. CheckSchedules
 * hands out each due action once per call, start before stop, and returns None when nothing is
 * due. HasScheduledTasks and GetNextEntry report what is still pending. Because that state is
 * static and shared, the constructor clears it, and the tests stay in one class.
 */
using System;
using belreren.Scheduling;
using Xunit;

namespace belreren.Tests;

// SchedulerService is static: its tests stay in this one class (run serially) and clear it first.
public class SchedulerServiceTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this clear runs before each one.
    /// </summary>
    public SchedulerServiceTests() => SchedulerService.ClearSchedules();

    [Fact]
    public void DueStartThenDueEndAreYieldedOnceEachInOrder()
    {
        var now = DateTime.Now;
        // Both times are already past, so both actions are due on the first checks.
        SchedulerService.ScheduleRecording(now.AddSeconds(-2), now.AddSeconds(-1));

        Assert.True(SchedulerService.HasScheduledTasks());
        // Even with both actions due, each call returns only one, and the start comes first.
        Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
        Assert.Equal(ScheduledAction.StopRecording, SchedulerService.CheckSchedules());
        Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
        Assert.False(SchedulerService.HasScheduledTasks());
        Assert.Null(SchedulerService.GetNextEntry());
    }

    [Fact]
    public void FutureStartYieldsNoneAndStaysPending()
    {
        var start = DateTime.Now.AddHours(1);
        // A null end schedules only a start.
        SchedulerService.ScheduleRecording(start, null);

        Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
        Assert.True(SchedulerService.HasScheduledTasks());
        // The pending entry reports exactly the start time given.
        Assert.Equal(start, SchedulerService.GetNextEntry());
    }

    [Fact]
    public void AfterStartTheNextEntryIsTheEnd()
    {
        var end = DateTime.Now.AddHours(1);
        SchedulerService.ScheduleRecording(DateTime.Now, end);

        Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
        // The stop is an hour away, so this check finds nothing due.
        Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
        Assert.Equal(end, SchedulerService.GetNextEntry());
    }

    [Fact]
    public void RemovedStopIsNotYieldedAndStartIsKept()
    {
        var now = DateTime.Now;
        SchedulerService.ScheduleRecording(now.AddSeconds(-2), now.AddSeconds(-1));
        // Removing by action type drops the stop and leaves the start, which is already due.
        SchedulerService.RemoveAction(ScheduledAction.StopRecording);

        Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
        Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
        // With the start handed out and the stop removed, nothing is left.
        Assert.False(SchedulerService.HasScheduledTasks());
    }

    [Fact]
    public void ClearSchedulesDropsEverything()
    {
        SchedulerService.ScheduleRecording(DateTime.Now.AddSeconds(-1), DateTime.Now.AddHours(1));
        SchedulerService.ClearSchedules();

        Assert.False(SchedulerService.HasScheduledTasks());
        Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
        Assert.Null(SchedulerService.GetNextEntry());
    }
}
