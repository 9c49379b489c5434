using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a selection mark on a list item; the items of one group ("" for playlists, "video" for
/// videos) are unselected together.
/// </summary>
public class SelectVisibilityHandler : MonoBehaviour
{
    public string group = string.Empty;
    public GameObject selectionMark;

    private static List<SelectVisibilityHandler> _handlers = new List<SelectVisibilityHandler>();

    public static void SelectGroup(string group)
    {
        foreach (SelectVisibilityHandler h in _handlers)
        {
            if (h.group == group)
            {
                h.Select(false);
            }
        }
    }

    public void Select(bool selected)
    {
        selectionMark.SetActive(selected);
    }

    void OnEnable()
    {
        if (!_handlers.Contains(this))
        {
            _handlers.Add(this);
        }
    }

    void OnDestroy()
    {
        _handlers.Remove(this);
    }
}
