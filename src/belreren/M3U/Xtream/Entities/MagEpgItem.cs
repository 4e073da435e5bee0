namespace belreren.M3U.Xtream.Entities;

/// <summary>
/// One programme of a channel's guide; the timestamps are Unix seconds.
/// </summary>
public class MagEpgItem
{
    public string name { get; set; }

    public string descr { get; set; }

    public long start_timestamp { get; set; }

    public long stop_timestamp { get; set; }

    public string t_time { get; set; }

    public string t_time_to { get; set; }
}
