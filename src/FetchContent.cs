/*
 * Runs at app start and again whenever the daily refresh falls due. It caches ads, registers the
 * data sources once, downloads user favourites and then channel content, and finally goes to the
 * menu or to an app update screen. The download is a chain of callbacks: first favourites, then
 * the main channel source, then an optional second admin source. onComplete runs only after the
 * last of these succeeds, and any failure is reported and loads the fetch-failed scene. A
 * successful run sets a static deadline one day ahead, which IsUpdateRequired checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FetchContent : MonoBehaviour
{
  public enum UpdateState
  {
    RequiresUpdate,
    UpToDate
  }
  private string playFabId;

  /*
   * Once a day we check for update
   */
  private static float lastUpdate;
  private static float updateAt;
  /// <summary>
  /// One day in seconds: 60 × 60 × 24 = 86400.
  /// </summary>
  private const float UPDATETIME = 60f * 60f * 24f;

  public static string errorCode;

  IEnumerator Start()
  {
    // Each missing ad kind is requested and given two seconds before the fetch starts.
    if (AdLoader.RunningInterstitials() && !AdLoader.HasInterstitial())
    {
      AdLoader.CacheInterstitial();
      yield return new WaitForSeconds(2);
    }
    if (AdLoader.RunningVRTrailers() && !AdLoader.HasVRAdTrailer())
    {
      AdLoader.CacheVRAdTrailer();
      yield return new WaitForSeconds(2);
    }
    try
    {
      LogSession();
      InitDataApi();
      DownloadContent();
    }
    catch
    {
      // An exception thrown by these calls is reported with code "-10".
      errorCode = "-10";
      onError();
    }
  }

  void InitDataApi()
  {
    // The HasSources check keeps the sources from being registered again when this scene loads a
    // second time, as it does after the daily deadline.
    if (!DataApi360.HasSources())
    {
      DataApi360.RegisterSource("legacy-channels", new PersistenceLegacyChannels());
      DataApi360.RegisterSource("legacy-user-favs", new PersistenceLegacyFavs());
      DataApi360.RegisterSource("channels", new PersistenceChannels());
      DataApi360.RegisterSource("user-favs", new PersistenceFavs());
      DataApi360.RegisterSource("admin-sheets", new PersistenceAdminSheets());
    }
  }

  void LogSession()
  {
    string brandId = DataApi360.GetAppBrandId();
    CoreX.CxApi.Analytics.TrackEvent("app.session", new Dictionary<string, object>() { { "brand", brandId } });
    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("brand.session."+brandId);
  }

  void onError()
  {
    CoreX.CxApi.Analytics.TrackEvent("fetch-content-failed");
    Application.LoadLevel("fetch-failed");
  }

  void onComplete()
  {
    if (!CoreX.CxApi.Settings.HasBuildFlag("admin"))
    {
      DataApi360.ApplyContentFilter();
    }
    CoreX.CxApi.Analytics.TrackEvent("fetch-content-complete");
    // Time.unscaledTime ignores time scale, so the next refresh falls due 86400 real seconds after
    // this one.
    lastUpdate = Time.unscaledTime;
    updateAt = lastUpdate + UPDATETIME;
    CoreX.CxApi.Notifications.ScheduleNotification(UPDATETIME, "New VR Videos", "New daily VR videos are available for you.", 1);
    if (DataApi360.GetSource("user-favs").HasCache())
    {
      DataApi360.Push("user-favs", null, null);
    }
    CheckForAppUpdateOrContinueToMenu();
  }

  void CheckForAppUpdateOrContinueToMenu()
  {
    // The brand key is the build profile name lowercased with spaces removed, so "My Brand" looks
    // up "update-mybrand" and "updateurl-mybrand".
    string brand = CoreX.CxApi.Settings.BuildProfile.name.ToLower();
    brand = brand.Replace(" ", "");
    string currentVersion = CoreX.CxApi.Settings.GetAppVersion();
    if (
      !string.IsNullOrEmpty(CoreX.CxApi.Settings.GetVariable("update-" + brand)) &&
      !string.IsNullOrEmpty(CoreX.CxApi.Settings.GetVariable("updateurl-" + brand))
       )
    {
      string update = CoreX.CxApi.Settings.GetVariable("update-" + brand);
      string updateUrl = CoreX.CxApi.Settings.GetVariable("updateurl-" + brand);
      if (!string.IsNullOrEmpty(update) && !string.IsNullOrEmpty(updateUrl))
      {
        // An update prompt appears only when the update variable doesn't contain the current
        // version string. If the variable also contains "required", the update is mandatory, as
        // with "2.1 required" against version "2.0".
        if (!update.Contains(currentVersion))
        {
          bool isRequired = update.Contains("required");
          UpdateAppManager.OpenUpdateManager(isRequired, updateUrl);
          return;
        }
      }
    }
    Application.LoadLevel("menu");
  }

  public static bool IsUpdateRequired()
  {
    // updateAt stays 0 until a fetch completes, so until then this returns true once any time has
    // passed.
    return (Time.unscaledTime > updateAt);
  }

  void DownloadContent()
  {
    // The "data-source" variable picks the channel source and defaults to "channels". Admin builds
    // use "admin-data-source" instead and may add a second source.
    PersistenceHandlerBase channelSource = DataApi360.GetSource(CoreX.CxApi.Settings.GetVariable("data-source", "channels"));
    PersistenceHandlerBase channelSource2 = null;
    if (CoreX.CxApi.Settings.HasBuildFlag("admin"))
    {
      channelSource = DataApi360.GetSource(CoreX.CxApi.Settings.GetVariable("admin-data-source", "admin-sheets"));
      if (!string.IsNullOrEmpty(CoreX.CxApi.Settings.GetVariable("admin-data-source2")))
      {
        channelSource2 = DataApi360.GetSource(CoreX.CxApi.Settings.GetVariable("admin-data-source2"));
      }
    }

    // All data is cleared before the favourites load, so the new fetch doesn't mix with old
    // content.
    DataApi360.ClearAllData();
    DownloadUserFavs(
      (ok) =>
      {
        channelSource.Fetch(
          (result) =>
          {
            if (channelSource2 != null)
            {
              channelSource2.Fetch(
                (result2) =>
                {
                  onComplete();
                },
                (error) =>
                {
                  onError();
                }, true);
            }
            else
            {
              onComplete();
            }
          },
          (error) =>
          {
            onError();
          }, true);
      },
      (fail) =>
      {
        onError();
      });
  }

  void DownloadUserFavs(System.Action<object> succeeded, System.Action<object> failed)
  {
    bool useLegacy = false;
    // "favs-updated" works as a small state: 0 means unset, -1 means a legacy import is pending,
    // and 1 means done. On an update session with 0 it becomes -1, so the legacy favourites are
    // read and cached into "user-favs". It is then set to 1, and later runs use "user-favs"
    // directly.
    if (CoreX.CxApi.IsUpdateSession() && PlayerPrefs.GetInt("favs-updated", 0) == 0)
    {
      PlayerPrefs.SetInt("favs-updated", -1);
    }
    if(PlayerPrefs.GetInt("favs-updated", 0) == -1)
    {
      useLegacy = true;
    }
    if (useLegacy)
    {
      // use the old route to prevent copying corrupt data
      DataApi360.Fetch("legacy-user-favs",
        (ok) =>
        {
          // An empty legacy result still gets a default "My Favorites" playlist.
          if (DataApi360.favs.Count <= 0)
          {
            DataApi360.favs.Add(ChannelData.Create("My Favorites", true));
          }
          DataApi360.GetSource("user-favs").Cache();
          PlayerPrefs.SetInt("favs-updated", 1);
          succeeded(ok);
        },
        (fail) =>
        {
          failed(fail);
        });
    }
    else
    {
      DataApi360.Fetch("user-favs",
        (ok) =>
        {
          succeeded(ok);
        },
        (fail) =>
        {
          failed(fail);
        });
    }
  }
}
