/*
 * A named, coloured group of channels, with optional brand and store lists used for filtering.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChannelGroupData
{
    public string title = string.Empty;
    public string brands = string.Empty;
    public string stores = string.Empty;
    public string color = string.Empty;
    public List<ChannelData> channels = new List<ChannelData>();
}
