using System.ComponentModel;

namespace belreren.M3U.Models;

/// <summary>
/// One row of a list: a channel, movie, episode, or a category/series/season that is opened
/// (no Url) to load its own rows.
/// </summary>
public class M3UEntry : INotifyPropertyChanged
{
    private object logo;

    public M3UEntry(int index, string title, string url, string logoUrl, double logoSize, string id, string streamType, string description, int useHttpTmpLink, UrlTypeEnum urlType)
    {
        Index = index;
        Title = title;
        Url = url;
        LogoUrl = logoUrl;
        LogoSize = logoSize;
        Id = id;
        StreamType = streamType;
        Description = description;
        UseHttpTmpLink = useHttpTmpLink;
        UrlType = urlType;
    }

    public int Index { get; }

    public string Title { get; }

    public string Url { get; }

    public string LogoUrl { get; }

    public double LogoSize { get; }

    public string Id { get; }

    public string StreamType { get; }

    public string Description { get; }

    public int UseHttpTmpLink { get; }

    public UrlTypeEnum UrlType { get; }

    /// <summary>
    /// The logo image once the page has fetched LogoUrl (an ImageSource; object keeps this file free of WPF).
    /// </summary>
    public object Logo
    {
        get => logo;
        set
        {
            logo = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Logo)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
