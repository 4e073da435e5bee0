/*
 * Categorises URLs, pinning each member's numeric value explicitly from 0 to 3.
 */
namespace belreren.M3U;

public enum UrlTypeEnum
{
    Live = 0,
    Vod = 1,
    Series = 2,
    Clipboard = 3
}
