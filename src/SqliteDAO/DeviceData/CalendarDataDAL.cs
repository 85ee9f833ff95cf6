using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Calendar.sqlitedb, whose CalendarItem rows are events and, with entity_type 3, reminders.
    /// </summary>
    public class CalendarDataDAL : AbstractData
    {
        public List<CalendarModel> AddCalendarItemList { get; set; }
        public List<CalendarModel> CalendarDelItemList { get; set; }

        public CalendarDataDAL()
        {
        }

        public CalendarDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Calendar/Calendar.sqlitedb")
        {
        }

        public void InsertRecoverData(List<int> rowIdList)
        {
            InsertRecoverRows("CalendarItem", "ROWID", "unique_identifier", rowIdList);
        }

        public void InsertRecovertDeletedData(List<CalendarModel> deletedList)
        {
            InsertDeletedRows("CalendarItem", deletedList, item => new Dictionary<string, object>
            {
                { "summary", item.Summary },
                { "description", item.Description },
                { "location", item.Location },
                { "url", item.Url },
                { "all_day", item.AllDay ? 1 : 0 },
                { "start_date", item.StartDate },
                { "end_date", item.EndDate },
                { "entity_type", item.IsReminder ? 3 : 2 },
                { "unique_identifier", Guid.NewGuid().ToString().ToUpper() },
            });
        }
    }
}
