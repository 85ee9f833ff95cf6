/*
 * Exposes the reminder lists of Calendar.sqlitedb as aliases of the calendar layer's lists.
 * Reading or setting ReminderItemList or ReminderDelItemList reads or replaces the very list the
 * calendar code works with.
 */
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// The reminders of Calendar.sqlitedb: its lists are the calendar layer's.
    /// </summary>
    public class ReminderDataDAL : CalendarDataDAL
    {
        public List<CalendarModel> ReminderItemList
        {
            get { return AddCalendarItemList; }
            set { AddCalendarItemList = value; }
        }

        public List<CalendarModel> ReminderDelItemList
        {
            get { return CalendarDelItemList; }
            set { CalendarDelItemList = value; }
        }

        public ReminderDataDAL()
        {
        }

        public ReminderDataDAL(string currentBackupPath)
            : base(currentBackupPath)
        {
        }
    }
}
