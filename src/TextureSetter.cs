using UnityEngine;

/// <summary>
/// Sets the UITexture beside it from the common resources by key, as LabelTextSetter does for
/// labels.
/// </summary>
public class TextureSetter : MonoBehaviour
{
    public string TextureKeyName;

    public void Reload()
    {
        Texture2D tex = CommonResourceManager.GetTexture(TextureKeyName);
        if (tex != null)
        {
            GetComponent<UITexture>().mainTexture = tex;
        }
    }
}
