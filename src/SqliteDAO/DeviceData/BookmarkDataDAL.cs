/*
 * Merges Safari bookmarks into a working copy of a backup's Bookmarks.db, which the base
 * constructor finds by its Manifest key and copies to a temporary folder. Recovered bookmarks are
 * copied from the source database by id. Deleted ones are written as new rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class BookmarkDataDAL : AbstractData
    {
        public List<BookmarkModel> AddBookmarkItemList { get; set; }
        public List<BookmarkModel> BookmarkDelItemList { get; set; }
        public List<SafariHistoryModel> SafariHistoryList { get; set; }

        public BookmarkDataDAL()
        {
        }

        public BookmarkDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Safari/Bookmarks.db")
        {
        }

        public void InsertRecoverData(List<BookmarkModel> recoverList)
        {
            // Rows whose external_uuid the working copy already holds count as repeats and are not
            // copied; bookmarks have no child rows here.
            InsertRecoverRows("bookmarks", "id", "external_uuid", recoverList.Select(b => b.RowId));
        }

        public void InsertRecovertDeletedData(List<BookmarkModel> deletedList)
        {
            // Each deleted bookmark gets only a title, a url and a fresh upper-case GUID, so its
            // identity cannot match an existing row.
            InsertDeletedRows("bookmarks", deletedList, bookmark => new Dictionary<string, object>
            {
                { "title", bookmark.Title },
                { "url", bookmark.Url },
                { "external_uuid", Guid.NewGuid().ToString().ToUpper() },
            });
        }
    }
}
