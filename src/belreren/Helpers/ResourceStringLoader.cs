using System.Globalization;

namespace belreren.Helpers
{
    /// <summary>
    /// Stand-in for the program's hidden string table: it decodes nothing and returns the number as
    /// text, which is also the key of any XAML resource fetched through it.
    /// </summary>
    public static class ResourceStringLoader
    {
        public static string LookupString(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}
