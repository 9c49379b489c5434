/*
 * One playable item of a channel, identified by URL; its content type and player type decide
 * whether DataApi360's filter keeps it.
 */
using UnityEngine;

public class ContentData
{
    public string title = string.Empty;
    public string url = string.Empty;
    public float startSeek;
    public int quality;
    public ContentInfoType type;
    /// <summary>
    /// Defaults to UseDefault, the zero value, unless set.
    /// </summary>
    public PlayerType playerType;

    public enum ContentInfoType
    {
        Video360 = 0,
        Video2D = 1,
        MusicVideo2D = 2,
        MusicAudio = 3,
        VRAd = 4,
        Image360 = 5,
        Image = 6
    }

    public enum PlayerType
    {
        UseDefault = 0, // uses by type
        Surround360 = 1,
        StaticFullscreen = 2,
        Emulate2dTo360 = 3,
        Cinema360 = 4,
        Plane360 = 5,
        Club360 = 6
    }
}
