// Stand-in for the Unity engine's services: preferences, resources, device info, logging, maths, physics and downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
        }

        static Store store;

        static string File { get { return Path.Combine(Stubs.WorkFolder.Root, "PlayerPrefs.json"); } }

        static Store Values
        {
            get
            {
                if (store == null)
                {
                    store = System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Store>(System.IO.File.ReadAllText(File)) : new Store();
                }
                return store;
            }
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Values.strings.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values.strings[key] = value; }
        public static int GetInt(string key, int defaultValue) { return Values.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Values.ints[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(Stubs.WorkFolder.Root);
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// Reads the size of a PNG picture; false for anything else.
        public bool LoadImage(byte[] data)
        {
            byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only the size is read from the PNG header and no pixels are decoded; JPG data, which
            // Unity also loads, gives false here.
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(png))
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // rect and pivot are ignored, whereas Unity cuts the sprite from the texture by rect
            // and centres it on pivot.
            return new Sprite { texture = texture };
        }
    }

    public static class Resources
    {
        /// From the Resources folder beside the build: a ScriptableObject from path.json, a Sprite
        /// from path.png; null when absent.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object found = null;
            if (typeof(T) == typeof(Sprite) && File.Exists(file + ".png"))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file + ".png"));
                found = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && File.Exists(file + ".json"))
            {
                found = JsonConvert.DeserializeObject<T>(File.ReadAllText(file + ".json"));
            }
            if (found != null)
            {
                found.name = Path.GetFileName(path);
            }
            return (T)found;
        }
    }

    /// A download, waited for with yield return.
    public class WWW : CustomYieldInstruction
    {
        static HttpClient http = new HttpClient();
        Task<byte[]> download;

        public WWW(string url)
        {
            download = http.GetByteArrayAsync(url);
        }

        public override bool keepWaiting { get { return !download.IsCompleted; } }
        public string error { get { return download.IsFaulted ? download.Exception.InnerException.Message : null; } }
        public byte[] bytes { get { return download.Result; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Settable here and taken from the machine name; Unity's is read-only.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        /// <summary>
        /// Only an exact zero length is left unchanged; Unity gives a zero vector for any length up
        /// to a small epsilon.
        /// </summary>
        public Vector3 normalized { get { float m = magnitude; return m > 0 ? this * (1 / m) : this; } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Transform transform;
    }

    public class Collider : Component
    {
    }

    /// An axis-aligned box of the given size at its transform's position.
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// The nearest hit on an active BoxCollider within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (GameObject go in Player.objects)
            {
                BoxCollider box = go.GetComponent<BoxCollider>();
                if (box == null || !go.activeInHierarchy)
                {
                    continue;
                }
                float near = 0, far = maxDistance;
                float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
                Vector3 c = go.transform.position;
                float[] lo = { c.x - box.size.x / 2, c.y - box.size.y / 2, c.z - box.size.z / 2 };
                float[] hi = { c.x + box.size.x / 2, c.y + box.size.y / 2, c.z + box.size.z / 2 };
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (d[i] == 0)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) far = -1;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray that starts inside a box hits it here at distance 0, whereas Unity's
                // Raycast does not report colliders the ray starts in.
                if (near <= far && (!hit || near < hitInfo.distance))
                {
                    hit = true;
                    hitInfo = new RaycastHit { distance = near, point = ray.origin + ray.direction * near, transform = go.transform };
                }
            }
            return hit;
        }
    }
}
