/*
 * Describes a channel: display settings, filter fields read by DataApi360, and a list of content
 * items. The helper methods treat an item's URL as its identity, and AddContent refuses a URL
 * already present.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChannelData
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
    public string stores = string.Empty;
    public bool isNew;
    public bool isUpdated;
    public string adminNotes = string.Empty;
    public List<ContentData> content = new List<ContentData>();

    /// <summary>
    /// Favourites channels get the "EDIT..." action label, other channels "More Info".
    /// </summary>
    public static ChannelData Create(string title, bool isFavs = false)
    {
        ChannelData cd = new ChannelData() { title = title, icon = "default", randomize = true, action = string.Empty, actionLabel = isFavs ? "EDIT..." : "More Info", allowad = true, isFavs = isFavs, isBrandChannel = false, requires = string.Empty };
        return cd;
    }

    /// <summary>
    /// Linear search that returns the first item whose URL matches exactly, or null.
    /// </summary>
    public ContentData GetContent(string url)
    {
        foreach(ContentData c in content)
        {
            if(c.url == url)
            {
                return c;
            }
        }
        return null;
    }

    public bool HasContent(string url)
    {
        return GetContent(url) != null;
    }

    /// <summary>
    /// Returns null and changes nothing when the URL is already present; new items start with
    /// startSeek -1 and quality 720.
    /// </summary>
    public ContentData AddContent(string url, string title = null, ContentData.ContentInfoType type = ContentData.ContentInfoType.Video360)
    {
        if(HasContent(url))
        {
            return null;
        }

        ContentData c = new ContentData();
        c.startSeek = -1f;
        c.url = url;
        c.title = title;
        c.quality = 720;
        c.type = type;
        content.Add(c);
        return c;
    }

    /// <summary>
    /// Removes only the first matching item and does nothing when the URL is absent.
    /// </summary>
    public void RemoveContent(string url)
    {
        for (int i = 0; i < content.Count; i++)
        {
            if (content[i].url == url)
            {
                content.RemoveAt(i);
                break;
            }
        }
    }
}
