using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the selected video's details; the panel is hidden while none is selected.
/// </summary>
public class VideoDetailsManager : MonoBehaviour
{
    public GameObject detailsPanel;
    public Text txtTitle;

    public void SetVideo(ContentData video)
    {
        detailsPanel.SetActive(video != null);
        if (video != null)
        {
            txtTitle.text = video.title;
        }
    }
}
