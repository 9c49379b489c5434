using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts a new device: a fresh work folder seeded from stubs/server and all static
/// state of the app and the stand-ins as a new process has it.
public abstract class AppHost : IDisposable
{
    protected string folder;

    protected AppHost()
    {
        folder = Path.Combine(Path.GetTempPath(), "app360-test-" + Guid.NewGuid().ToString("N"));
        string seed = Path.Combine(AppContext.BaseDirectory, "server");
        foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(folder, Path.GetRelativePath(seed, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        ResetStatics();
        SystemInfo.deviceUniqueIdentifier = "test-device";
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// Quits the app (saving its preferences, as Unity does) and starts a new process.
    protected void Restart()
    {
        string device = SystemInfo.deviceUniqueIdentifier;
        Player.Quit();
        ResetStatics();
        SystemInfo.deviceUniqueIdentifier = device;
    }

    void ResetStatics()
    {
        foreach (Type t in new[] { typeof(DataApi360).Assembly, typeof(Player).Assembly }.SelectMany(a => a.GetTypes()))
        {
            if (t.ContainsGenericParameters || t.IsEnum)
            {
                continue;
            }
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsLiteral && !f.IsInitOnly)
                {
                    f.SetValue(null, null);
                }
            }
            if (t.TypeInitializer != null)
            {
                // Reflection runs a type initializer only once; a call from emitted code runs it again.
                DynamicMethod rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, t.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, t.TypeInitializer);
                il.Emit(OpCodes.Ret);
                rerun.Invoke(null, null);
            }
        }
        Stubs.WorkFolder.Root = folder;
    }

    /// Loads a scene and runs frames until another one is loaded; answers that scene's name.
    protected static string Load(string scene, Action build, int frames = 100)
    {
        Player.RegisterScene(scene, build);
        Application.LoadLevel(scene);
        Frames(1);
        for (int i = 0; i < frames && Application.loadedLevelName == scene; i++)
        {
            Frames(1);
        }
        return Application.loadedLevelName;
    }

    /// A start of the app from its first scene.
    protected static string StartApp()
    {
        return Load("fetch-content", () => new GameObject("FetchContent").AddComponent<FetchContent>());
    }

    protected static void Frames(int count, float seconds = 0.1f)
    {
        for (int i = 0; i < count; i++)
        {
            Player.RunFrame(seconds);
        }
    }

    protected string ServerFile(params string[] path)
    {
        return Path.Combine(new[] { folder }.Concat(path).ToArray());
    }
}
