namespace belreren.M3U.Xtream.Entities;

/// <summary>
/// A Stalker live genre.
/// </summary>
public class MagGenre
{
    public string id { get; set; }

    public string title { get; set; }
}
