using UnityEngine; 
/// <summary>
/// This is an empty popup that only carries the LorvitiaBasePopup behavior, such as showing a
/// connecting state.
/// </summary>
public class ConnectingPopup : LorvitiaBasePopup 
{
}
