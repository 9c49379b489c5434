using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A channel as the legacy PlayFab data stores it. Fields carry ChannelData's names, so a JSON
/// round trip turns it into a ChannelData.
/// </summary>
public class ChannelInfo
{
    public string title = string.Empty;
    public string icon = string.Empty;
    public string action = string.Empty;
    public string actionLabel = string.Empty;
    public bool randomize = true;
    public bool allowad = true;
    public string requires = string.Empty;
    public bool isFavs;
    public bool isBrandChannel;
    public string brands = string.Empty;
    public List<ContentInfo> content = new List<ContentInfo>();

    /// <summary>
    /// Null when the text does not parse.
    /// </summary>
    public static ChannelInfo Parse(string json, bool isFavs, bool isBrandChannel)
    {
        ChannelInfo ci;
        try
        {
            ci = JsonConvert.DeserializeObject<ChannelInfo>(json);
        }
        catch (JsonException)
        {
            return null;
        }
        if (ci != null)
        {
            ci.isFavs = isFavs;
            ci.isBrandChannel = isBrandChannel;
        }
        return ci;
    }
}
