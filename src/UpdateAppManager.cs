using UnityEngine;

/// <summary>
/// Opens the update scene, which asks the user to update the app from url.
/// </summary>
public class UpdateAppManager
{
    public static bool isRequired;
    public static string url;

    public static void OpenUpdateManager(bool required, string updateUrl)
    {
        isRequired = required;
        url = updateUrl;
        Application.LoadLevel("update");
    }
}
