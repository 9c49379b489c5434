using UnityEngine;

/// <summary>
/// Opens the booth scene, which plays the current channel from the kept start item.
/// </summary>
public class BoothManager
{
    public static bool inVR;
    public static int startItem;

    public static void OpenBooth(ChannelData channel, bool vr)
    {
        OpenBooth(channel, vr, 0);
    }

    public static void OpenBoothForPlaylist(int playlist, bool vr, int video)
    {
        OpenBooth(DataApi360.favs[playlist], vr, video);
    }

    static void OpenBooth(ChannelData channel, bool vr, int video)
    {
        DataApi360.SetCurrentChannel(channel);
        inVR = vr;
        startItem = video;
        Application.LoadLevel("booth");
    }
}
