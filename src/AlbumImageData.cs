/// <summary>
/// One gallery entry (key and path), the same shape as the extra-scenario entry beside it.
/// </summary>
public class AlbumImageData : ExScenarioAlbumData
{
    public AlbumImageData(string id, string path) : base(id, path)
    {
    }
}
