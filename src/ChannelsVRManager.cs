/*
 * Fills a VR menu with the channels of the group holding the current channel, or with the
 * favourites when it is in no group. Pre-built slots under rootList, then rootList2, each get one
 * channel in order, and unused slots are hidden. Each slot's name is set to its channel index,
 * which ClickBooth reads back to open that channel's booth.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ChannelsVRManager : MonoBehaviour
{
    public Transform		rootList;
    public Transform		rootList2;
    public CoreX.UniversalVRViewer _vr;

    private List<ChannelData> channels;

    void Start()
    {
        AdLoader.CacheVRAdTrailer();

        CoreX.CxApi.Analytics.TrackEvent("display-channels", new Dictionary<string, object>() { { "menu", "vr" }, { "app-version", CoreX.CxApi.Settings.GetAppVersion() } });
        _vr = FindObjectOfType<CoreX.UniversalVRViewer>();

        ChannelData focusedChannel = DataApi360.GetCurrentChannel();
        // Returns -1 when the current channel is null or belongs to no group, which selects the
        // favourites list.
        int group = DataApi360.GetChannelGroupForChannel(focusedChannel);
        if (group == -1)
        {
            channels = DataApi360.favs;
        }
        else
        {
            channels = DataApi360.channelgroups[group].channels;
        }

        int count = channels.Count;

        // ch carries on from the first list into the second. With 7 channels, 5 slots in rootList
        // and 4 in rootList2, all of rootList and the first 2 of rootList2 are used and the last 2
        // are hidden. Channels beyond the total slot count are not shown.
        int ch = 0;
        for (int i = 0; i < rootList.childCount; i++)
        {
            if (ch < count)
            {
                AddChannelToUI(channels[ch], rootList.GetChild(i).gameObject, ch);
                ch++;
            }
            else
            {
                rootList.GetChild(i).gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < rootList2.childCount; i++)
        {
            if (ch < count)
            {
                AddChannelToUI(channels[ch], rootList2.GetChild(i).gameObject, ch);
                ch++;
            }
            else
            {
                rootList2.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Names starting with "http:" are loaded by a SpriteLoader added to the image. Other names are
    /// looked up in Resources under channels/ and then Style/, and if neither exists the image
    /// keeps its current sprite.
    /// </summary>
    void SetSprite(Image img, string spriteName)
    {
        if (spriteName.StartsWith("http:"))
        {
            SpriteLoader sl = img.gameObject.AddComponent<SpriteLoader>();
            sl.spriteURL = spriteName;
        }
        else
        {
            //first load from the old folder
            Sprite t = Resources.Load<Sprite>("channels/" + spriteName);
            if (t == null)
            {
                // then from the new style folder
                t = Resources.Load<Sprite>("Style/" + spriteName);
            }
            if (t != null)
            {
                img.sprite = t;
            }
        }

    }

    /// <summary>
    /// The Image must be on the slot itself, while the title goes to the first Text found among its
    /// children.
    /// </summary>
    void AddChannelToUI(ChannelData chi, GameObject listItem, int channel)
    {
        listItem.name = "" + channel;

        Text title = listItem.GetComponentInChildren<Text>();
        Image img = listItem.GetComponent<Image>();

        title.text = chi.title;

        SetSprite(img, chi.icon);
    }

    /// <summary>
    /// A name that does not parse leaves ch at 0, so the first channel opens.
    /// </summary>
    public void ClickBooth(GameObject go)
    {
        int ch = 0;
        int.TryParse(go.name, out ch);

        Text t = go.GetComponentInChildren<Text>();
        t.text = "LOADING...";
        StartCoroutine(OpenBooth(ch));
    }

    /// <summary>
    /// The short wait lets the LOADING label be drawn before the booth opens.
    /// </summary>
    IEnumerator OpenBooth(int channel)
    {
        yield return new WaitForSeconds(.1f);
        BoothManager.OpenBooth(channels[channel], true);
        yield break;
    }

    void Update()
    {
        if (CoreX.CxApi.Input.GetButtonDown("Back"))
        {
            Application.LoadLevel("menu");
        }


    }
}
