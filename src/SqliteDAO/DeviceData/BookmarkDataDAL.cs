using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class BookmarkDataDAL : AbstractData
    {
        public List<BookmarkModel> AddBookmarkItemList { get; set; }
        public List<BookmarkModel> BookmarkDelItemList { get; set; }
        public List<SafariHistoryModel> SafariHistoryList { get; set; }

        public void InsertRecoverData(List<BookmarkModel> recoverList)
        {
            throw new NotImplementedException(MergeIssue);
        }

        public void InsertRecovertDeletedData(List<BookmarkModel> deletedList)
        {
            throw new NotImplementedException(MergeIssue);
        }
    }
}
