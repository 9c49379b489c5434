/*
 * Describes one playable item as plain data: its title, URL, start offset, quality, the kind of
 * content and which player to use, which defaults to UseDefault.
 */
using Newtonsoft.Json;
using UnityEngine;

public class ContentInfo
{
  public enum ContentInfoType
  {
    Video360,
    Video2D,
    MusicVideo2D,
    MusicAudio,
    VRAd,
    Image360,
    Image,
  }

  public enum PlayerType
  {
    UseDefault,
    Surround360,
    StaticFullscreen,
    Emulate2dTo360,
    Cinema360,
    Plane360,
    Club360
  }

  public string title;
  public string url;
  public float startSeek = 0;
  public int quality = 0;
  public ContentInfoType type;
  public PlayerType playerType = PlayerType.UseDefault;
}
