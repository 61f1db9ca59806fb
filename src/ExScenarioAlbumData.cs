/*
 * Holds one extra-scenario album entry: its key and the download path it was registered with; both
 * textures start null.
 */
using UnityEngine;

public class ExScenarioAlbumData{

    public string id;                         // ID
    public string path;                       // パス
    public Texture2D mosaic_image;            // モザイク画像
    public Texture2D album_image;             // アルバム画像

    public ExScenarioAlbumData(string id, string path)
    {
        this.id = id;
        this.path = path;
    }
}
