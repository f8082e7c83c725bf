using System;
using System.Collections.Generic;
using System.Linq;
using TormeBex.API;
using TormeBex.API.Args;
using TormeBex.RSS;
using Microsoft.Win32;

namespace App.Markers
{
  internal partial class UpdateChecker
  {
    private bool isNightlyCheckEnabled;
    private bool isBetaCheckEnabled;
    private string applicationKeyName = FontToken.Invoke();
    private string versionValueName = StringResources.Get(4227);

    public event EventHandler<UpdateCheckCompletedEventArgs> UpdateCheckCompleted;

    protected void OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs e)
    {
      // Copying the delegate first means a handler removed on another thread between the null test
      // and the call cannot cause a null invocation.
      EventHandler<UpdateCheckCompletedEventArgs> updateCheckCompleted = this.UpdateCheckCompleted;
      if (updateCheckCompleted == null)
        return;
      updateCheckCompleted(this, e);
    }

    public void CheckForUpdates()
    {
      MenuToken.Invoke(StringResources.Get(3931));
      this.isNightlyCheckEnabled = NightlyOption.Invoke();
      this.isBetaCheckEnabled = StaticHolder57.Invoke();
      string url = "TormeBex.xml?rnd=" + LogHolder.Invoke();
      List<string> channels = new List<string>();
      if (this.isNightlyCheckEnabled)
        channels.Add("Nightly");
      if (this.isBetaCheckEnabled)
        channels.Add("Beta");
      string channelList = string.Join("-", channels);
      // The channel parameter is appended only when at least one channel is enabled; with both on
      // it reads "ns=Nightly-Beta".
      if (channels.Count > 0)
        url = url + ("&ns=" + channelList);
      HttpFileClient client = new HttpFileClient();
      client.DownloadCompleted += new EventHandler<DownloadCompletedArgs>(this.OnDownloadCompleted);
      // The rnd value changes the URL on each call, which helps keep caches from returning an
      // earlier copy of the feed.
      client.DownloadFile(url, IntValues.Get(1988) != 0);
      MenuToken.Invoke(StringResources.Get(4089));
    }

    private void OnDownloadCompleted(object sender, DownloadCompletedArgs args)
    {
      UpdateCheckCompletedEventArgs completedEventArgs = null;
      try
      {
        if (!args.Success)
        {
          if (!((HttpFileClient)sender).IsCancelled)
          {
            completedEventArgs = new UpdateCheckCompletedEventArgs(UpdateCheckResults.ConnectionProblem, args.Error);
          }
          else
          {
            completedEventArgs = new UpdateCheckCompletedEventArgs(UpdateCheckResults.Cancelled, args.Error);
          }
        }
        else
        {
          RssFeed feed = null;
          Dictionary<ToggleState, XMLItem> itemStatuses = null;
          bool parsed;
          try
          {
            feed = DisplayToken.Invoke(args.Content);
            Dictionary<XMLItem, ItemInfo> itemInfos = this.BuildItemInfos(feed);
            itemStatuses = this.SelectLatestByState(itemInfos);
            parsed = true;
          }
          catch (Exception ex)
          {
            completedEventArgs = new UpdateCheckCompletedEventArgs(UpdateCheckResults.ParseError, ex);
            parsed = false;
          }
          if (parsed)
          {
            List<XMLItem> items = FeedItems.Call(feed);
            items.RemoveAll(item => !itemStatuses.ContainsValue(item));
            // Items not chosen as a latest entry by SelectLatestByState were removed just above,
            // so an empty list here means no candidate survived.
            if (FeedItems.Call(feed).Count == 0)
            {
              completedEventArgs = new UpdateCheckCompletedEventArgs(UpdateCheckResults.UpdateDoesNotExist, null);
            }
            else
            {
              // Reducing the feed to a single item before the saved-version filter means the
              // filter checks only the newest candidate.
              if (FeedItems.Call(feed).Count > 1)
                this.KeepLatestItem(feed);
              string savedVersion = this.ReadSavedVersion();
              if (!string.IsNullOrEmpty(savedVersion))
              {
                // Entries that match the version recorded in the registry are dropped, so an offer
                // already stored is not reported again.
                FeedItems.Call(feed).RemoveAll(item => FanToken.Invoke(StaticHolder76.Call(item), savedVersion));
              }
              if (FeedItems.Call(feed).Count == 0)
              {
                completedEventArgs = new UpdateCheckCompletedEventArgs(UpdateCheckResults.UpdateDoesNotExist, null);
              }
              else
              {
                completedEventArgs = GuideToken.Invoke(feed);
              }
            }
          }
        }
        // Raised once for every download outcome, so listeners always get a result; any exception
        // thrown while building it, or thrown by a handler, falls to the catch below and is
        // reported as CheckError instead.
        this.OnUpdateCheckCompleted(completedEventArgs);
      }
      catch
      {
        completedEventArgs = new UpdateCheckCompletedEventArgs(UpdateCheckResults.CheckError, null);
        this.OnUpdateCheckCompleted(completedEventArgs);
      }
    }

