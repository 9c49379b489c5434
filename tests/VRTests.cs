/*
 * Covers the VR channel menu and the CurvedUI laser. OpenMenu builds two lists with three and two
 * slots, each an Image with a Text child, attaches ChannelsVRManager and gives it one frame to
 * fill the slots. The icon test serves images from a local HttpListener on a free loopback port,
 * and the laser test moves a collider and toggles a graphic while reading the beam's z scale.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CurvedUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class VRTests : AppHost
{
    Transform list1, list2;

    /// <summary>
    /// current picks the channel whose group fills the menu; with null the tests expect the
    /// favourites to be listed instead.
    /// </summary>
    void OpenMenu(ChannelData current)
    {
        DataApi360.SetCurrentChannel(current);
        list1 = new GameObject("list1").transform;
        list2 = new GameObject("list2").transform;
        foreach (Transform list in new[] { list1, list1, list1, list2, list2 })
        {
            GameObject slot = new GameObject("slot");
            slot.AddComponent<Image>();
            slot.transform.parent = list;
            new GameObject("title").AddComponent<Text>().transform.parent = slot.transform;
        }
        ChannelsVRManager menu = new GameObject("menu").AddComponent<ChannelsVRManager>();
        menu.rootList = list1;
        menu.rootList2 = list2;
        Frames(1);
    }

    static ChannelData Channel(string title, string icon)
    {
        ChannelData c = ChannelData.Create(title);
        c.icon = icon;
        return c;
    }

    [Fact]
    public void TheMenuFillsTheSlotsWithTheGroupAndLoadsRemoteIcons()
    {
        // Binding to port 0 lets the OS choose a free port; the probe stops at once so
        // HttpListener can take that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string site = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        HttpListener server = new HttpListener();
        server.Prefixes.Add(site);
        server.Start();
        byte[] png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "channels", "default.png"));
        // The thread answers exactly two requests, one per remote icon: 200 for "/icon.png" and
        // 404 for anything else, writing the same PNG bytes either way.
        new Thread(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                HttpListenerContext ctx = server.GetContext();
                ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/icon.png" ? 200 : 404;
                ctx.Response.OutputStream.Write(png);
                ctx.Response.Close();
            }
        }).Start();
        // A and C use local icon names, where "default" is expected to load and "nothing" to leave
        // the slot blank; B and D are remote, one found and one not.
        ChannelData[] channels = { Channel("A", "default"), Channel("B", site + "icon.png"), Channel("C", "nothing"), Channel("D", site + "gone.png") };
        DataApi360.channelgroups.Add(new ChannelGroupData { title = "G", channels = channels.ToList() });

        OpenMenu(channels[2]);
        // Waits up to 100 rounds of 20 ms, about two seconds, for the remote sprite, then ten more
        // frames so the 404 request also finishes.
        for (int i = 0; i < 100 && list1.GetChild(1).GetComponent<Image>().sprite == null; i++)
        {
            Thread.Sleep(20);
            Frames(1);
        }
        Frames(10);
        server.Stop();

        Transform[] slots = { list1.GetChild(0), list1.GetChild(1), list1.GetChild(2), list2.GetChild(0), list2.GetChild(1) };
        // Filled slots are expected to be renamed to their index across both lists, and the fifth
        // slot, with no channel, is hidden; the served icon is expected to be 1 pixel wide.
        Assert.Equal(new[] { "0", "1", "2", "3" }, slots.Take(4).Select(s => s.name));
        Assert.Equal(new[] { "A", "B", "C", "D" }, slots.Take(4).Select(s => s.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { true, true, false, false }, slots.Take(4).Select(s => s.GetComponent<Image>().sprite != null));
        Assert.Equal(1, list1.GetChild(1).GetComponent<Image>().sprite.texture.width);
        Assert.False(slots[4].gameObject.activeSelf);
    }

    [Fact]
    public void ClickingASlotOpensTheBoothInVRAndBackGoesToTheMenu()
    {
        DataApi360.favs.Add(Channel("Fav 1", "default"));
        DataApi360.favs.Add(Channel("Fav 2", "default"));
        OpenMenu(null);
        ChannelsVRManager menu = UnityEngine.Object.FindObjectOfType<ChannelsVRManager>();
        Assert.Equal("Fav 2", list1.GetChild(1).GetComponentInChildren<Text>().text);

        // The slot shows "LOADING..." at once, and the current channel is still null after 0.05
        // seconds and a frame; the booth opens in VR two frames later with "Fav 2" current.
        menu.ClickBooth(list1.GetChild(1).gameObject);
        Assert.Equal("LOADING...", list1.GetChild(1).GetComponentInChildren<Text>().text);
        Frames(1, 0.05f);
        Frames(1);
        Assert.Null(DataApi360.GetCurrentChannel());
        Frames(2);
        Assert.Equal("booth", Application.loadedLevelName);
        Assert.Same(DataApi360.favs[1], DataApi360.GetCurrentChannel());
        Assert.True(BoothManager.inVR);

        Restart();
        DataApi360.favs.Add(Channel("Fav 1", "default"));
        OpenMenu(null);
        // A slot whose name is not a number is expected to fall back to the first favourite.
        list1.GetChild(2).name = "not a number";
        UnityEngine.Object.FindObjectOfType<ChannelsVRManager>().ClickBooth(list1.GetChild(2).gameObject);
        Frames(3);
        Assert.Same(DataApi360.favs[0], DataApi360.GetCurrentChannel());

        Restart();
        OpenMenu(null);
        Player.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Equal("menu", Application.loadedLevelName);
    }

    [Fact]
    public void TheLaserEndsAtAHitOrADrawnCurvedUIGraphic()
    {
        GameObject pointer = new GameObject("pointer");
        CUI_ViveLaserBeam laser = pointer.AddComponent<CUI_ViveLaserBeam>();
        Transform beam = new GameObject("beam").transform;
        // LaserBeamTransform and LaserBeamDot are non-public instance fields, so reflection sets
        // them.
        BindingFlags serialized = BindingFlags.NonPublic | BindingFlags.Instance;
        typeof(CUI_ViveLaserBeam).GetField("LaserBeamTransform", serialized).SetValue(laser, beam);
        typeof(CUI_ViveLaserBeam).GetField("LaserBeamDot", serialized).SetValue(laser, new GameObject("dot").transform);
        Frames(1);
        // With nothing to hit, the beam stretches to its full 10000.
        Assert.Equal(10000, beam.localScale.z);

        GameObject wall = new GameObject("wall");
        wall.AddComponent<BoxCollider>();
        // A default box collider is one unit wide, so a box centred at z 5 has its near face at
        // 4.5, where the beam should stop.
        wall.transform.position = new Vector3(0, 0, 5);
        Frames(1);
        Assert.Equal(4.5f, beam.localScale.z, 3);

        // A CurvedUIRaycaster whose only graphic is disabled lets the beam pass the wall to 10000
        // again; enabling the graphic stops it at 4.5.
        CurvedUIRaycaster canvas = wall.AddComponent<CurvedUIRaycaster>();
        Image button = new GameObject("button").AddComponent<Image>();
        button.transform.parent = wall.transform;
        button.enabled = false;
        Frames(1);
        Assert.Equal(10000, beam.localScale.z);

        button.enabled = true;
        Frames(1);
        Assert.Equal(4.5f, beam.localScale.z, 3);
    }
}
