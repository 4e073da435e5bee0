/*
 * Resource keys, each equal to its constant's name. Renaming a key in the XAML means changing it
 * here too.
 */
namespace belreren.Helpers
{
    /// <summary>
    /// Keys of resources in PlayerPage.xaml.
    /// </summary>
    public static class ResourceKeys
    {
        public const string PlaylistFadeIn = "PlaylistFadeIn";
        public const string ClockFadeIn = "ClockFadeIn";
        public const string ClockFadeOut = "ClockFadeOut";
        public const string ConfirmFadeIn = "ConfirmFadeIn";
        public const string DenyFadeIn = "DenyFadeIn";
        public const string NegativeKey = "NegativeKey";
    }
}