    private void KeepLatestItem(RssFeed feed)
    {
      List<XMLItem> items = FeedItems.Call(feed);
      // Each version string is parsed with Version, so a malformed one throws here; during the
      // selection above, such an item has already thrown and been reported as ParseError.
      IOrderedEnumerable<XMLItem> ordered = items.OrderByDescending(item => new Version(StaticHolder76.Call(item)));
      // Among items with equal versions, ThenBy on a bool sorts false first, so an item whose
      // LightMarker is false wins the tie.
      XMLItem selectedItem = ordered.ThenBy(item => LightMarker.Call(item)).First();
      FeedItems.Call(feed).RemoveAll(item => item != selectedItem);
    }

    private Dictionary<XMLItem, ItemInfo> BuildItemInfos(RssFeed feed)
    {
      Dictionary<XMLItem, ItemInfo> dictionary = new Dictionary<XMLItem, ItemInfo>();
      foreach (XMLItem item in FeedItems.Call(feed))
      {
        ItemInfo info = new ItemInfo();
        if (!LightMarker.Call(item))
          info.State = ToggleState.Off;
        else
          info.State = ToggleState.On;
        info.Version = new Version(StaticHolder76.Call(item));
        dictionary.Add(item, info);
      }
      return dictionary;
    }

    private bool IsNewerThanCurrent(Version version)
    {
      Version currentVersion = new Version(StaticHolder66.Invoke());
      return StaticHolder103.Invoke(version, currentVersion);
    }

    public void SaveLatestVersion(RssFeed feed)
    {
      RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\" + this.applicationKeyName, true);
      if (registryKey == null)
        registryKey = Registry.CurrentUser.CreateSubKey("Software\\" + this.applicationKeyName);
      if (registryKey != null)
      {
        // Stores the version of the first feed item, so the caller must pass a feed holding at
        // least one item; an empty list throws.
        registryKey.SetValue(this.versionValueName, StaticHolder76.Call(FeedItems.Call(feed)[0]), RegistryValueKind.String);
        registryKey.Close();
      }
    }

    private string ReadSavedVersion()
    {
      try
      {
        RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\" + this.applicationKeyName, false);
        if (registryKey == null)
        {
          // An empty string tells the caller that no version is stored, and the saved-version
          // filter is then skipped.
          return string.Empty;
        }
        object obj;
        try
        {
          obj = registryKey.GetValue(this.versionValueName);
        }
        finally
        {
          registryKey.Close();
        }
        if (obj == null)
        {
          return string.Empty;
        }
        return obj.ToString();
      }
      catch (Exception)
      {
        // Registry read failures are logged and treated as if no version were stored, so the check
        // can still finish.
        ErrorLog.Invoke(StringResources.Get(4142));
        return string.Empty;
      }
    }
  }
}
