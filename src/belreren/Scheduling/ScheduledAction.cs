/*
 * Names scheduler actions: starting or stopping a recording, or None.
 */
namespace belreren.Scheduling;
public enum ScheduledAction
{
    None,
    StartRecording,
    StopRecording
};
