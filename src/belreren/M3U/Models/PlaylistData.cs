using System.Collections;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Models;

/// <summary>
/// What an opened account or a loaded category hands to the player page. For portals Entry holds
/// the live categories (XtreamCategory or MagGenre), for a playlist or a category its M3UEntry rows.
/// </summary>
public class PlaylistData
{
    public MagUserInfo AccountInfo { get; set; }

    public PortalType EntryType { get; set; }

    public IList Entry { get; set; }

    public IList VodCategories { get; set; }

    public IList SeriesCategories { get; set; }
}
