/*
 * Brand configuration asset, loaded from Resources by brand id, listing per-group titles, colours
 * and settings.
 */
using UnityEngine;

public class AppConfigData : ScriptableObject
{
    public string brand;
    public string morechannelsStyle;
    public ChannelGroupConfig[] channelgroups;
}

[System.Serializable]
public class ChannelGroupConfig
{
    public string title;
    public string color;
    public string runtimeData;
    public string adminSheet;
    public bool isFavs = false;
}
