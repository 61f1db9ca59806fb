/*
 * Records the album id from an album: tag, the text between its first and second ':'; ToString
 * prints it for the parser's debug summary.
 */
using UnityEngine;

namespace Alleren.Adventure
{
    public class AlbumReleaseData : ScriptData
    {
        public string album_id;

        public AlbumReleaseData(string album_id)
        {
            this.album_id = album_id;
        }

        public override string ToString()
        {
            return string.Format("album release id = " + album_id);
        }

        public void Execute()
        {
            string path = "resource/texture/album/" + album_id;
        }
    }
}
