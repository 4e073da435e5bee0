using System;
using System.Collections.Generic;
using System.Linq;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Models;

/// <summary>
/// A playable link handed out by a portal, with the channel's short EPG when it has one.
/// </summary>
public class PlayEntry
{
    public PlayEntry(string link, List<MagEpgItem> epg)
    {
        Link = link;
        Epg = epg;
    }

    public string Link { get; }

    public List<MagEpgItem> Epg { get; }

    public MagEpgItem EpgFirstOrDefault(Func<MagEpgItem, bool> predicate) => Epg?.FirstOrDefault(predicate);
}
