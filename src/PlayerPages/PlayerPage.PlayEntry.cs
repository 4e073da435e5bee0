namespace PlayerPages {
    using libmpv.Extensions;
    using belreren.Helpers;

    public sealed partial class PlayerPage : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Entry point for starting playback of one entry. It is async void, so callers cannot
        /// await it or catch its exceptions. The busy flag is what serializes calls.
        /// </summary>
        private async void PlayEntryAsync(belreren.M3U.Models.M3UEntry entry)
        {
            // A call made while an earlier one is still awaiting is dropped, not queued. The flag
            // is only set after this check, so returning here leaves it untouched.
            if (GetIsPlayBusy()) {
                return;
            }
            IsBuffering = false;
            SetIsPlayBusy(true);
            FullscreenMenuItem.IsEnabled = false;
            // Handlers and network options are applied only once, while the subscribed flag is
            // false. Config changes made after that do not reach the player through this method.
            if (!GetIsPlayerSubscribed()) {
                mpvPlayer.MediaPaused += OnPlaybackPaused;
                mpvPlayer.MediaResumed += OnPlaybackResumed;
                mpvPlayer.MediaLoaded += OnMediaLoadedAsync;
                mpvPlayer.MediaError += OnPlayerErrorAsync;
                mpvPlayer.MediaFinished += OnMediaFinishedAsync;
                // Commas and spaces are trimmed from both ends, so a list made only of separators
                // is treated as empty and not sent.
                string headerFields = belreren.MainWindow.ConfigMng.Instance.HeaderFields.TrimFast(',', ' ');
                if (headerFields.Any()) {
                    mpvPlayer.HeaderFields = headerFields;
                }
                string referrer = belreren.MainWindow.ConfigMng.Instance.Referrer.TrimFast();
                if (referrer.Any()) {
                    mpvPlayer.Referrer = referrer;
                }
                string agent;
                // A forced user agent wins only when it is non-empty; otherwise the configured one
                // is used.
                if (forceUserAgent && userAgent.Any()) {
                    agent = userAgent;
                }
                else {
                    agent = belreren.MainWindow.ConfigMng.Instance.PlayerUserAgent.TrimFast();
                    // An empty configured agent is replaced by the localized default, which is
                    // also written back to the config so later calls see it.
                    if (agent.IsNullOrEmpty()) {
                        agent = "mpv-settings-ua".GetT();
                        belreren.MainWindow.ConfigMng.Instance.PlayerUserAgent = agent;
                    }
                }
                mpvPlayer.UserAgent = agent;
                mpvPlayer.NetworkTimeout = belreren.MainWindow.ConfigMng.Instance.NetworkTimeout;
                string proxy = belreren.MainWindow.ConfigMng.Instance.HttpProxy.TrimFast();
                // The proxy is applied only when it passes IsHttp; any other value leaves the
                // player's proxy unchanged.
                if (proxy.IsHttp()) {
                    mpvPlayer.HttpProxy = proxy;
                }
                SetIsPlayerSubscribed(true);
            }
            PosterImage.Visibility = System.Windows.Visibility.Collapsed;
            GuideView.LogoImage.Visibility = System.Windows.Visibility.Collapsed;
            PosterImage.Source = null;
            GuideView.LogoImage.Source = null;
            GuideChannelView.LogoChannelView.Source = null;
            GuideChannelView.LogoChannelView.Visibility = System.Windows.Visibility.Collapsed;
            SetNavigationState(NavigationState.None);
            SetSelectedEntry(null);
            StopPlaybackAndClearSchedules(null, new System.Windows.RoutedEventArgs());
            if (progressTimer != null && progressTimer.IsEnabled) {
                progressTimer.Stop();
            }
            // When something is already playing, its state is reset and there is a short wait
            // before the new load. When idle, only the EPG notification is cleared.
            if (mpvPlayer.IsPlaying) {
                ResetPlaybackState();
                await System.Threading.Tasks.Task.Delay(100);
            }
            else {
                EpgNotification = null;
            }
            // Failures setting these properties are ignored so that playback still proceeds.
            try {
                mpvPlayer.Api.SetPropertyString("force-window", "immediate");
                mpvPlayer.Api.SetPropertyString("tls-verify", "immediate");
            }
            catch {
                // ignored
            }
            try {
                try {
                    // A null entry or an empty Url returns here, and the finally block still
                    // releases the busy flag.
                    if (entry == null || !entry.Url.Any()) {
                        return;
                    }
                    SetSelectedEntry(entry);
                    // Any previous token source is disposed before a new one is made for this
                    // load.
                    if (playCancel != null) {
                        playCancel.Dispose();
                        playCancel = null;
                    }
                    playCancel = new System.Threading.CancellationTokenSource();
                    belreren.M3U.Models.PlayEntry playEntry = null;
                    string streamUrl = null;
                    if (GetPortalType() != belreren.M3U.Models.PortalType.Mac) {
                        if (GetPortalType() == belreren.M3U.Models.PortalType.UserPass && entry.UrlType != belreren.M3U.UrlTypeEnum.Clipboard) {
                            var client = belreren.M3U.ServiceLocator.GetXtreamClient();
                            string url = entry.Url;
                            belreren.M3U.UrlTypeEnum urlType = entry.UrlType;
                            string streamType = entry.StreamType;
                            // Live streams pass the literal string "null" as the id; other types
                            // pass entry.Id.
                            string id = entry.UrlType != belreren.M3U.UrlTypeEnum.Live ? entry.Id : "null";
                            streamUrl = client.GetStreamUrl(url, urlType, streamType, id);
                        }
                        else {
                            streamUrl = entry.Url.TrimFast();
                        }
                    }
                    else if (entry.UrlType == belreren.M3U.UrlTypeEnum.Live) {
                        // A temporary link is requested when the entry asks for one, or when the
                        // Url contains ".ts", ".m3u8" or ".m3u".
                        bool useTmpLink = entry.UseHttpTmpLink != 0;
                        if (!useTmpLink) {
                            useTmpLink = entry.Url.IndexOfAnyArray(new[] { ".ts", ".m3u8", ".m3u" }) != -1;
                        }
                        if (useTmpLink) {
                            playEntry = await belreren.M3U.ServiceLocator.GetMagClient().GetPlayEntryAsync(belreren.M3U.UrlTypeEnum.Live, entry.Url, "null", entry.Id, playCancel.Token);
                            // On a null result, a fresh token source is made, the token is
                            // refreshed and the request is retried once. If it is still null, the
                            // Url minus its first word is played.
                            if (playEntry == null) {
                                if (playCancel != null) {
                                    playCancel.Dispose();
                                    playCancel = null;
                                }
                                playCancel = new System.Threading.CancellationTokenSource();
                                await belreren.M3U.ServiceLocator.GetMagClient().RefreshTokenAsync(playCancel.Token);
                                playEntry = await belreren.M3U.ServiceLocator.GetMagClient().GetPlayEntryAsync(belreren.M3U.UrlTypeEnum.Live, entry.Url, "null", entry.Id, playCancel.Token);
                            }
                            streamUrl = playEntry != null ? playEntry.Link : SkipFirstWord(entry.Url);
                        }
                        else {
                            // Without a temporary link, the EPG is fetched separately. playEntry
                            // is only created when that EPG has items, so it stays null otherwise.
                            streamUrl = SkipFirstWord(entry.Url);
                            var epg = await belreren.M3U.ServiceLocator.GetMagClient().GetEpgAsync(entry.Id, playCancel.Token);
                            if (epg != null && epg.Count > 0) {
                                playEntry = new belreren.M3U.Models.PlayEntry(streamUrl, epg);
                            }
                        }
                    }
                    else if (entry.UrlType == belreren.M3U.UrlTypeEnum.Vod && !entry.Url.IsHttp()) {
                        playEntry = await belreren.M3U.ServiceLocator.GetMagClient().GetPlayEntryAsync(belreren.M3U.UrlTypeEnum.Vod, entry.Url, "null", entry.Id, playCancel.Token);
                        // One refresh-and-retry. If both attempts fail, streamUrl stays null and
                        // the load block below is skipped without a message.
                        if (playEntry == null) {
                            await belreren.M3U.ServiceLocator.GetMagClient().RefreshTokenAsync(playCancel.Token);
                            playEntry = await belreren.M3U.ServiceLocator.GetMagClient().GetPlayEntryAsync(belreren.M3U.UrlTypeEnum.Vod, entry.Url, "null", entry.Id, playCancel.Token);
                        }
                        if (playEntry != null) {
                            streamUrl = playEntry.Link;
                        }
                    }
                    else if (entry.UrlType == belreren.M3U.UrlTypeEnum.Series && !entry.Url.IsHttp()) {
                        // Series requests pass entry.Id in both id positions.
                        playEntry = await belreren.M3U.ServiceLocator.GetMagClient().GetPlayEntryAsync(belreren.M3U.UrlTypeEnum.Series, entry.Url, entry.Id, entry.Id, playCancel.Token);
                        if (playEntry == null) {
                            await belreren.M3U.ServiceLocator.GetMagClient().RefreshTokenAsync(playCancel.Token);
                            playEntry = await belreren.M3U.ServiceLocator.GetMagClient().GetPlayEntryAsync(belreren.M3U.UrlTypeEnum.Series, entry.Url, entry.Id, entry.Id, playCancel.Token);
                        }
                        if (playEntry != null) {
                            streamUrl = playEntry.Link;
                        }
                    }
                    else {
                        streamUrl = SkipFirstWord(entry.Url);
                    }
                    // The previous EPG is cleared before the URL check, so it is gone even when
                    // nothing new is loaded.
                    currentEpgItem = null;
                    if (EpgListItems != null && EpgListItems.Count > 0) {
                        EpgListItems.Clear();
                    }
                    if (!streamUrl.IsNullOrEmpty()) {
                        if (!PlayMenuItem.IsEnabled) {
                            PlayMenuItem.IsEnabled = true;
                        }
                        // Picture and volume settings are reapplied from the UI controls on every
                        // load.
                        mpvPlayer.Volume = (int)VolumePlayer;
                        mpvPlayer.Contrast = (long)ContrastSlider.Value;
                        mpvPlayer.Brightness = (long)BrightnessSlider.Value;
                        mpvPlayer.Saturation = (long)SaturationSlider.Value;
                        mpvPlayer.Hue = (long)HueSlider.Value;
                        try {
                            // RepeatMode 0 maps to None and 1 to RepeatPlaylist. Any other value,
                            // including negatives, maps to RepeatCurrent.
                            switch (belreren.MainWindow.ConfigMng.Instance.RepeatMode) {
                                case 0:
                                    SetNavigationState(NavigationState.None);
                                    RepeatModeIcon.Data = GetResource<System.Windows.Media.Geometry>(ResourceHelper.LRepeatOff);
                                    break;
                                case 1:
                                    SetNavigationState(NavigationState.RepeatPlaylist);
                                    RepeatModeIcon.Data = GetResource<System.Windows.Media.Geometry>(ResourceHelper.LRepeatOne);
                                    break;
                                default:
                                    SetNavigationState(NavigationState.RepeatCurrent);
                                    RepeatModeIcon.Data = GetResource<System.Windows.Media.Geometry>(ResourceHelper.LRepeatAll);
                                    break;
                            }
                        }
                        catch {
                            // ignored
                        }
                        mpvPlayer.Load(streamUrl, entry.Title, true);
                        mpvPlayer.Resume();
                        TitleText.Text = entry.Title;
                        NotificationMessage = "VodListPlay".GetT();
                        MediaLoadedVisibility = System.Windows.Visibility.Visible;
                        ToggleIsPlaying = true;
                        IsBuffering = true;
                        if (GetShowLogos()) {
                            PosterImage.Visibility = System.Windows.Visibility.Visible;
                            // One loaded image is shared by the poster and both guide logo views.
                            PosterImage.Source = await RemoteImageLoader.LoadImageAsync(entry.LogoUrl, userAgent, playCancel.Token);
                            GuideView.LogoImage.Source = PosterImage.Source;
                            GuideView.LogoImage.Visibility = System.Windows.Visibility.Visible;
                            GuideChannelView.LogoChannelView.Source = PosterImage.Source;
                            GuideChannelView.LogoChannelView.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (entry.UrlType == belreren.M3U.UrlTypeEnum.Live) {
                            if (playEntry?.Epg != null && playEntry.Epg.Count > 0) {
                                EpgSelectionContext epgSelection = new EpgSelectionContext();
                                epgSelection.Time = StringExtensions.CurrentUnixTimestamp();
                                // Picks the item whose range contains the current Unix time,
                                // falling back to the first item when none matches.
                                currentEpgItem = playEntry.EpgFirstOrDefault(epgSelection.IsInRange);
                                if (currentEpgItem == null) {
                                    currentEpgItem = playEntry.Epg[0];
                                }
                                EpgListItems = new System.Collections.ObjectModel.ObservableCollection<belreren.M3U.Xtream.Entities.MagEpgItem>(playEntry.Epg);
                            }
                            else if (GetPortalType() == belreren.M3U.Models.PortalType.UserPass) {
                                // UserPass portals without an embedded EPG fall back to the short
                                // EPG listing, and the first listed item becomes current.
                                belreren.M3U.Xtream.Entities.XtreamEpgListings listings = await belreren.M3U.ServiceLocator.GetXtreamClient().GetShortEpgAsync(entry.Url, playCancel.Token);
                                if (listings != null) {
                                    EpgListItems = new System.Collections.ObjectModel.ObservableCollection<belreren.M3U.Xtream.Entities.MagEpgItem>();
                                    listings.epg_listings.ForEachEnumerable<belreren.M3U.Xtream.Entities.XtreamEpgItems>(AddEpgItem, playCancel.Token);
                                    if (EpgListItems != null && EpgListItems.Count > 0) {
                                        currentEpgItem = EpgListItems[0];
                                    }
                                }
                            }
                        }
                        else if (entry.UrlType != belreren.M3U.UrlTypeEnum.Clipboard && entry.Id.Any()) {
                            currentEpgItem = new belreren.M3U.Xtream.Entities.MagEpgItem { name = entry.Title, descr = entry.Description };
                            EpgListItems = new System.Collections.ObjectModel.ObservableCollection<belreren.M3U.Xtream.Entities.MagEpgItem>(new[] { currentEpgItem });
                        }
                    }
                    if (playCancel != null) {
                        playCancel.Dispose();
                        playCancel = null;
                    }
                }
                catch (System.Exception ex) {
                    mpvPlayer.Stop();
                    IsBuffering = false;
                    string message = ex.Message.TrimFast();
                    belreren.MainWindow.Log.Write("LoadMedia message: " + message);
                    if (message.Length > 70) {
                        // Messages longer than 70 characters are split at the first space within
                        // the first 70 characters, and that space is dropped. For example, a
                        // 90-character message whose first space is at index 10 becomes its first
                        // 10 characters, then "...", a line break, and the remaining 79
                        // characters. With no space in that range, the message is left unchanged.
                        int spaceIndex = message.UnsafeSubstring(0, 70).IndexOfQuick(' ', 0);
                        if (spaceIndex != -1) {
                            message = message.UnsafeSubstring(0, spaceIndex) + "...\r\n" + message.UnsafeSubstring(spaceIndex + 1, message.Length - (spaceIndex + 1));
                        }
                    }
                    NotificationMessage = message;
                }
            }
            finally {
                // Runs on every path, including the early return for an empty entry and any
                // exception.
                SetIsPlayBusy(false);
            }
        }

        /// <summary>
        /// Marshals ClearTrackMenus onto the UI thread. Because this is async void, callers cannot
        /// await its completion.
        /// </summary>
        private async void ClearTrackMenusAsync()
        {
            await belreren.Helpers.DispatcherHelper.RunAsyncOnUI(ClearTrackMenus);
        }
    }
}
