namespace belreren.M3U.Xtream.Entities;

/// <summary>
/// A Stalker VOD or series category.
/// </summary>
public class MagCategory
{
    public string id { get; set; }

    public string title { get; set; }
}
