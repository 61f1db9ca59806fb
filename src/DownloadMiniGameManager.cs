using UnityEngine;

/// <summary>
/// The mini game shown while downloading; TimeUp ends it.
/// </summary>
public class DownloadMiniGameManager : MonoBehaviour
{
    public void TimeUp()
    {
        gameObject.SetActive(false);
    }
}
