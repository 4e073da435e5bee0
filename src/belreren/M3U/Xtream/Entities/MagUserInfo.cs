namespace belreren.M3U.Xtream.Entities;

/// <summary>
/// Subscription details of an account; exp_date is Unix seconds as text until the page formats it.
/// </summary>
public class MagUserInfo
{
    public string status { get; set; }

    public string exp_date { get; set; }

    public string max_connections { get; set; }

    public string active_cons { get; set; }
}
