/*
 * Names the four portal kinds: Mac, UserPass, Playlist and None.
 */
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Models;

public  enum PortalType
{
    Mac,
    UserPass,
    Playlist,
    None
}
