namespace belreren.M3U.Xtream.Entities;

/// <summary>
/// An Xtream live, VOD or series category.
/// </summary>
public class XtreamCategory
{
    public string category_id { get; set; }

    public string category_name { get; set; }
}
