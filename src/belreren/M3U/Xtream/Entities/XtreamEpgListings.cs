using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities;

/// <summary>
/// An Xtream get_short_epg answer.
/// </summary>
public class XtreamEpgListings
{
    public List<XtreamEpgItems> epg_listings { get; set; }
}
