using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class CallHistoryDataDAL : AbstractData
    {
        public List<CallHistoryModel> AddCallHistoryItems { get; set; }
        public List<CallHistoryModel> CallHistoryDelItemList { get; set; }

        public string callContactDBKeyName;

        public void InsertRecoverData(List<int> rowIdList)
        {
            throw new NotImplementedException(MergeIssue);
        }

        public void InsertRecovertDeletedData(List<CallHistoryModel> deletedList)
        {
            throw new NotImplementedException(MergeIssue);
        }
    }
}
