// Stand-in for the ad network: no ads run unless a test turns a switch on; showing uses the cached ad up.
using UnityEngine;

public static class AdLoader
{
    /// The switches, for tests only.
    public static bool interstitialsRunning, vrTrailersRunning;

    static bool interstitialCached, vrTrailerCached;

    public static bool RunningInterstitials() { return interstitialsRunning; }
    public static bool HasInterstitial() { return interstitialCached; }
    public static void CacheInterstitial() { interstitialCached = interstitialsRunning; }
    public static bool CanShowInterstitial() { return interstitialCached; }

    public static void ShowInterstitial()
    {
        Debug.Log("[ad] interstitial shown");
        interstitialCached = false;
    }

    public static bool RunningVRTrailers() { return vrTrailersRunning; }
    public static bool HasVRAdTrailer() { return vrTrailerCached; }
    public static void CacheVRAdTrailer() { vrTrailerCached = vrTrailersRunning; }
}
