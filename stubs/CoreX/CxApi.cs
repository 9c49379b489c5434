// Stand-in for the maker's CoreX framework: settings from a Resources file, sessions kept in
// PlayerPrefs; analytics and notifications (services and a device) are only logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreX
{
    public class BuildProfile
    {
        public string name;
        public string target;
    }

    /// The settings file, Resources "Settings/CoreXSettings".
    public class CxSettings : ScriptableObject
    {
        public string appVersion;
        public BuildProfile profile;
        public List<string> buildFlags = new List<string>();
        public Dictionary<string, string> variables = new Dictionary<string, string>();
    }

    public static class CxApi
    {
        static bool? firstSession;
        static bool updateSession;

        public static bool IsFirstSession()
        {
            DecideSession();
            return firstSession.Value;
        }

        public static bool IsUpdateSession()
        {
            DecideSession();
            return updateSession;
        }

        static void DecideSession()
        {
            if (firstSession.HasValue)
            {
                return;
            }
            string last = PlayerPrefs.GetString("corex.appversion", string.Empty);
            firstSession = last == string.Empty;
            updateSession = !firstSession.Value && last != Settings.GetAppVersion();
            PlayerPrefs.SetString("corex.appversion", Settings.GetAppVersion());
        }

        public static string GetGeneratedUserId()
        {
            string id = PlayerPrefs.GetString("corex.userid", string.Empty);
            if (id == string.Empty)
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("corex.userid", id);
            }
            return id;
        }

        public static class Settings
        {
            static CxSettings current;

            /// The loaded settings; tests may change them.
            public static CxSettings Current
            {
                get { return current ?? (current = Resources.Load<CxSettings>("Settings/CoreXSettings")); }
            }

            public static BuildProfile BuildProfile { get { return Current.profile; } }
            public static string GetAppVersion() { return Current.appVersion; }
            public static bool HasBuildFlag(string flag) { return Current.buildFlags.Contains(flag); }
            public static string GetVariable(string name) { return GetVariable(name, null); }

            public static string GetVariable(string name, string defaultValue)
            {
                return Current.variables.TryGetValue(name, out string v) ? v : defaultValue;
            }
        }

        public static class Analytics
        {
            public static void TrackEvent(string name)
            {
                Debug.Log("[analytics] " + name);
            }

            public static void TrackEvent(string name, Dictionary<string, object> data)
            {
                List<string> pairs = new List<string>();
                foreach (KeyValuePair<string, object> kv in data)
                {
                    pairs.Add(kv.Key + "=" + kv.Value);
                }
                Debug.Log("[analytics] " + name + " " + string.Join(", ", pairs));
            }
        }

        public static class Notifications
        {
            public static void ScheduleNotification(float seconds, string title, string text, int id)
            {
                Debug.Log("[notification " + id + " in " + seconds + " s] " + title + ": " + text);
            }
        }

        public static class Input
        {
            public static bool GetButtonDown(string button)
            {
                return button == "Back" && UnityEngine.Input.GetKeyDown(KeyCode.Escape);
            }
        }
    }

    /// The VR viewer, a device: not rebuilt.
    public class UniversalVRViewer : MonoBehaviour
    {
    }
}

namespace CoreX.Json
{
    public static class SimpleJson
    {
        /// A JSON object as a Hashtable, an array as an ArrayList; null when it does not parse.
        public static object JsonDecode(string json)
        {
            try
            {
                return Convert(Newtonsoft.Json.Linq.JToken.Parse(json));
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        static object Convert(Newtonsoft.Json.Linq.JToken token)
        {
            if (token is Newtonsoft.Json.Linq.JObject obj)
            {
                System.Collections.Hashtable table = new System.Collections.Hashtable();
                foreach (KeyValuePair<string, Newtonsoft.Json.Linq.JToken> kv in obj)
                {
                    table[kv.Key] = Convert(kv.Value);
                }
                return table;
            }
            if (token is Newtonsoft.Json.Linq.JArray array)
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                foreach (Newtonsoft.Json.Linq.JToken item in array)
                {
                    list.Add(Convert(item));
                }
                return list;
            }
            return ((Newtonsoft.Json.Linq.JValue)token).Value;
        }
    }
}
