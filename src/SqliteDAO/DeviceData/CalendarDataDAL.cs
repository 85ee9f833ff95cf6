using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class CalendarDataDAL : AbstractData
    {
        public List<CalendarModel> AddCalendarItemList { get; set; }
        public List<CalendarModel> CalendarDelItemList { get; set; }

        public void InsertRecoverData(List<int> rowIdList)
        {
            throw new NotImplementedException(MergeIssue);
        }

        public void InsertRecovertDeletedData(List<CalendarModel> deletedList)
        {
            throw new NotImplementedException(MergeIssue);
        }
    }
}
