using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Downloads the picture at spriteURL and puts it on this object's Image; a failed download
/// leaves the sprite as it was.
/// </summary>
public class SpriteLoader : MonoBehaviour
{
    public string spriteURL;

    IEnumerator Start()
    {
        WWW www = new WWW(spriteURL);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("Failed to load sprite " + spriteURL + ": " + www.error);
            yield break;
        }
        Texture2D tex = new Texture2D(2, 2);
        if (tex.LoadImage(www.bytes))
        {
            GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
