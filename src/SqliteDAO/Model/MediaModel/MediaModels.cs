/*
 * Plain holders for ringtones, music tracks grouped into playlists, and books, each a display name
 * with a path. A playlist's TrackList holds TrackFromSqlite items that have no link back to the
 * playlist.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model.MediaModel
{
    /// <summary>
    /// FilePath, TrackFromSqlite.FilePath and BooksPath are paths on the phone.
    /// </summary>
    public class RingtoneModel
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
    }

    public class TrackFromSqlite
    {
        public string Title { get; set; }
        public string FilePath { get; set; }
    }

    public class PlaylistFromSqlite
    {
        public string Name { get; set; }
        public List<TrackFromSqlite> TrackList { get; set; }
    }

    public class BookDataModal
    {
        public string BooksName { get; set; }
        public string BooksPath { get; set; }
    }
}
