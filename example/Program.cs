// The start: does the Unity player's part. It points the stand-ins at a work folder (seeded once
// from stubs/server/), loads the first scene, runs frames until another scene is loaded, and
// prints what the app then holds.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Stubs.WorkFolder.Root = args.Length > 0 ? Path.GetFullPath(args[0]) : Stubs.WorkFolder.Root;
        // Seeding runs only when the folder does not exist yet, so files written by an earlier run
        // are kept; otherwise File.Copy in Seed would throw on a target that already exists.
        if (!Directory.Exists(Stubs.WorkFolder.Root))
        {
            Seed(Path.Combine(AppContext.BaseDirectory, "server"), Stubs.WorkFolder.Root);
        }
        Console.WriteLine("work folder: " + Stubs.WorkFolder.Root);

        Player.RegisterScene("fetch-content", () => new GameObject("FetchContent").AddComponent<FetchContent>());
        Application.LoadLevel("fetch-content");
        // Frames stop once a scene other than fetch-content is loaded, or after 1000 frames of 0.1
        // s each (100 s of game time); a null scene name counts as still fetching.
        for (int frame = 0; frame < 1000 && (Application.loadedLevelName ?? "fetch-content") == "fetch-content"; frame++)
        {
            Player.RunFrame(0.1f);
        }
        Player.Quit();

        Console.WriteLine();
        Console.WriteLine("scene: " + Application.loadedLevelName);
        foreach (ChannelGroupData group in DataApi360.channelgroups)
        {
            Console.WriteLine("group " + group.title);
            foreach (ChannelData channel in group.channels)
            {
                Console.WriteLine("  channel " + channel.title + " (" + channel.content.Count + " items)" + (channel.isNew ? " new" : "") + (channel.isUpdated ? " updated" : ""));
            }
        }
        foreach (ChannelData playlist in DataApi360.favs)
        {
            Console.WriteLine("playlist " + playlist.title);
            foreach (ContentData item in playlist.content)
            {
                Console.WriteLine("  " + item.title + " " + item.url);
            }
        }
        // The exit code is 1 only for the fetch-failed scene; stopping at the frame limit still
        // gives 0.
        return Application.loadedLevelName == "fetch-failed" ? 1 : 0;
    }

    static void Seed(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // The path relative to the seed folder keeps its sub-folders, so
            // server/PlayFab/title.json lands at PlayFab/title.json under the work folder.
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
