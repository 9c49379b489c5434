// Stand-in for the PlayFab service: title data and each player's user data kept as files in the
// work folder's PlayFab/ sub-folder (title.json, players/<custom id>.json).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public class PlayFabError
    {
        public string ErrorMessage;
    }

    public delegate void ErrorCallback(PlayFabError error);

    public static class PlayFabClientAPI
    {
        class Player
        {
            public string playFabId;
            public Dictionary<string, string> data = new Dictionary<string, string>();
        }

        static string customId;

        static string PlayerFile(string id)
        {
            return Path.Combine(Stubs.WorkFolder.Sub(Path.Combine("PlayFab", "players")), id + ".json");
        }

        public static bool IsClientLoggedIn()
        {
            return customId != null;
        }

        /// <summary>
        /// Calls here answer through their callbacks before returning, unlike PlayFab, whose client
        /// calls answer later once a web request completes; neither request.TitleId nor
        /// PlayFabSettings.TitleId is checked here, while PlayFab fails without a title id.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            if (string.IsNullOrEmpty(request.CustomId))
            {
                errorCallback(new PlayFabError { ErrorMessage = "CustomId is required" });
                return;
            }
            string file = PlayerFile(request.CustomId);
            if (!File.Exists(file))
            {
                if (!request.CreateAccount)
                {
                    errorCallback(new PlayFabError { ErrorMessage = "User not found" });
                    return;
                }
                File.WriteAllText(file, JsonConvert.SerializeObject(new Player { playFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper() }));
            }
            customId = request.CustomId;
            resultCallback(new LoginResult { PlayFabId = JsonConvert.DeserializeObject<Player>(File.ReadAllText(file)).playFabId });
        }

        /// <summary>
        /// GetTitleDataRequest has no Keys here, so every title data entry comes back; PlayFab's
        /// request can name the keys wanted.
        /// </summary>
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, ErrorCallback errorCallback)
        {
            if (LoggedInPlayer(errorCallback) == null)
            {
                return;
            }
            string file = Path.Combine(Stubs.WorkFolder.Sub("PlayFab"), "title.json");
            Dictionary<string, string> data = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            resultCallback(new GetTitleDataResult { Data = data });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, ErrorCallback errorCallback, object customData = null)
        {
            Player player = LoggedInPlayer(errorCallback);
            if (player == null)
            {
                return;
            }
            GetUserDataResult result = new GetUserDataResult();
            foreach (KeyValuePair<string, string> kv in player.data)
            {
                result.Data[kv.Key] = new UserDataRecord { Value = kv.Value };
            }
            resultCallback(result);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, ErrorCallback errorCallback, object customData = null)
        {
            Player player = LoggedInPlayer(errorCallback);
            if (player == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> kv in request.Data ?? new Dictionary<string, string>())
            {
                player.data[kv.Key] = kv.Value;
            }
            foreach (string key in request.KeysToRemove ?? new List<string>())
            {
                player.data.Remove(key);
            }
            File.WriteAllText(PlayerFile(customId), JsonConvert.SerializeObject(player));
            resultCallback(new UpdateUserDataResult());
        }

        /// The logged-in player's record; null after the error is answered.
        static Player LoggedInPlayer(ErrorCallback errorCallback)
        {
            if (customId == null || !File.Exists(PlayerFile(customId)))
            {
                errorCallback(new PlayFabError { ErrorMessage = customId == null ? "Must be logged in to call this method" : "Account not found" });
                return null;
            }
            return JsonConvert.DeserializeObject<Player>(File.ReadAllText(PlayerFile(customId)));
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string TitleId;
        public bool CreateAccount;
        public string CustomId;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }

    public class GetTitleDataRequest
    {
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }

    public class GetUserDataRequest
    {
    }

    public class UserDataRecord
    {
        public string Value;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
    }

    public class UpdateUserDataResult
    {
    }
}
